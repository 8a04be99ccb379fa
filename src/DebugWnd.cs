/*
 * Debug screen whose buttons run test actions on the current player: they raise or lower the
 * level, grant diamonds, log map object locations, or delete the user through a command and
 * restart from the start scene. Clicks it does not handle go to the base screen.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using theGame;
using Gui;
using CmdNet;

class DebugWnd : GuiScreen
{
    Text _fps;

    protected override void OnStart()
    {
        base.OnStart();
        _fps = GetChild<Text>("txt_fps"); 
    }

    void Update()
    {
        // Moving to the last sibling every frame keeps this panel drawn above the other UI under
        // the same parent.
        transform.SetAsLastSibling();
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_locs")
        {
            FarmContext.Grid.PrintMapObjLocs();
        }
        if (btn == "btn_level_up")
        {
            DataStorage.User.AddLevel();
            int expTotal = DataStorage.User.GetExpCap();
            int expAll = DataStorage.User.GetCurExpProgress();
            if (TheGame.GetComponent<GuiScene>() != null)
            {
                // Adds the exp still missing to reach the new cap, e.g. a cap of 500 with progress
                // 120 adds 380.
                TheGame.GetComponent<GuiScene>().AddToGuiComponent("exp_bar", expTotal - expAll);                
            }
            DataStorage.User.IncAchiev(AchievType.Level, null);
        }
        else if (btn == "btn_level_down")
        {
            // The level never drops below 1.
            if (DataStorage.User.Level > 1)
            {
                DataStorage.User.Level--;
            }
        }
        else if (btn == "btn_real_100")
        {
            DataStorage.User.GainReward("diamond", 100);
            TheGame.GetComponent<GuiScene>().Refresh();
        }
        else if (btn == "btn_new_game")
        {
            // The start scene loads only from the command's response callback.
            new CmdGetUserDelete().Run(response =>
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("_Start");
                }, null);
        }
        else
            base.OnBtnClick(btn, action);
    }
}
