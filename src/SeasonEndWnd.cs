/*
 * Season-end notice. When shown online with a rating manager present, it fills its text from the
 * current rating table. Its button returns to the previous screen and then opens the rating
 * screen.
 */
using CmdNet;
using UnityEngine;
using UnityEngine.UI;

public class SeasonEndWnd : GuiScreen
{
    [SerializeField] private Text _textInfo;
    [SerializeField] private BtnComponent _seasonScreenButton;

    CmdNet.jmRatingTableModel _ratings;

    protected override void OnStart()
    {
        base.OnStart();

        _textInfo.gameObject.SetActive(true);
        _seasonScreenButton.OnClickAction = () =>
        {
            ScreenManager.CurManager.SwitchScreen("_back_");
            ScreenManager.CurManager.SwitchScreen("rating");
        };
    }


    public override void OnShow()
    {
        base.OnShow();

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            LostConnectionWnd.CreateWindow(gameObject.transform.parent, "i_lost_conection");
            ScreenManager.CurManager.SwitchScreen("_back_");
            return;
        }

        if (theGame.TheGame.GetComponent<theGame.RatingManager>() == null)
            return;

        _ratings = theGame.TheGame.GetComponent<theGame.RatingManager>().GetRating();

        // Only first place gets the reward text, which also takes the position; every other
        // position gets the plain season-end text with just the season number.
        if (_ratings.currentGamer.userPosition == 1)
            _textInfo.text = utils.Lang.Get("i_season_end_reward", theGame.TheGame.GetComponent<theGame.RatingManager>().CurrentSeason, _ratings.currentGamer.userPosition);
        else
            _textInfo.text = utils.Lang.Get("i_season_end", theGame.TheGame.GetComponent<theGame.RatingManager>().CurrentSeason);
    }
}
