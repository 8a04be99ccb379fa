using System.Linq;
using Quests;
using theGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>
    /// The farm's garbage, shop, orders and boat, quest givers, land chunks and level-ups: a returning
    /// user taps the map's objects and the screens' buttons.
    /// </summary>
    public class FarmTradeAndProgressTests
    {
        [Fact]
        public void GarbageIsClearedWithItsToolOrWithTheToolBoughtForDiamonds()
        {
            using (GameRun run = AtTheFarm(true))
            {
                User user = DataStorage.User;
                run.Click("FarmScene/grid/tree1-10");
                Assert.Contains("1/1", Label("Canvas/farm/clear/txt_price"));
                run.Click("Canvas/farm/clear/btn_clear");
                Assert.Equal(0, Res("axe"));
                Assert.DoesNotContain(user.Things, t => t.Model.Id == "tree1");
                Assert.Null(GameObject.Find("FarmScene/grid/tree1-10"));

                // No shovel for the bush: it is bought for diamonds, then used.
                int diamonds = Res("diamond");
                run.Click("FarmScene/grid/bush1-12");
                run.Click("Canvas/farm/clear/btn_clear");
                Assert.Equal("not_enough", Screen());
                int price = int.Parse(Label("Canvas/not_enough/btn_buy/txt_buy_price"));
                run.Click("Canvas/not_enough/btn_buy");
                Assert.Equal(diamonds - price, Res("diamond"));
                Assert.Equal(0, Res("shovel"));
                Assert.DoesNotContain(user.Things, t => t.Model.Id == "bush1");

                // The stone lies on a locked chunk: it cannot be cleared.
                run.Click("FarmScene/grid/stone1-11");
                Assert.Null(GameObject.Find("Canvas/farm/clear"));
            }
        }

        [Fact]
        public void ABuildingBoughtInTheShopIsPlacedBuiltMovedAndSold()
        {
            using (GameRun run = AtTheFarm(true))
            {
                User user = DataStorage.User;
                run.Click("Canvas/farm/bottom/btn_shop");
                Assert.Equal("shop", Screen());
                DbMapObj model = Player.Program.Find("Canvas/shop/items/item[0]").GetComponent<ShopItem>().Model;
                int gold = Res("gold") - model.Store.GetPriceFor(user.CountMapObjects(model)).Val;
                run.Click("Canvas/shop/items/item[0]/btn_buy");
                Assert.Equal("farm", Screen());
                run.Click("Canvas/farm/move/btn_move_ok");
                DbMapObjAvatar building = user.Things.Last();
                Assert.Same(model, building.Model);
                Assert.Equal(gold, Res("gold"));
                Assert.NotNull(FarmContext.Grid.GetView(building).GetComponent<UnderConstruction>());
                Assert.True(run.RunUntil(() => building.Timer == 0, (int)(model.BuildingTime.BuildingTime + 2) * 30));

                // A long press picks it up, the drag moves it to a free place (0, -2), OK puts it down there.
                LongPressAndDrag(FarmContext.Grid.GetView(building), -building.Pos.X, -2 - building.Pos.Y);
                Assert.Same(building, FarmContext.MoveObj);
                run.Click("Canvas/farm/move/btn_move_ok");
                Assert.Null(FarmContext.MoveObj);
                Assert.Equal(0, building.Pos.X);
                Assert.Equal(-2, building.Pos.Y);

                // Picked up again, it is sold for its price plate.
                LongPressAndDrag(FarmContext.Grid.GetView(building), 0, 0);
                int price = user.GetGoldForItem(building);
                Assert.Equal(price.ToString(), Label("Canvas/farm/item_price/price/txt_price"));
                run.Click("Canvas/farm/item_price/price/btn_sell");
                Assert.Equal(gold + price, Res("gold"));
                Assert.DoesNotContain(building, user.Things);
                Assert.Null(FarmContext.MoveObj);
            }
        }

        [Fact]
        public void AnOrderShippedComesBackWithGoldAndAnOrderIsChangedAndRenewedForDiamonds()
        {
            using (GameRun run = AtTheFarm(true))
            {
                UserOrder order = ShipFirstOrder(run);
                Assert.True(order.InBoat);
                Assert.False(FarmContext.Boat.IsReady);
                int gold = Res("gold") + order.Tasks.Sum(t => t.Cfg.Trade.OrderReward.Where(r => r.Id == "gold").Sum(r => r.Val * t.Val));

                // The board takes no taps while the boat sails; back, the boat pays out.
                run.Click("FarmScene/grid/bulletinBoard-2");
                Assert.Equal("farm", Screen());
                EngineHost.Wait(21f);
                Assert.True(FarmContext.Boat.IsReady);
                run.Click("FarmScene/boat");
                Assert.Equal(gold, Res("gold"));
                Assert.False(order.InBoat);
                Assert.Equal(0, order.Timer);

                // The second order is dropped: a new one comes after the cooldown, or now for diamonds.
                run.Click("FarmScene/grid/bulletinBoard-2");
                run.Click("Canvas/order/orders/order2");
                run.Click("Canvas/order/orders/order2/btn_change");
                UserOrder changed = DataStorage.User.GetOrders().Orders[1];
                Assert.InRange(changed.Timer - Helper.TimeStamp, DataStorage.Constants.OrdersCooldown - 1, DataStorage.Constants.OrdersCooldown);
                Assert.NotNull(GameObject.Find("Canvas/order/new_order"));
                int price = int.Parse(Label("Canvas/order/new_order/btn_speedup_order/txt_price"));
                int diamonds = Res("diamond");
                run.Click("Canvas/order/new_order/btn_speedup_order");
                Assert.Equal(diamonds - price, Res("diamond"));
                Assert.Equal(0, changed.Timer);
                Assert.NotEmpty(changed.Tasks);
                Assert.NotNull(GameObject.Find("Canvas/order/current_order"));
            }
        }

        [Fact]
        public void TheQuestGiverOffersItsQuestForAHeartAndThenTheNextOfTheChain()
        {
            using (GameRun run = AtTheFarm(true))
            {
                QuestSystemManager quests = TheGame.GetComponent<QuestSystemManager>();
                DbQuest quest = quests.GetActiveQuests().Single(q => q.Giver.Id == "farmer");
                Assert.Equal(utils.Lang.Get(quest.Chain.Localized.Name), Label("FarmScene/characters/farmer/quest_giver_hud/txt_name"));
                run.Click("FarmScene/characters/farmer");
                Assert.Equal("quest_info", Screen());
                Assert.Equal(utils.Lang.Get(quest.Chain.Localized.Name) + " 1/" + quest.Chain.Quests.Count, Label("Canvas/quest_info/txt_name"));

                int hearts = DataStorage.User.Hearts;
                run.Click("Canvas/quest_info/btn_start");
                Assert.Equal(hearts - 1, DataStorage.User.Hearts);
                Assert.Same(quest, quests.GetActiveQuest());
                Assert.True(run.RunUntil(() => run.Scene == "m3_editor"));

                // The level won (the match-3 jobs), its reward completes the quest; back at the farm the giver offers
                // the first quest of the chain that follows.
                quests.SetActiveQuestComplete();
                LoadingManager.LoadScene("farm");
                Assert.True(run.RunUntil(() => run.Scene == "farm" && GameObject.Find("FarmScene/characters/farmer/quest_giver_hud") != null));
                DbQuest next = quests.GetActiveQuests().Single(q => q.Giver.Id == "farmer");
                Assert.Contains(quest.Chain.Id, next.Chain.Required);
                Assert.True(run.RunUntil(() => Label("FarmScene/characters/farmer/quest_giver_hud/txt_name") == utils.Lang.Get(next.Chain.Localized.Name)));
                run.Click("FarmScene/characters/farmer");
                Assert.Equal(utils.Lang.Get(next.Chain.Localized.Name) + " 1/" + next.Chain.Quests.Count, Label("Canvas/quest_info/txt_name"));
            }
        }

        [Fact]
        public void ALockedChunkIsBoughtAndOpens()
        {
            using (GameRun run = AtTheFarm(true))
            {
                ChunkManager chunks = TheGame.GetComponent<ChunkManager>();
                Chunk chunk = chunks.GetChunks().Single(c => c.ID == "chunk1");
                DbChunk price = DataStorage.Chunks["chunk1"];
                int gold = Res("gold");
                Assert.True(chunk.IsBlockedChunk);
                run.Click("FarmScene/chunks/chunk1/plus");
                Assert.Equal("buy_chunk", Screen());
                Assert.Equal(gold + "/" + price.ChunkPrices[0].CountValue, Label("Canvas/buy_chunk/grid_price/item(Clone)/normal/fon_complete/txt_count"));

                run.Click("Canvas/buy_chunk/btn_open");
                Assert.Equal("farm", Screen());
                Assert.Equal(gold - price.ChunkPrices[0].CountValue, Res("gold"));
                Assert.False(chunk.IsBlockedChunk);
                Assert.Contains(DataStorage.User.Chunks, c => c.IdChunk == "chunk1");
                Assert.Null(GameObject.Find("FarmScene/chunks/chunk1"));
                // The garbage on it can be cleared now.
                run.Click("FarmScene/grid/stone1-11");
                Assert.NotNull(GameObject.Find("Canvas/farm/clear"));
            }
        }

        [Fact]
        public void ALevelUpShowsItsRewardsAndTheNewResource()
        {
            using (GameRun run = AtTheFarm(true))
            {
                User user = DataStorage.User;
                // Two points short of level 2: the order's experience (two points or more) raises the level.
                user.GetRes("xp").Val = DataStorage.Constants.PlayerLevels[2].NeedExp - 2;
                ShipFirstOrder(run);
                EngineHost.Wait(21f);
                run.Click("FarmScene/boat");
                Assert.Equal(2, user.Level);

                // The experience flies to the bar; when it fills, the new level's window lists the shop's new lot
                // (the golden statue) and the level's rewards.
                Assert.True(run.RunUntil(() => Screen() == "new_level"));
                Assert.Equal("2", Label("Canvas/new_level/txt_new_level"));
                Assert.Equal(1 + DataStorage.Constants.PlayerLevels[2].Reward.Res.Count, Object.FindObjectsOfType<ResItem>().Count(i => i.name == "item" && i.transform.parent.name == "rewards" && i.gameObject.activeInHierarchy));
                run.Click("Canvas/new_level/btn_next");

                // The level's corn is new to the user: its info window tells what it is.
                Assert.Equal("info", Screen());
                Assert.Equal(utils.Lang.Get(DataStorage.Resources["corn"].Localized.Name), Label("Canvas/info/txt_name"));
                run.Click("Canvas/info/btn_ok");
                Assert.NotEqual("info", Screen());
                Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
            }
        }

        /// <summary>Loads the board's first order into the boat, buying what it lacks.</summary>
        private static UserOrder ShipFirstOrder(GameRun run)
        {
            run.Click("FarmScene/grid/bulletinBoard-2");
            Assert.Equal("order", Screen());
            UserOrder order = DataStorage.User.GetOrders().Orders[0];
            run.Click("Canvas/order/current_order/btn_order");
            if (Screen() == "not_enough")
                run.Click("Canvas/not_enough/btn_buy");
            Assert.Equal("farm", Screen());
            return order;
        }

        /// <summary>A press on a map object held until it is picked up, then dragged by (dx, dy) cells and let go.</summary>
        private static void LongPressAndDrag(MapObjView view, int dx, int dy)
        {
            FarmGrid grid = FarmContext.Grid;
            // Inside the object's footprint, clear of the cells' corners.
            Vector3 at = view.CenterPosition + grid.GetCellCenterOffset() * 0.5f;
            Vector3 to = at + grid.GetCellPos(dx, dy) - grid.GetCellPos(0, 0);
            TouchCatcher touch = GameObject.Find("Canvas/farm/touch_catcher").GetComponent<TouchCatcher>();
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(at));
            touch.OnPointerDown(new PointerEventData(EventSystem.current));
            Input.SetMouseButton(0, true);
            EngineHost.Wait(1.5f);
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(to));
            EngineHost.Frames(2);
            touch.OnPointerUp(new PointerEventData(EventSystem.current));
            Input.SetMouseButton(0, false);
            EngineHost.Frames(2);
        }
    }
}
