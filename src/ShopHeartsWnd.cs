/*
 * Heart refill purchase. It shows how many hearts a purchase adds and the price. On buy it pays
 * the price, fills hearts to the maximum, saves, closes and sends an analytics event.
 */
using UnityEngine;
using UnityEngine.UI;

internal class ShopHeartsWnd : GuiScreen
{
    private Text _price;
    private Text _hearts;

    protected override void OnStart()
    {
        base.OnStart();
        _price = GetChild<Text>("txt_price");
        _hearts = GetChild<Text>("txt_try_col");
    }

    public override void OnShow()
    {
        base.OnShow();
        // For example, a maximum of 5 with 2 hearts left shows "+3".
        _hearts.text = "+" + (DataStorage.Constants.Hearts.MaxCount - DataStorage.User.Hearts);
        _price.text = DataStorage.Constants.Hearts.Price.Val.ToString();
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_buy")
        {
            BuyHearts();
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }

    private void BuyHearts()
    {
        // When ShowForPrice returns true, nothing is paid here; BuyHearts itself is passed to it
        // as the callback.
        if (!NotEnoughWnd.ShowForPrice(DataStorage.Constants.Hearts.Price, BuyHearts))
        {
            DataStorage.User.PayRes(DataStorage.Constants.Hearts.Price);
            DataStorage.User.Hearts = DataStorage.Constants.Hearts.MaxCount;
            DataStorage.User.SaveGame(false);
            Manager.MoveScreenBack(string.Empty);
            string analiticModelBuyHearts = CmdNet.AnaliticModelBuyHearts.Get(GameContext.Level, 1, string.Empty, DataStorage.Constants.Hearts.Price.Val);
            theGame.TimeSendAnalytic.Send(AnaliticsCategory.match3, analiticModelBuyHearts);
        }
    }
}
