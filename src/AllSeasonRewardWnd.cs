/*
 * Shows the player's final position from the previous rating season, with a reward wording when
 * RatingManager counts that position as a winning one. The text is filled on each OnShow; when
 * there is no previous-season table, it keeps whatever it showed before.
 */
using Gui;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using theGame;
using CmdNet;

class AllSeasonRewardWnd : GuiScreen
{
    public Text SeasonEndText;

    protected override void OnStart()
    {
        base.OnStart();
    }

    public override void OnShow()
    {
        base.OnShow();
        jmRatingTableModel table = TheGame.GetComponent<RatingManager>().GetPreviousSeasonRatingTable();
        if (table == null)
        {
            return;
        }
        var text = string.Empty;
        if (TheGame.GetComponent<RatingManager>().IsWinerSeason(TheGame.GetComponent<RatingManager>().PreviousSeason, table.currentGamer.userPosition))
        {
            // The position is passed as the argument of the localized string.
            text = utils.Lang.Get(@"i_season_end_reward", table.currentGamer.userPosition);
        }
        else
        {
            text = utils.Lang.Get(@"i_season_end", table.currentGamer.userPosition);
        }
        this.SeasonEndText.text = text;
    }

    public override void OnHide()
    {
        base.OnHide();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
