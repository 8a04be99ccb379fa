using System;
using System.Linq;
using Combat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>
    /// PvP against the bot: the chest tiers behind the farm's PvP button, the bot match after a search
    /// with no opponent, the PvP tutorial match, the result in cups and a chest, and the chest on the combat building.
    /// </summary>
    public class PvpTests
    {
        private const string Chests = "Canvas/pvp_chest";
        private const string Game = "Canvas/gamePvP";
        private const string Building = "FarmScene/characters/combat_building";

        [Fact]
        public void TheChestTiersShowTheUsersCupsAndTheOddsOfEachTiersRewards()
        {
            using (GameRun run = AtTheFarm())
            {
                run.Click("Canvas/farm/bottom/btn_pvp");
                Assert.Equal(new[] { "Wooden chest 0+", "Silver chest 1300+", "Gold chest 1600+" },
                    Cards().Select(c => Label("txt_name", c) + " " + Label("txt_rating", c)));
                // 1200 cups: the first tier is the user's, the others are locked.
                Assert.Equal(utils.Lang.Get("i_pvp_change_cups", 1200), Label(Chests + "/txt_description"));
                Assert.Equal(new[] { true, false, false }, Cards().Select(c => c.transform.Find("btn_run").gameObject.activeSelf));
                Assert.Equal(new[] { false, true, true }, Cards().Select(c => c.transform.Find("lock").gameObject.activeSelf));

                // The wooden chest's reward sets, heaviest first: weights 6, 3 and 1 of 10.
                run.Click(Chests + "/list/item(Clone)/btn_info");
                Assert.Equal(new[] { "60.0 %", "30.0 %", "10.0 %" }.Select(p => utils.Lang.Get("i_pvp_chance_reward", p)),
                    Rewards().Select(r => Label("txt_chance", r)));
                Assert.Equal(new[] { "Gold 20-40", "Wheat 1-3" }, new[] { "res0", "res1" }.Select(r => Label(r + "/txt_name", Rewards()[0]) + " " + Label(r + "/txt_val", Rewards()[0])));
                run.Click(Chests + "/rewards/btn_close");
                Assert.Null(GameObject.Find(Chests + "/rewards"));
            }
        }

        [Fact]
        public void ATiersOddsShowAllTheirRewardLinesAfterAnotherTiersWithFewer()
        {
            using (GameRun run = AtTheFarm())
            {
                run.Click("Canvas/farm/bottom/btn_pvp");
                run.Click(Chests + "/list/item(Clone)[2]/btn_info");
                run.Click(Chests + "/rewards/btn_close");
                run.Click(Chests + "/list/item(Clone)[0]/btn_info");
                // The wooden chest's second set: gold, a sunburst and reputation.
                Assert.Equal(new[] { true, true, true }, new[] { "res0", "res1", "res2" }.Select(r => Rewards()[1].transform.Find(r).gameObject.activeSelf));
            }
        }

        [Fact]
        public void TheTutorialMatchStartsAtOnceAgainstTheBotAndItsHintsGoByTapsAndAMove()
        {
            using (GameRun run = AtTheFarm())
            {
                Assert.True(DataStorage.User.IsPVPTutorialEnable);
                StartMatch(run, 60);
                Assert.Equal("pvp_tutor", TheGame<CmdNet.UnetCombatComponent>().LevelData.GetKey("id", ""));
                Assert.Equal(new[] { "0/15", "0/15" }, Goals("player"));

                // Two hints go with a tap beside the board, the third with a move, the last with a tap.
                Assert.Equal("step0", Hint());
                Tap(run);
                Tap(run);
                Assert.Equal("step2", Hint());
                Assert.True(Move());
                Assert.True(Settle(run));
                Assert.Equal("step3", Hint());
                Tap(run);
                Assert.Null(Hint());
                Assert.False(DataStorage.User.IsPVPTutorialEnable);
            }
        }

        [Fact]
        public void WithNoOpponentABotMatchStartsAfterTheSearchAndTheBotPlaysItsTurns()
        {
            using (GameRun run = AtTheFarm())
            {
                DataStorage.User.IsPVPTutorialEnable = false;
                run.Click("Canvas/farm/bottom/btn_pvp");
                run.Click(Chests + "/list/item(Clone)/btn_run");
                Assert.NotNull(GameObject.Find("Canvas/pvp_waiting"));
                // The search waits 25 s for an opponent, then 5 s more.
                Assert.False(run.RunUntil(() => run.Scene != "farm", 29 * 30));
                Assert.True(run.RunUntil(() => run.Scene == "m3_pvp" && GameObject.Find(Game) != null, 90));
                Assert.True(run.RunUntil(() => Field().IsStatic() && Panel("player").IsMyTurn(), 300));
                Assert.Equal("pvp_test1", TheGame<CmdNet.UnetCombatComponent>().LevelData.GetKey("id", ""));
                Assert.Equal(DataStorage.User.UserName, Label(Game + "/player/txt_name"));
                Assert.Contains(Label(Game + "/enemy/txt_name"), new[] { "Vera", "Gleb", "Lin" });

                // The turns alternate: the user moves (again after a move that makes a bomb), then the bot, then the user.
                while (Panel("player").IsMyTurn())
                {
                    Assert.True(Move());
                    Assert.True(Settle(run));
                }
                Assert.True(Panel("enemy").IsMyTurn());
                Assert.False(Panel("player").IsMyTurn());
                Elements[] before = Board();
                Assert.True(run.RunUntil(() => Panel("player").IsMyTurn(), 20 * 30));
                Assert.NotEqual(before, Board());
            }
        }

        [Fact]
        public void AUserWhoseGoalsAreDoneFirstWinsFiveCupsAndTheTiersChest()
        {
            using (GameRun run = AtTheFarm())
            {
                DataStorage.User.IsPVPTutorialEnable = false;
                StartMatch(run, 40 * 30);
                // The user's first goal is done and the second lacks one stone: the user's move ends it, and the bot's
                // last turn can't do its ten and ten.
                Match3InfoWindow me = Panel("player");
                me.TaskVal[0] = me.Tasks[0].Limit;
                me.TaskVal[1] = me.Tasks[1].Limit - 1;
                me.Tasks[0].SetVal(me.TaskVal[0]);
                me.Tasks[1].SetVal(me.TaskVal[1]);
                Assert.True(PlayToTheEnd(run));

                Assert.NotNull(GameObject.Find("Canvas/pvp_end/win"));
                Assert.Equal(1205, DataStorage.User.CombatRating);
                Assert.Equal("chest_wood", DataStorage.User.CombatChests[0].ChestId);
                Assert.Equal(utils.Lang.Get("i_pvp_change_cups", 5), Label("Canvas/pvp_end/win/txt_cups").Trim());
                run.Click("Canvas/pvp_end/win/btn_complete");
                Assert.True(run.RunUntil(() => run.Scene == "farm" && GameObject.Find(Building + "/chest0/combat_chest(Clone)") != null));
            }
        }

        [Fact]
        public void AUserWhoNeverMovesLosesFiveCupsToTheBot()
        {
            using (GameRun run = AtTheFarm())
            {
                DataStorage.User.IsPVPTutorialEnable = false;
                StartMatch(run, 40 * 30);
                // Each of the user's turns passes when its time runs out; the bot plays until its goals are done.
                Assert.True(run.RunUntil(() => GameObject.Find("Canvas/pvp_end") != null, 40 * 30 * 30));
                Assert.NotNull(GameObject.Find("Canvas/pvp_end/lose"));
                Assert.Equal(1195, DataStorage.User.CombatRating);
                Assert.Equal("", DataStorage.User.CombatChests[0].ChestId);
            }
        }

        [Fact]
        public void ACombatChestUnlocksItsTimerSpeedsUpForDiamondsAndOpensToPayItsRewards()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                // A chest won before: the first chest place holds the wooden chest of the user's tier.
                Assert.True(run.SignIn());
                DataStorage.User.AddNewCombatChest(DataStorage.Chests.GetChest(DataStorage.User.CombatRating));
                Assert.True(run.RunUntil(() => run.Scene == "farm" && GameObject.Find(Building + "/chest0/combat_chest(Clone)") != null));
                run.RunUntil(() => false, 10);
                const string Chest = Building + "/chest0/combat_chest(Clone)";
                UserCombatChest chest = DataStorage.User.CombatChests[0];

                // A locked chest shows its name and opening time; its button starts the unlock.
                run.Click(Chest);
                Assert.Equal("Wooden chest 15m 0s", Label(Chest + "/hud/info/txt_name") + " " + Label(Chest + "/hud/info/txt_time"));
                run.Click(Chest + "/hud/info/btn_open");
                Assert.InRange(chest.Timer - Helper.TimeStamp, 899, 900);
                Assert.Null(GameObject.Find(Chest + "/hud/info"));

                // An unlocking chest offers to open now for diamonds by the time left.
                run.Click(Chest);
                string cost = Label(Chest + "/hud/speed_up/txt_cost");
                Assert.Equal(DataStorage.Constants.ChestTimerCost.GetVal((int)(chest.Timer - Helper.TimeStamp)).ToString(), cost);
                int diamonds = DataStorage.User.GetRes("diamond").Val;
                run.Click(Chest + "/hud/speed_up/btn_open");
                Assert.Equal(diamonds - int.Parse(cost), DataStorage.User.GetRes("diamond").Val);

                // The chest opens: one of its reward sets flies out, and the take button pays it.
                Assert.True(run.RunUntil(() => GameObject.Find("Canvas/chest_reward/btn_take") != null));
                string[] shown = GameObject.Find("Canvas/chest_reward/rewards").GetComponentsInChildren<ResItem>().Select(r => Label("txt_count", r.gameObject)).ToArray();
                string[] ids = DataStorage.Containers.containers.Find(c => c.id == "chest_wood").reward.SelectMany(r => r.GetRewards()).Select(r => r.Id).Distinct().ToArray();
                int[] before = ids.Select(id => DataStorage.User.GetRes(id).Val).ToArray();
                run.Click("Canvas/chest_reward/btn_take");
                Assert.Equal(shown.OrderBy(v => v), ids.Select((id, i) => DataStorage.User.GetRes(id).Val - before[i]).Where(d => d != 0).Select(d => d.ToString()).OrderBy(v => v));
                Assert.Null(GameObject.Find("Canvas/chest_reward"));
                Assert.Null(GameObject.Find(Chest));
                Assert.Equal(-1, chest.ChestPosition);

                // Each reward set holds reputation: it reaches the season table, which the game reads again within 6 min.
                int reputation = DataStorage.User.GetRes("reputation").Val;
                Assert.True(reputation > 0);
                EngineHost.Wait(361f);
                Assert.Equal(reputation, theGame.TheGame.GetComponent<theGame.RatingManager>().GetCurrentSeasonRatingTable().currentGamer.rating);
            }
        }

        /// <summary>
        /// Plays the user's turns, a move each time the board is still on the user's turn, until the result window
        /// shows; false if it never does.
        /// </summary>
        private static bool PlayToTheEnd(GameRun run)
        {
            Func<bool> over = () => GameObject.Find("Canvas/pvp_end") != null;
            for (int move = 0; move < 100; move++)
            {
                if (!run.RunUntil(() => over() || Panel("player").IsMyTurn(), 30 * 30))
                    return false;
                if (over() || !Settle(run))
                    return over();
                if (Panel("player").IsMyTurn())
                    Move();
            }
            return over();
        }

        /// <summary>Runs the search of the user's tier and waits for the match's board, still, on the user's turn.</summary>
        private static void StartMatch(GameRun run, int maxFrames)
        {
            run.Click("Canvas/farm/bottom/btn_pvp");
            run.Click(Chests + "/list/item(Clone)/btn_run");
            Assert.True(run.RunUntil(() => run.Scene == "m3_pvp" && GameObject.Find(Game) != null, maxFrames));
            Assert.True(run.RunUntil(() => Field().IsStatic() && Panel("player").IsMyTurn(), 300));
        }

        /// <summary>Runs frames until the board has been still for half a second.</summary>
        private static bool Settle(GameRun run)
        {
            int still = 0;
            return run.RunUntil(() => (still = Field().IsStatic() ? still + 1 : 0) >= 15, 600);
        }

        private static T TheGame<T>() where T : Component
        {
            return theGame.TheGame.GetComponent<theGame.UNetComponent>().GetComponent<T>();
        }

        private static StoneFieldPvP Field()
        {
            return GameObject.Find(Game + "/stones").GetComponent<StoneFieldPvP>();
        }

        private static Match3InfoWindow Panel(string side)
        {
            return GameObject.Find(Game + "/" + side).GetComponent<Match3InfoWindow>();
        }

        private static Elements[] Board()
        {
            return Field().GetPool().Select(c => c.Stone).ToArray();
        }

        private static GameObject[] Cards()
        {
            return GameObject.Find(Chests + "/list").GetComponentsInChildren<PvpChestItem>().Select(c => c.gameObject).ToArray();
        }

        private static GameObject[] Rewards()
        {
            return GameObject.Find(Chests + "/rewards/list").GetComponentsInChildren<PvpChestItemReward>().Select(c => c.gameObject).ToArray();
        }

        /// <summary>A side's goal counters as they read, "done/needed".</summary>
        private static string[] Goals(string side)
        {
            return GameObject.Find(Game + "/" + side).GetComponentsInChildren<Text>()
                .Where(t => t.name == "txt_col" || t.name == "txt_col_done").Select(t => t.text).ToArray();
        }

        /// <summary>The PvP tutorial's hint on show, or null.</summary>
        private static string Hint()
        {
            GameObject tutor = GameObject.Find("Canvas/tutorM3/pvp_tutor");
            Transform step = tutor == null ? null : tutor.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name.StartsWith("step"));
            return step == null ? null : step.name;
        }

        /// <summary>A tap on the tutorial's hint, beside the board.</summary>
        private static void Tap(GameRun run)
        {
            run.Click("Canvas/tutorM3/pvp_tutor/" + Hint());
        }

        /// <summary>
        /// The user's move: of the swaps the board offers, the one that matches the most stones of the user's open
        /// goals; false when the board offers none.
        /// </summary>
        private static bool Move()
        {
            Match3InfoWindow panel = Panel("player");
            var goals = panel.Tasks.Where(t => t.Visible && !t.IsComplete).Select(t => t.Target == Targets.CollectRed ? Elements.Red : Elements.Blue).ToList();
            var pick = Field().GetTipsForBot().Where(t => t.Value.Count > 1)
                .OrderByDescending(t => 10 * t.Value.Count(c => c != t.Key && c != t.Value[t.Value.Count - 1] && goals.Contains(c.Stone)) + t.Value.Count)
                .FirstOrDefault();
            if (pick.Key == null)
                return false;
            StoneCellPvP to = pick.Value[pick.Value.Count - 1];
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(pick.Key.Pos));
            Input.SetMouseButton(0, true);
            EngineHost.Frames(1);
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(to.Pos));
            EngineHost.Frames(1);
            Input.SetMouseButton(0, false);
            EngineHost.Frames(1);
            return true;
        }
    }
}
