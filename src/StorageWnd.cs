using System.Collections.Generic;
using UnityEngine.UI;
using utils;

/// <summary>
/// The storage screen ("storage", opened by a tap on the storage or from the overflow warning): what the storage
/// holds and its fill against its capacity. A tap on a resource offers it for sale at its selling price (the "sell"
/// node, SellResNode); the upgrade raises the capacity by a step for a price that grows with the storage's level, and
/// what the player lacks of it can be bought for diamonds (NotEnoughWnd).
/// </summary>
internal class StorageWnd : GuiScreen
{
    private Text _capacity;
    private Text _upgradePrice;
    private ResItem _sample;
    private SellResNode _sell;
    private readonly List<ResItem> _pool = new List<ResItem>();
    private readonly List<DbRes> _items = new List<DbRes>();

    protected override void OnStart()
    {
        base.OnStart();
        _capacity = Helper.GetChild<Text>(gameObject, "txt_capacity");
        _upgradePrice = Helper.GetChild<Text>(gameObject, "txt_upgrade_price");
        _sample = Helper.GetChild<ResItem>(gameObject, "item");
        _sell = Helper.GetChild<SellResNode>(gameObject, "sell");
    }

    public override void OnShow()
    {
        base.OnShow();
        _sell.Visible = false;
        Refresh();
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_sell")
        {
            Sell();
        }
        else if (btn == "btn_upgrade")
        {
            if (!NotEnoughWnd.ShowForPrice(UpgradePrice(), Upgrade))
            {
                Upgrade();
            }
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }

    /// <summary>
    /// One item for each resource in the storage (named after it), the fill and the upgrade's price.
    /// </summary>
    private void Refresh()
    {
        _items.Clear();
        foreach (DbRes res in DataStorage.User.Storage)
        {
            if (res.Cfg.Options.InStorage > 0 && res.Val > 0)
            {
                _items.Add(res);
            }
        }

        Helper.ResizePool(_pool, _sample, _items.Count, item => item.GetComponent<Button>().onClick.AddListener(() => Select(item)));
        for (int i = 0; i < _items.Count; i++)
        {
            _pool[i].name = _items[i].Id;
            _pool[i].Setup(_items[i].Id, _items[i].Val);
        }

        int capacity = DataStorage.User.StorageThing.Model.Storage.GetCapacity();
        _capacity.text = (capacity - DataStorage.User.GetStorageFreePlace()) + "/" + capacity;
        string price = string.Empty;
        foreach (DbRes res in UpgradePrice())
        {
            price += (price.Length > 0 ? " + " : string.Empty) + res.Val + " " + Lang.Get(res.Cfg.Localized.Name);
        }
        _upgradePrice.text = price;
    }

    /// <summary>
    /// The resource of the tapped item goes to the sell node, when it has a selling price.
    /// </summary>
    private void Select(ResItem item)
    {
        DbResParam res = _items[_pool.IndexOf(item)].Cfg;
        _sell.Visible = res.Trade.Sell != null;
        if (_sell.Visible)
        {
            _sell.Setup(res);
        }
    }

    /// <summary>
    /// Sells the amount chosen in the sell node: the resource leaves the storage and its price is paid.
    /// </summary>
    private void Sell()
    {
        DbResParam res = _sell.Res;
        DataStorage.User.PayRes(res.Id, _sell.Count);
        DataStorage.User.GainReward(res.Trade.Sell.Id, _sell.Count * res.Trade.Sell.Val);
        DataStorage.User.SaveGame(false);
        _sell.Visible = false;
        Refresh();
    }

    /// <summary>
    /// The next upgrade's price: the first upgrade's cost, plus the cost's increase for each level the storage has.
    /// Example: 100 gold and an increase of 50, at level 2: 200 gold.
    /// </summary>
    private List<DbRes> UpgradePrice()
    {
        DbStorage storage = DataStorage.User.StorageThing.Model.Storage;
        List<DbRes> price = new List<DbRes>();
        foreach (DbRes cost in storage.UpCost)
        {
            int val = cost.Val;
            foreach (DbRes inc in storage.UpCostInc)
            {
                if (inc.Id == cost.Id)
                {
                    val += inc.Val * DataStorage.User.StorageThing.Level;
                }
            }
            price.Add(DbRes.Create(cost.Id, val));
        }
        return price;
    }

    private void Upgrade()
    {
        foreach (DbRes res in UpgradePrice())
        {
            DataStorage.User.PayRes(res);
        }
        DataStorage.User.StorageThing.Level++;
        DataStorage.User.SaveGame(false);
        Refresh();
    }
}
