/*
 * Selectable clan building that runs the base click handling and then switches to the "pvp_chest"
 * screen.
 */
using theGame;
using UnityEngine;

public class ClanBuildingView : FarmSelectable
{
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Setup(GameObject view)
    {
    }

    public override void OnClick()
    {
        base.OnClick();
        ScreenManager.CurManager.SwitchScreen("pvp_chest");
    }
}
