using System;
using System.Collections.Generic;
using System.Linq;
using Quests;
using theGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>
    /// Match-3 quest levels: a returning user at the farm starts the first quest's level (gs1, a fixed seed,
    /// so every run plays the same board) for a heart, plays it through the board's own input (the mouse of the
    /// engine stand-in), wins it or runs out of moves.
    /// </summary>
    public class Match3Tests
    {
        private const string Game = "Canvas/game";
        private const string QuestGiver = "FarmScene/characters/farmer/quest_giver_hud/ClickFon";
        private const string QuestInfo = "Canvas/quest_info";

        /// <summary>The goals of gs1.</summary>
        private static readonly Elements[] Goals1 = { Elements.Red, Elements.Blue };

        private static bool NoMoves()
        {
            return GameObject.Find("Canvas/m3_end1") != null;
        }

        [Fact]
        public void AQuestLevelStartsForAHeartAndASwapClearsStones()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                int hearts = StartQuestLevel(run);
                Assert.Equal(hearts - 1, DataStorage.User.Hearts);
                Assert.Equal("12", Label(Game + "/tasks_panel/txt_move_val"));
                Assert.Equal(new[] { "0/10", "0/10" }, Goals());

                // A swap the board suggests that matches red stones, a goal of gs1.
                StoneField field = Field();
                var tip = field.GetTips().First(t => Matched(t).Any(c => c.Stone == Elements.Red));
                List<StoneCell> matched = Matched(tip).ToList();
                Assert.All(matched, c => Assert.Equal(Elements.Red, c.Stone));
                Swap(tip.Key, tip.Value[tip.Value.Count - 1]);

                Assert.True(run.RunUntil(() => matched.Any(c => c.IsDestroyed)));
                Assert.Equal("11", Label(Game + "/tasks_panel/txt_move_val"));
                Assert.True(run.RunUntil(() => field.IsStatic() && Goals().First() != "0/10"));
                Assert.Equal("3/10", Goals().First());
                Assert.Equal("0/10", Goals().Last());
            }
        }

        [Fact]
        public void WinningALevelPaysTheQuestRewardAndGoesBackToTheFarm()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                StartQuestLevel(run);
                DbQuest quest = TheGame.GetComponent<QuestSystemManager>().GetActiveQuest();
                int gold = DataStorage.User.GetRes("gold").Val;
                int hearts = DataStorage.User.Hearts;

                Assert.True(Play(run, Goals1, null, () => GameObject.Find("Canvas/m3_reward") != null));
                Assert.True(quest.IsCompleted);
                Assert.Equal(hearts + 1, DataStorage.User.Hearts);
                run.Click("Canvas/m3_reward/btn_ok");

                Assert.Equal(gold + quest.Reward.First(r => r.Id == "gold").Val, DataStorage.User.GetRes("gold").Val);
                Assert.Null(TheGame.GetComponent<QuestSystemManager>().GetActiveQuest());
                Assert.DoesNotContain(quest, TheGame.GetComponent<QuestSystemManager>().GetActiveQuests());
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
            }
        }

        [Fact]
        public void RunningOutOfMovesOffersMoreMovesForDiamonds()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                StartQuestLevel(run);
                Assert.True(Play(run, new Elements[0], Goals1, NoMoves));
                Assert.Equal("0", Label(Game + "/tasks_panel/txt_move_val"));
                Assert.Equal("+" + DataStorage.Constants.Match3MovesCount, Label("Canvas/m3_end1/txt_col"));

                int diamonds = DataStorage.User.GetRes("diamond").Val;
                run.Click("Canvas/m3_end1/btn_next");
                Assert.Equal(diamonds - DataStorage.Constants.Match3MovesPrice.Val, DataStorage.User.GetRes("diamond").Val);
                Assert.Null(GameObject.Find("Canvas/m3_end1"));
                Assert.True(run.RunUntil(() => Label(Game + "/tasks_panel/txt_move_val") == "" + DataStorage.Constants.Match3MovesCount));

                // The level goes on with the bought moves, and on this board they are enough to win it.
                Assert.True(Play(run, Goals1, null, () => GameObject.Find("Canvas/m3_reward") != null));
            }
        }

        [Fact]
        public void AfterGameOverTheLevelRestartsForAHeartOrTheUserLeaves()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                StartQuestLevel(run);
                Assert.True(Play(run, new Elements[0], Goals1, NoMoves));
                run.Click("Canvas/m3_end1/btn_close");
                Assert.Null(GameObject.Find("Canvas/m3_end1"));

                int hearts = DataStorage.User.Hearts;
                run.Click("Canvas/m3_end2/btn_restart");
                Assert.Equal(hearts - 1, DataStorage.User.Hearts);
                Assert.Null(GameObject.Find("Canvas/m3_end2"));
                Assert.Equal("12", Label(Game + "/tasks_panel/txt_move_val"));
                Assert.Equal(new[] { "0/10", "0/10" }, Goals());

                Assert.True(Play(run, new Elements[0], Goals1, NoMoves));
                run.Click("Canvas/m3_end1/btn_close");
                run.Click("Canvas/m3_end2/btn_close");
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
            }
        }

        /// <summary>
        /// Signs in, waits for the farm and starts the quest of its quest giver: the giver opens "quest_info", whose
        /// start button spends a heart and loads "m3_editor". While the quest-info screen is not there yet, the test
        /// does what its OnShow and start button do. Waits for the board; returns the hearts before the start.
        /// </summary>
        private static int StartQuestLevel(GameRun run)
        {
            Assert.True(run.SignIn());
            Assert.True(run.RunUntil(() => run.Scene == "farm" && GameObject.Find(QuestGiver) != null));
            // The quest system tells its givers their quests a moment after they subscribe.
            run.RunUntil(() => false, 10);
            int hearts = DataStorage.User.Hearts;
            run.Click(QuestGiver);
            GameObject info = GameObject.Find(QuestInfo);
            Button start = info == null ? null : info.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == "btn_start");
            if (start != null)
                run.Click(PathOf(start.transform));
            else
            {
                QuestSystemManager quests = TheGame.GetComponent<QuestSystemManager>();
                DbQuest quest = quests.SelectQuest;
                GameContext.Level = quest.Level;
                GameContext.Mode = GameMode.Single;
                quest.IsCompleted = false;
                quests.SetActiveQuest(quest);
                quests.SelectQuest = null;
                DataStorage.User.Hearts--;
                DataStorage.User.SaveGame(false);
                LoadingManager.LoadScene("m3_editor");
            }
            Assert.Equal("gs1", GameContext.Level);

            Assert.True(run.RunUntil(() => run.Scene == "m3_editor" && GameObject.Find(Game) != null));
            // The grids lay their cells out at the end of a frame; then the board settles.
            run.RunUntil(() => false, 30);
            Assert.True(run.RunUntil(() => Field().IsStatic(), 300));
            return hearts;
        }

        private static StoneField Field()
        {
            return GameObject.Find(Game + "/stones").GetComponent<StoneField>();
        }

        /// <summary>The goals' counters as they read, "done/needed".</summary>
        private static IEnumerable<string> Goals()
        {
            return GameObject.Find(Game + "/tasks_panel").GetComponentsInChildren<Text>()
                .Where(t => t.name == "txt_col" || t.name == "txt_col_done").Select(t => t.text);
        }

        /// <summary>
        /// The stones a suggested swap matches: all of the tip (the stone to drag, the stones of the match, the
        /// partner last) but the two that swap.
        /// </summary>
        private static IEnumerable<StoneCell> Matched(KeyValuePair<StoneCell, List<StoneCell>> tip)
        {
            StoneCell partner = tip.Value[tip.Value.Count - 1];
            return tip.Value.Where(c => c != tip.Key && c != partner);
        }

        /// <summary>
        /// Makes the board's suggested swaps, each once the board is still: first those that match the fewest
        /// stones of the avoided colours, then those that match the most of the wanted ones; until the condition
        /// holds or 30 swaps are made.
        /// </summary>
        private static bool Play(GameRun run, Elements[] want, Elements[] avoid, Func<bool> done)
        {
            for (int move = 0; move < 30; move++)
            {
                if (!run.RunUntil(() => done() || Field().IsStatic(), 600) || run.RunUntil(done, 30))
                    return done();
                var pick = Field().GetTips()
                    .OrderBy(t => Matched(t).Count(c => avoid != null && avoid.Contains(c.Stone)))
                    .ThenByDescending(t => Matched(t).Count(c => want.Contains(c.Stone)))
                    .FirstOrDefault();
                if (pick.Key != null)
                    Swap(pick.Key, pick.Value[pick.Value.Count - 1]);
            }
            return run.RunUntil(done, 600);
        }

        /// <summary>Drags a stone onto its neighbour with the mouse: press on the stone, move onto the other, release.</summary>
        private static void Swap(StoneCell from, StoneCell to)
        {
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(from.Pos));
            Input.SetMouseButton(0, true);
            EngineHost.Frames(1);
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(to.Pos));
            EngineHost.Frames(1);
            Input.SetMouseButton(0, false);
            EngineHost.Frames(1);
        }
    }
}
