/// <summary>
/// Sells boosts for diamonds through three BoostShopItem slots, each offering a count of 3. The
/// main slot shows the boost named by ShowTag. The side slots come from sunburst, thunderHammer and
/// pyrotechnics, skipping the main slot's boost. Every slot's OnBuy leads to OnBuyBoost, which
/// prices the pack with the resource's GetBuyPriceFor and either completes the purchase or leaves
/// the shortfall to NotEnoughWnd.
/// </summary>
class BoostShop : GuiScreen
{
    private BoostShopItem _main;
    private BoostShopItem _left;
    private BoostShopItem _right;

    protected override void OnStart()
    {
        base.OnStart();
        this._main = this.GetChild<BoostShopItem>("boost");
        this._main.OnBuy += this.OnBuyBoost;
        this._left = this.GetChild<BoostShopItem>("boost_left");
        this._left.OnBuy += this.OnBuyBoost;
        this._right = this.GetChild<BoostShopItem>("boost_right");
        this._right.OnBuy += this.OnBuyBoost;
    }

    private void OnBuyBoost(BoostShopItem boost)
    {
        DbRes cost = new DbRes() { Id = "diamond", Cfg = boost.Res, Val = boost.Res.GetBuyPriceFor(boost.Count) };
        string analyticBoostInfo = boost.Count + ":" + boost.Res.Id;
        // A false result is treated as enough diamonds. On true, the window receives a callback
        // that runs this same purchase again.
        if (!NotEnoughWnd.ShowForPrice(cost, () => OnBuyBoost(boost)))
        {
            // Grants the boosts, pays, and saves once. It then logs the success to analytics and
            // LevelStats and goes back.
            DataStorage.User.GainReward(boost.Res.Id, boost.Count);
            DataStorage.User.PayRes(cost);
            DataStorage.User.SaveGame();

            theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelUserOfferBuyRes.Get(analyticBoostInfo, "" + cost.Val + ":diamond", true, false));
            theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelUserBuyRes.Get(analyticBoostInfo, "" + cost.Val + ":diamond"));
            LevelStats.BuyBoost(boost.Res.Id, boost.Count);
            Manager.MoveScreenBack();
        }
        else
        {
            // A purchase stopped for lack of diamonds is still logged, with the success flag
            // false.
            theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelUserOfferBuyRes.Get(analyticBoostInfo, "" + cost.Val + ":diamond", false, false));
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        this._main.Setup(this.ShowTag, 3);
        // Example: the tag thunderHammer gives sunburst on the left and pyrotechnics on the right,
        // and pyrotechnics gives sunburst and thunderHammer.
        if ("sunburst" != this.ShowTag)
        {
            this._left.Setup("sunburst", 3);
            this._right.Setup("thunderHammer" != this.ShowTag ? "thunderHammer" : "pyrotechnics", 3);
        }
        else
        {
            this._left.Setup("thunderHammer", 3);
            this._right.Setup("pyrotechnics", 3);
        }
    }
}
