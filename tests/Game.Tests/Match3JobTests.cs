using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>
    /// Match-3 around the levels: boosts used on the board and bought in the boost shop, hearts that come
    /// back on the clock and are bought, the PvE duel against a bot keeper, the level editor.
    /// </summary>
    public class Match3JobTests
    {
        private const string Game = "Canvas/game";
        private const string Farm = "Canvas/farm/top/hearts";
        private const string Pve = Game + "/pve";
        private const string Editor = "Canvas/Editor";

        [Fact]
        public void BoostsClearStonesAndAnEmptyOneIsBoughtInTheBoostShop()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                StartLevel(run, "gs1");
                Assert.Equal(1, DataStorage.User.GetRes("sunburst").Val);

                // The sunburst waits for a tapped stone and destroys it.
                run.Click(Game + "/boosts/btn_buster0");
                StoneCell stone = Field().GetStone(14);
                run.Click(PathOf(stone.transform));
                Assert.True(run.RunUntil(() => stone.IsDestroyed));
                Assert.Equal(0, DataStorage.User.GetRes("sunburst").Val);
                Assert.True(run.RunUntil(() => Field().IsStatic(), 300));

                // No hammers: the shop opens on them; three cost three times the price in diamonds.
                DataStorage.User.GainReward("diamond", 100);
                int diamonds = DataStorage.User.GetRes("diamond").Val;
                int price = DataStorage.Resources["thunderHammer"].Trade.CostPrem.Val * 3;
                run.Click(Game + "/boosts/btn_buster1");
                Assert.Equal("boosts", ScreenManager.CurManager.CurScreen.name);
                Assert.Equal(price.ToString(), Label("Canvas/boosts/boost/btn_buy/txt_price"));
                run.Click("Canvas/boosts/boost/btn_buy");
                Assert.Equal(diamonds - price, DataStorage.User.GetRes("diamond").Val);
                Assert.Equal(3, DataStorage.User.GetRes("thunderHammer").Val);
                Assert.Equal("game", ScreenManager.CurManager.CurScreen.name);
                Assert.Equal("3", Label(Game + "/boosts/btn_buster1/txt_col"));

                // The hammer clears the tapped stone's row. A boost is taken only on a still board.
                Assert.True(run.RunUntil(() => Field().IsStatic(), 300));
                run.Click(Game + "/boosts/btn_buster1");
                StoneCell[] row = Enumerable.Range(18, 6).Select(i => Field().GetStone(i)).ToArray();
                run.Click(PathOf(row[2].transform));
                var cleared = new HashSet<StoneCell>();
                Assert.True(run.RunUntil(() => { cleared.UnionWith(row.Where(c => c.IsDestroyed)); return cleared.Count == row.Length; }));
                Assert.Equal(2, DataStorage.User.GetRes("thunderHammer").Val);
                Assert.True(run.RunUntil(() => Field().IsStatic(), 300));

                // Pyrotechnics, bought too, turn a stone into a big bomb by themselves.
                run.Click(Game + "/boosts/btn_buster2");
                run.Click("Canvas/boosts/boost/btn_buy");
                Assert.True(run.RunUntil(() => Field().IsStatic(), 300));
                run.Click(Game + "/boosts/btn_buster2");
                Assert.True(run.RunUntil(() => DataStorage.User.GetRes("pyrotechnics").Val == 2));
                Assert.Contains(Enumerable.Range(0, 36).Select(i => Field().GetStone(i)), c => c.Stone == Elements.BigBomb);
                Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
            }
        }

        [Fact]
        public void HeartsComeBackOneARecoveryTimeAndAreBoughtUpToTheMaximum()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                Assert.True(run.SignIn());
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
                DbHearts hearts = DataStorage.Constants.Hearts;
                DataStorage.User.Hearts = hearts.MaxCount - 3;
                EngineHost.Frames(2);
                Assert.Equal((hearts.MaxCount - 3).ToString(), Label(Farm + "/txt_try_val"));
                Assert.NotNull(GameObject.Find(Farm + "/try_timer_fon/txt_try_time"));

                // One heart a recovery time, counted on the game's clock.
                EngineHost.Wait(hearts.RecoveryTime - 5, 1f);
                Assert.Equal(hearts.MaxCount - 3, DataStorage.User.Hearts);
                EngineHost.Wait(10, 1f);
                Assert.Equal(hearts.MaxCount - 2, DataStorage.User.Hearts);
                Assert.Equal((hearts.MaxCount - 2).ToString(), Label(Farm + "/txt_try_val"));

                // The shop fills them up for its price.
                int diamonds = DataStorage.User.GetRes("diamond").Val;
                run.Click(Farm + "/btn_try");
                Assert.Equal("+2", Label("Canvas/buy_heart/txt_try_col"));
                Assert.Equal(hearts.Price.Val.ToString(), Label("Canvas/buy_heart/btn_buy/txt_price"));
                run.Click("Canvas/buy_heart/btn_buy");
                Assert.Equal(hearts.MaxCount, DataStorage.User.Hearts);
                Assert.Equal(diamonds - hearts.Price.Val, DataStorage.User.GetRes("diamond").Val);
                Assert.Null(GameObject.Find("Canvas/buy_heart"));

                // At the maximum no more come, and the timer is off.
                EngineHost.Wait(hearts.RecoveryTime + 10, 1f);
                Assert.Equal(hearts.MaxCount, DataStorage.User.Hearts);
                Assert.Null(GameObject.Find(Farm + "/try_timer_fon"));
            }
        }

        [Fact]
        public void APveDuelAlternatesTurnsWithTheBotAndElementStonesDamageTheOpponent()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                Assert.True(run.SignIn());
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
                run.Click("Canvas/farm/bottom/btn_pve");
                WaitForBoard(run);
                Assert.Equal(GameMode.PvE, GameContext.Mode);
                Assert.Null(GameObject.Find(Game + "/tasks_panel"));
                UserKeeper me = PveBattle.Player;
                string full = Mathf.RoundToInt(PveBattle.Enemy.LevelData.Stamina) + "/" + Mathf.RoundToInt(PveBattle.Enemy.LevelData.Stamina);
                Assert.Equal(full, Label(Pve + "/enemy/txt_hp"));
                Assert.True(Marker("player"));

                // Each turn: a swap that matches the most stones of the player's element (three in a row, which makes
                // no bomb and so no extra move); the board settles, the bot takes its turn, the player's comes back.
                for (int turn = 0; turn < 8 && Label(Pve + "/enemy/txt_hp") == full; turn++)
                {
                    var tip = Field().GetTips().OrderBy(t => t.Value.Count != 4)
                        .ThenByDescending(t => t.Value.Count(c => c.Stone == me.Model.Element.HarvestType)).First();
                    Swap(tip.Key, tip.Value[tip.Value.Count - 1]);
                    Assert.False(Marker("player"));
                    Assert.True(run.RunUntil(() => Marker("enemy"), 600));
                    Assert.True(run.RunUntil(() => Marker("player"), 900));
                    run.RunUntil(() => false, 60);
                }
                Assert.NotEqual(full, Label(Pve + "/enemy/txt_hp"));
                Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
            }
        }

        [Fact]
        public void TheEditorMakesALevelSavesItAndPlaysIt()
        {
            // The editor writes the levels into the resources folder: here a copy of it.
            string resources = GameRun.CopyResources();
            System.Environment.SetEnvironmentVariable("GAME_RESOURCES", resources);
            System.Environment.SetEnvironmentVariable("GAME_IS_EDITOR", "1");
            try
            {
                using (GameRun run = GameRun.ReturningUser())
                {
                    StartLevel(run, "gs1");
                    run.Click(Game + "/btn_select_level");
                    Assert.Equal("Editor", ScreenManager.CurManager.CurScreen.name);

                    // NEW makes an empty 9x9 level named after the row count, listed and saved at once.
                    run.Click(Editor + "/levels/sample[6]");
                    string level = Path.Combine(resources, "db", "levels", "7.json");
                    Assert.True(File.Exists(level));
                    Assert.Contains("\"7\"", File.ReadAllText(Path.Combine(resources, "db", "levels", "levels.json")));

                    // The sliders make it 6x6 (the middle of 3..9); the mouse paints random stones row by row
                    // (no brush chosen) and, with the box brush, a box.
                    run.Click(Editor + "/width");
                    run.Click(Editor + "/height");
                    Assert.Equal("w - 6", Label(Editor + "/width"));
                    for (int y = 0; y < 6; y++)
                        Player.Program.Drag(Game + "/stones/cell[0," + y + "]", Game + "/stones/cell[5," + y + "]");
                    run.Click(Editor + "/elements/Toggle[" + ((int)Elements.Box1Hp - 1) + "]");
                    run.Click(Game + "/stones/cell[2,2]");
                    // A goal of ten blue stones, 15 moves; saved.
                    run.Click(Editor + "/targets1/Toggle1[0]");
                    Player.Program.Type(Editor + "/targets1/target1_col", "10");
                    Player.Program.Type(Editor + "/edit_move", "15");
                    run.Click(Editor + "/btn_save");

                    utils.JSONNode saved = utils.JSONNode.Parse(File.ReadAllText(level));
                    Assert.Equal(6, saved.GetInt("mapWidth"));
                    Assert.Equal(15, saved.GetInt("steps"));
                    Assert.Equal(1, saved.GetArray("targets")[0].GetInt("targetType"));
                    Assert.Equal(10, saved.GetArray("targets")[0].GetInt("count"));
                    var cells = Enumerable.Range(0, 81).Select(i => saved.GetArray("cells")[i]).Where(c => c.GetInt("x") < 6 && c.GetInt("y") < 6).ToList();
                    Assert.Equal(35, cells.Count(c => c.GetInt("l1") == (int)Elements.StoneRandom));
                    Assert.Equal((int)Elements.Box1Hp, cells.Single(c => c.GetInt("x") == 2 && c.GetInt("y") == 2).GetInt("l1"));

                    // Play: the board is the level made, with its goal and moves, and a swap is a move.
                    run.Click(Editor + "/btn_play");
                    Assert.Equal("game", ScreenManager.CurManager.CurScreen.name);
                    Assert.Equal("7", GameContext.Level);
                    Assert.Equal("15", Label(Game + "/tasks_panel/txt_move_val"));
                    Assert.Equal(Elements.Box1Hp, Field().GetStone(14).Stone);
                    Assert.True(run.RunUntil(() => Field().IsStatic(), 300));
                    var tip = Field().GetTips().First();
                    Swap(tip.Key, tip.Value[tip.Value.Count - 1]);
                    Assert.True(run.RunUntil(() => Label(Game + "/tasks_panel/txt_move_val") == "14"));
                    Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("GAME_RESOURCES", null);
                System.Environment.SetEnvironmentVariable("GAME_IS_EDITOR", null);
                Directory.Delete(Path.GetDirectoryName(resources), true);
            }
        }

        /// <summary>Signs in, waits for the farm and loads the match-3 scene on a level, as a quest's start does.</summary>
        private static void StartLevel(GameRun run, string level)
        {
            Assert.True(run.SignIn());
            Assert.True(run.RunUntil(() => run.Scene == "farm"));
            GameContext.Mode = GameMode.Single;
            GameContext.Level = level;
            LoadingManager.LoadScene("m3_editor");
            WaitForBoard(run);
        }

        private static void WaitForBoard(GameRun run)
        {
            Assert.True(run.RunUntil(() => run.Scene == "m3_editor" && GameObject.Find(Game) != null));
            // The grids lay their cells out at the end of a frame; then the board settles.
            run.RunUntil(() => false, 30);
            Assert.True(run.RunUntil(() => Field().IsStatic(), 300));
            // The tests look for the errors of the match-3 scene only.
            EngineHost.Errors.Clear();
        }

        /// <summary>Whether a keeper panel shows that it is that side's move.</summary>
        private static bool Marker(string side)
        {
            return GameObject.Find(Pve + "/" + side + "/move") != null;
        }

        /// <summary>Drags a stone onto its neighbour with the mouse, as the player's drag does.</summary>
        private static void Swap(StoneCell from, StoneCell to)
        {
            Player.Program.Drag(PathOf(from.transform), PathOf(to.transform));
        }

        private static StoneField Field()
        {
            return GameObject.Find(Game + "/stones").GetComponent<StoneField>();
        }
    }
}
