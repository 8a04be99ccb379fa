using theGame;
using UnityEngine;

/// <summary>
/// Vendor character registered as a map object and in CharManager, whose click opens the "shop"
/// screen unless a touch is already being held.
/// </summary>
public class VendorGiver : MapObjView
{
    void Awake()
    {
        gameObject.AddComponent<ThingViewLink>().View = this;
        AddFunc(MapObjType.Vendor);
        CharManager.Add(this);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnClickVendor()
    {
        // A non-null ValidTouch blocks opening the shop.
        if (ScreenManager.ValidTouch != null)
            return;
        ScreenManager.CurManager.SwitchScreen("shop");
    }
}
