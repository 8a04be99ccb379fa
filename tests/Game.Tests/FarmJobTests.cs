/*
 * Plays a returning user's farm through taps and drags, started by AtTheFarm, and checks the
 * user's resources and objects in DataStorage after each step. Each test opens its own run, so no
 * state carries from one test to the next. Timed jobs such as growing, crafting and animal work
 * are moved on with EngineHost.Wait, using a few seconds more than the time the test expects them
 * to take. The failing paths (full storage, too few diamonds, missing gold) must open a named
 * screen and leave the resources and objects as they were.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>Gardens, speed-ups, crafting, animals and the storage, played by taps.</summary>
    public class FarmJobTests
    {
        [Fact]
        public void SeedsPlantedByButtonAndByDragGrowAndTheHarvestGoesToTheStorageUntilItIsFull()
        {
            using (GameRun run = AtTheFarm())
            {
                // Wheat before the harvest; the gather must add exactly one.
                int wheat = Res("wheat");
                run.Click("FarmScene/grid/soil-5");
                // Selecting a bed opens the seed node; btn_seed0 is the first seed, which the next
                // line expects to be wheat.
                run.Click("Canvas/farm/seed/btn_seed0");
                Assert.Equal("wheat", Bed(5).Plant.Model.Id);
                // A seed dragged from the node plants every empty bed the pointer passes over.
                run.Click("FarmScene/grid/soil-6");
                Player.Program.Drag("Canvas/farm/seed/btn_seed0", "FarmScene/grid/soil-7");
                Assert.NotNull(Bed(6).Plant);
                Assert.NotNull(Bed(7).Plant);

                // 61 seconds of game time lets the wheat on bed 5 ripen before it is gathered.
                EngineHost.Wait(61f);
                run.Click("FarmScene/grid/soil-5");
                run.Click("Canvas/farm/gather/btn_gather");
                Assert.Null(Bed(5).Plant);
                Assert.Equal(wheat + 1, Res("wheat"));
                // The storage popup label must read used/capacity; for example, 12 used of 50
                // gives "12/50".
                EngineHost.Wait(1f);
                int capacity = DataStorage.User.StorageThing.Model.Storage.GetCapacity();
                Assert.Equal((capacity - DataStorage.User.GetStorageFreePlace()) + "/" + capacity,
                    GameObject.Find("Canvas/storage_popup/txt_val_capasity").GetComponent<Text>().text);

                // A full storage: the warning opens and the crop stays on its bed.
                DataStorage.User.GainReward("wheat", DataStorage.User.GetStorageFreePlace());
                // Wheat is read again after the fill, so the refused gather below can be shown to
                // add nothing.
                wheat = Res("wheat");
                run.Click("FarmScene/grid/soil-6");
                run.Click("Canvas/farm/gather/btn_gather");
                Assert.Equal("storage_overflow", Screen());
                Assert.NotNull(Bed(6).Plant);
                Assert.Equal(wheat, Res("wheat"));
            }
        }

        [Fact]
        public void ACropIsSpedUpForDiamondsAndWithTooFewTheBankOpens()
        {
            using (GameRun run = AtTheFarm())
            {
                run.Click("FarmScene/grid/soil-5");
                run.Click("Canvas/farm/seed/btn_seed0");
                run.Click("FarmScene/grid/soil-5");
                int diamonds = Res("diamond");
                // The price is read from the button's own label, so the diamond check below
                // matches what the player was shown.
                int price = int.Parse(GameObject.Find("Canvas/farm/speedup/btn_speedup/txt_price").GetComponent<Text>().text);
                Assert.True(price > 0);
                run.Click("Canvas/farm/speedup/btn_speedup");
                Assert.Equal(diamonds - price, Res("diamond"));
                // A LeftTime of 0 means the crop is ready at once.
                Assert.Equal(0, Bed(5).LeftTime());

                run.Click("FarmScene/grid/soil-6");
                run.Click("Canvas/farm/seed/btn_seed0");
                // Paying away every diamond makes any positive price unaffordable, so the speed-up
                // must open the bank and the timer must keep running.
                DataStorage.User.PayRes("diamond", Res("diamond"));
                run.Click("FarmScene/grid/soil-6");
                run.Click("Canvas/farm/speedup/btn_speedup");
                Assert.Equal("bank", Screen());
                Assert.True(Bed(6).LeftTime() > 0);
            }
        }

        [Fact]
        public void ARecipeDraggedToASlotIsCraftedSpedUpAndCollectedAndASlotIsBought()
        {
            using (GameRun run = AtTheFarm())
            {
                int wheat = Res("wheat"), feed = Res("feed"), gold = Res("gold"), diamonds = Res("diamond");
                run.Click("FarmScene/grid/feedHouse-8");
                EngineHost.Wait(2f); // the camera centres the building
                // Dragging the first recipe onto the current slot starts crafting; the craft is
                // found by Avatar "8", the same 8 that ends the building's object name.
                Player.Program.Drag("Canvas/farm/craft/recipes/btn_craft0", "Canvas/farm/craft/item_current");
                UserCraft craft = DataStorage.User.Crafts.Single(c => c.Avatar == "8");
                Assert.Equal("feed", craft.Model.Id);
                // The recipe's cost of two wheat is taken when crafting starts, not when it is
                // collected.
                Assert.Equal(wheat - 2, Res("wheat"));

                run.Click("Canvas/farm/craft/item_current/btn_speed_up");
                Assert.True(Res("diamond") < diamonds);
                // After the speed-up the craft's timer is at or before now, so the craft is
                // finished.
                Assert.True(craft.Timer <= Helper.TimeStamp);
                EngineHost.Wait(1f);
                run.Click("Canvas/farm/craft/item_current/btn");
                Assert.Equal(feed + 1, Res("feed"));
                // Collecting both pays out the feed and removes the craft from the user's list.
                Assert.DoesNotContain(craft, DataStorage.User.Crafts);

                // The first slot past the two free ones costs 50 gold.
                run.Click("Canvas/farm/craft/grid0/item0[1]/btn");
                Assert.Equal(gold - 50, Res("gold"));
                // Slots goes from the two free slots to three.
                Assert.Equal(3, DataStorage.User.Things.Single(t => t.Id == "8").Slots);
            }
        }

        [Fact]
        public void ABoughtCowIsFedAndGivesMilk()
        {
            using (GameRun run = AtTheFarm())
            {
                int gold = Res("gold"), feed = Res("feed"), milk = Res("milk");
                run.Click("FarmScene/grid/cowshed-9");
                // The cow is bought for gold; 50 is the price this test expects.
                run.Click("Canvas/farm/buy/btn_buy_coin");
                Assert.Equal(gold - 50, Res("gold"));
                // Single also asserts that exactly one animal is on the farm.
                Animal cow = Object.FindObjectsOfType<Animal>().Single();
                Assert.Equal(Animal.AnimalState.WaitFood, cow.CurrentAnimalState);

                // Player.Program.Click takes a hierarchy path, so the cow's path is built once
                // with PathOf and reused for each tap.
                string path = PathOf(cow.transform);
                run.Click(path);
                // Feeding costs one feed and moves the cow from WaitFood to Working.
                run.Click("Canvas/farm/feed_animal/btn_feed_animal");
                Assert.Equal(feed - 1, Res("feed"));
                Assert.Equal(Animal.AnimalState.Working, cow.CurrentAnimalState);

                // 301 seconds is past the work time the test expects, so the cow must be Ready.
                EngineHost.Wait(301f);
                Assert.Equal(Animal.AnimalState.Ready, cow.CurrentAnimalState);
                run.Click(path);
                run.Click("Canvas/farm/gather_animal/btn_gather_animal");
                Assert.Equal(milk + 1, Res("milk"));
                // Gathering puts the cow back in WaitFood, ready to be fed again.
                Assert.Equal(Animal.AnimalState.WaitFood, cow.CurrentAnimalState);
            }
        }

        [Fact]
        public void TheStorageSellsAndIsUpgradedWithTheMissingGoldBoughtForDiamonds()
        {
            using (GameRun run = AtTheFarm())
            {
                run.Click("FarmScene/grid/storage-1");
                Assert.Equal("storage", Screen());
                // The wheat row's count label must match the user's stored wheat.
                Assert.Equal(Res("wheat").ToString(), GameObject.Find("Canvas/storage/items/wheat/txt_count").GetComponent<Text>().text);
                int wheat = Res("wheat"), gold = Res("gold");
                run.Click("Canvas/storage/items/wheat");
                run.Click("Canvas/storage/sell/btn_sell");
                Assert.Equal(wheat - 1, Res("wheat"));
                // Selling one wheat must pay 2 gold.
                Assert.Equal(gold + 2, Res("gold"));

                // The upgrade costs 100 gold: the 50 missing are bought for diamonds, then the storage grows.
                DataStorage.User.PayRes("gold", Res("gold") - 50);
                // Leaving 50 gold against a 100 gold price makes the upgrade open not_enough, with
                // ShowTag "50:gold" naming the missing amount and resource.
                int diamonds = Res("diamond");
                run.Click("Canvas/storage/upgrade/btn_upgrade");
                Assert.Equal("not_enough", Screen());
                Assert.Equal("50:gold", ScreenManager.CurManager.CurScreen.ShowTag);
                run.Click("Canvas/not_enough/btn_buy");
                // The missing 50 is bought and the full 100 is spent, which leaves 0 gold; the
                // capacity label must then end in "/75".
                Assert.Equal(0, Res("gold"));
                Assert.True(Res("diamond") < diamonds);
                Assert.Equal(1, DataStorage.User.StorageThing.Level);
                Assert.Equal("storage", Screen());
                Assert.EndsWith("/75", GameObject.Find("Canvas/storage/txt_capacity").GetComponent<Text>().text);

                // Too few diamonds for the missing gold: the bank opens instead.
                DataStorage.User.PayRes("diamond", Res("diamond"));
                run.Click("Canvas/storage/upgrade/btn_upgrade");
                run.Click("Canvas/not_enough/btn_buy");
                // With no diamonds the buy opens the bank, and the storage stays at level 1.
                Assert.Equal("bank", Screen());
                Assert.Equal(1, DataStorage.User.StorageThing.Level);
            }
        }
    }
}
