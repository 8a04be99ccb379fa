/*
 * Shows the player's clan name and flag, read from ClanManager each time the screen opens, and its
 * button switches to the flag and rename screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Farm;

public class ClanMainWnd : GuiScreen
{
    public Text ClanNameText;
    public Farm.ClanFlags ClanFlags;
    public BtnComponent RenameAndChangeFlagButton;

    protected override void OnStart()
    {
        base.OnStart();

        RenameAndChangeFlagButton.OnClickAction = OnClickRenameButton;
    }

    private void OnClickRenameButton()
    {
        ScreenManager.CurManager.SwitchScreen("clan_change_flag");
    }

    public override void OnShow()
    {
        base.OnShow();

        theGame.ClanManager clanManager = theGame.TheGame.GetComponent<theGame.ClanManager>();
        // The clan model is used without a null check, so a clan is expected to exist when this
        // screen shows.
        CmdNet.ClanModel clanModel = clanManager.GetMyClan();

        ClanNameText.text = clanModel.clanName;
        ClanFlags.Set(clanModel.clanFlagModel);
    }

    private void Update()
    {

    }
}
