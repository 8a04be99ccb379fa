using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Sell offer on the farm screen ("item_price"): while an owned object that has a shop price is
/// being moved, its "price" plate shows over the object with the gold the object sells for, and
/// "btn_sell" reports the sale through OnActionSellItem. Objects just bought from the shop (id
/// starting with '_') are not sold.
/// </summary>
internal class PriceItem : ExtMonoBeh
{
    private GameObject _plate;
    private RectTransform _plateRect;
    private Text _price;

    public UnityAction<DbMapObjAvatar> OnActionSellItem;

    private void Awake()
    {
        _plate = Helper.GetChild<Transform>(gameObject, "price").gameObject;
        _plateRect = _plate.GetComponent<RectTransform>();
        _price = Helper.GetChild<Text>(gameObject, "txt_price");
        Helper.GetChild<Button>(gameObject, "btn_sell").onClick.AddListener(OnClickSell);
    }

    private void LateUpdate()
    {
        DbMapObjAvatar obj = FarmContext.MoveObj;
        bool canSell = obj != null && obj.Id[0] != '_' && obj.Model.Store != null && obj.Model.Store.Prices.Count > 0;
        _plate.SetActive(canSell);
        if (canSell)
        {
            _price.text = DataStorage.User.GetGoldForItem(obj).ToString();
            Helper.MoveGuiToWorld(_plateRect, FarmContext.Grid.GetView(obj).Position);
        }
    }

    private void OnClickSell()
    {
        DbMapObjAvatar obj = FarmContext.MoveObj;
        if (obj != null && obj.Id[0] != '_' && OnActionSellItem != null)
        {
            OnActionSellItem(obj);
        }
    }
}
