using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>The bank and the special offers, opened from the farm's top bar.</summary>
    public class BankTests
    {
        [Fact]
        public void DiamondsBuyGoldWithTheFirstPurchaseBonusAndVip()
        {
            using (GameRun run = AtTheFarm())
            {
                User user = DataStorage.User;
                int gold = Res("gold");
                int diamonds = Res("diamond");
                run.Click("Canvas/farm/top/gold/btn/btn_gold");
                Assert.Equal("bank", ScreenManager.CurManager.CurScreen.name);

                // gold_small: 200 gold for 10 diamonds, x1.5 on the first purchase while its timer runs.
                run.Click("Canvas/bank/items/gold_small/btn_buy");
                Assert.Equal(gold + 300, Res("gold"));
                Assert.Equal(diamonds - 10, Res("diamond"));
                Assert.Equal("farm", ScreenManager.CurManager.CurScreen.name);

                run.Click("Canvas/farm/top/diamond/crystal/btn_jem");
                run.Click("Canvas/bank/tabs/tab2/vip");
                run.Click("Canvas/bank/items/vip1/btn_buy");
                Assert.Equal(diamonds - 30, Res("diamond"));
                Assert.True(user.IsActiveVip());

                // Too few diamonds for gold_big (45): nothing is bought, the bank stays open.
                run.Click("Canvas/farm/top/gold/btn/btn_gold");
                run.Click("Canvas/bank/items/gold_big/btn_buy");
                Assert.Equal(gold + 300, Res("gold"));
                Assert.Equal("bank", ScreenManager.CurManager.CurScreen.name);
                // Each purchase is saved at once.
                string file = System.IO.File.ReadAllText(Application.persistentDataPath + "/" + Application.identifier + ".data");
                Assert.Contains("\"VipTimer\":" + user.GetVipTimer(), JsonUtility.FromJson<theGame.jmSaveGame>(file).GameData);
            }
        }

        [Fact]
        public void OnlyAnActiveVipCutsTheTimeOfANewCrop()
        {
            using (GameRun run = AtTheFarm())
            {
                // Wheat grows for 60 s; VIP takes 30 % off.
                run.Click("FarmScene/grid/soil-5");
                run.Click("Canvas/farm/seed/btn_seed0");
                Assert.InRange(Bed(5).LeftTime(), 59, 60);
                run.Click("Canvas/farm/top/diamond/crystal/btn_jem");
                run.Click("Canvas/bank/tabs/tab2/vip");
                run.Click("Canvas/bank/items/vip1/btn_buy");
                run.Click("FarmScene/grid/soil-6");
                run.Click("Canvas/farm/seed/btn_seed0");
                Assert.InRange(Bed(6).LeftTime(), 41, 42);
            }
        }

        [Fact]
        public void RealMoneyPurchasesGrantNothingWithoutTheServersConfirmation()
        {
            using (GameRun run = AtTheFarm())
            {
                int diamonds = Res("diamond");
                run.Click("Canvas/farm/top/diamond/crystal/btn_jem");

                // The store answers unpaid.
                run.Click("Canvas/bank/items/diamonds_small/btn_buy");
                Assert.False(ScreenManager.CurManager.GetScreen("waiting_payment").Visible);
                Assert.Equal(diamonds, Res("diamond"));

                // A paid store answer goes to the purchase check; the game server refuses a receipt it did not issue.
                // The wait lasts until the server answers (the click's own frames are not run here).
                UnityPurchasing.PayNextPurchase();
                GameObject.Find("Canvas/bank/items/diamonds_small/btn_buy").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.True(ScreenManager.CurManager.GetScreen("waiting_payment").Visible);
                Assert.True(run.RunUntil(() => !ScreenManager.CurManager.GetScreen("waiting_payment").Visible));
                Assert.Equal(diamonds, Res("diamond"));

                // The player goes on.
                run.Click("Canvas/bank/btn_close");
                Assert.Equal("farm", ScreenManager.CurManager.CurScreen.name);
            }
        }

        [Fact]
        public void TheTimedOfferPopsUpLeadsToTheBankAndComesBackAfterItsCooldown()
        {
            using (GameRun run = AtTheFarm())
            {
                User user = DataStorage.User;
                // The farm offers to a user with no tutorial phase. The rescue pack (first in db/offers, for a player
                // low on hearts) was bought before; with full hearts it is not on offer, and the starter pack is.
                user.TutorPos.Phase = TutorPhase.none;
                user.UsedOffers[0] = true;
                Assert.True(run.RunUntil(() => ScreenManager.CurManager.CurScreen.name == "offer_window", 400));
                UnityEngine.UI.Text timer = GameObject.Find("Canvas/offer_window/txt_timer").GetComponent<UnityEngine.UI.Text>();
                string left = timer.text;
                EngineHost.Wait(61f);
                Assert.NotEqual(left, timer.text);

                run.Click("Canvas/offer_window/btn_next");
                Assert.Equal("bank", ScreenManager.CurManager.CurScreen.name);
                Assert.True(GameObject.Find("Canvas/bank/items/offer_starter").GetComponent<BankItem>().ScrollPos > 0.99f);
                // 3 sunbursts (5 diamonds each), 2 hammers (6) and 10 wheat (1) at half price: 18 diamonds.
                int diamonds = Res("diamond");
                int wheat = Res("wheat");
                run.Click("Canvas/bank/items/offer_starter/btn_buy");
                Assert.Equal(diamonds - 18, Res("diamond"));
                Assert.Equal(wheat + 10, Res("wheat"));
                Assert.True(user.UsedOffers[1]);

                // Its timer started three days ago: after its day on offer and two days of cooldown, the next start
                // offers it again with a new timer.
                user.OffersTimers[1] -= 3 * 86400;
                theGame.TheGame.GetComponent<theGame.OffersTimer>().Init();
                Assert.False(user.UsedOffers[1]);
                Assert.True(Helper.TimeStamp - user.OffersTimers[1] < 5);
            }
        }
    }
}
