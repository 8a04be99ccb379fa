/*
 * Handles clicks on the boat. With no internet it shows a lost-connection window; otherwise it
 * opens the order screen, unless the boat is ready and TakeGold returns true.
 */
using UnityEngine;

internal class BoatDelivery : FarmSelectable
{
    public override void OnClick()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            LostConnectionWnd.CreateWindow(FarmContext.FarmVision.transform, "i_lost_conection", false);
            return;
        }

        Debug.Log("click Boat!!!");
        if (!FarmContext.Boat.IsReady || FarmContext.Boat.TakeGold(gameObject.transform.position)) return;

        ScreenManager.CurManager.SwitchScreen("order");
    }
}
