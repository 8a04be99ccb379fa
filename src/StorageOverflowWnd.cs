using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Warning that a harvest or product does not fit into the storage (screen "storage_overflow",
/// tag: the resource id). It shows the resource and the storage's fill, and offers the storage
/// screen, where the storage can be upgraded.
/// </summary>
internal class StorageOverflowWnd : GuiScreen
{
    private Image _icon;
    private Text _capacity;

    protected override void OnStart()
    {
        base.OnStart();
        _icon = GetChild<Image>("icon");
        _capacity = GetChild<Text>("txt_capacity");
    }

    public override void OnShow()
    {
        base.OnShow();
        DbResParam res;
        _icon.sprite = DataStorage.Resources.TryGetValue(ShowTag, out res) ? ResStorage.GetSprite(res.Graphics.Icon) : null;
        int capacity = DataStorage.User.StorageThing.Model.Storage.GetCapacity();
        _capacity.text = (capacity - DataStorage.User.GetStorageFreePlace()) + "/" + capacity;
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_storage")
        {
            Manager.MoveScreenBack(string.Empty);
            Manager.SwitchScreen("storage");
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }

    /// <summary>
    /// True, with this window shown, when one more unit of res does not fit into the storage; false
    /// when it fits or does not go into the storage at all.
    /// </summary>
    public static bool ShowForRes(DbResParam res)
    {
        if (res.Options.InStorage <= 0 || DataStorage.User.GetStorageFreePlace() >= res.Options.InStorage)
        {
            return false;
        }

        ScreenManager.CurManager.SwitchScreen("storage_overflow " + res.Id);
        return true;
    }
}
