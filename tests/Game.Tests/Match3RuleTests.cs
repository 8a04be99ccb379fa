using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>
    /// The match-3 rules the levels rest on, through StoneField on small boards of fixed stones: a level of
    /// the test's own is loaded on the game screen (GameWnd.LoadLevel, as the quest start loads its level) and the
    /// player's drag swaps the stones. Letters are the colours: B blue, R red, G green, Y yellow, N brown; rows top down.
    /// </summary>
    public class Match3RuleTests
    {
        private const string Stones = "Canvas/game/stones/";
        /// <summary>A goal never reached, so that no level ends.</summary>
        private const string FarGoal = "{\"targetType\":3,\"count\":99}";

        /// <summary>Yellow and brown checkered over a bottom row whose blue stone stands in a line of red.</summary>
        private static readonly string[] Checkered = { "YNYN", "NYNY", "YNYN", "RRBR" };

        [Fact]
        public void ASwapThatMatchesNothingSwapsBackAndCostsNoMove()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                StoneField field = Board(run, Level(FarGoal, "", Checkered));
                // Yellow and brown trade places in the top row: both stones go over and come back.
                Swap("cell[0,0]", "cell[1,0]");
                Assert.True(field.GetStone(0).IsMoved && field.GetStone(1).IsMoved);
                Settle(run, field);
                Assert.Equal(Elements.Yellow, field.GetStone(0).Stone);
                Assert.Equal(Elements.Brown, field.GetStone(1).Stone);
                Assert.Equal("20", Label("Canvas/game/tasks_panel/txt_move_val"));
            }
        }

        [Fact]
        public void StonesAboveAClearedLineFallIntoItAndNewOnesFillTheTop()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                StoneField field = Board(run, Level(FarGoal, "", Checkered));
                // The blue stone trades places with the last red one: three red in the bottom row clear.
                Swap("cell[2,3]", "cell[3,3]");
                Settle(run, field);

                // Each column of the three red stones moved down one; the fourth kept its stones and the blue one.
                Assert.Equal("YNYY NYNN YNYB", Row(field, 1) + " " + Row(field, 2) + " " + Row(field, 3));
                Assert.All(Enumerable.Range(0, 4), x => Assert.True(field.GetStone(x).IsColorUsin));
                Assert.Equal("19", Label("Canvas/game/tasks_panel/txt_move_val"));
            }
        }

        [Theory]
        [InlineData("Four in a row", "YNGNY NYRYN RRBRN", "cell[2,1]", Elements.SmallBomb)]
        [InlineData("Five in a row", "YNGNY NYRYN RRBRR", "cell[2,1]", Elements.BigBomb)]
        [InlineData("L", "YNRNY NYRYN RRBRN", "cell[3,2]", Elements.BigBomb)]
        [InlineData("T", "YGRBY NYRYN YRBRY NYRYN", "cell[2,3]", Elements.BigBomb)]
        public void FourInALineFormASmallBombAndFiveALOrATABigOneWhereTheStoneWasSwapped(string shape, string rows, string from, Elements bomb)
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                StoneField field = Board(run, Level(FarGoal, "", rows.Split(' ')));
                // The blue stone at (2, 2) trades places with a red one and completes the shape there.
                Swap(from, "cell[2,2]");
                Settle(run, field);
                int width = rows.IndexOf(' ');
                var bombs = Enumerable.Range(0, width * rows.Split(' ').Length).Where(i => field.GetStone(i).IsBomb).ToList();
                Assert.True(bombs.SequenceEqual(new[] { 2 * width + 2 }), shape + ": one bomb, at the swap");
                Assert.Equal(bomb, field.GetStone(2 * width + 2).Stone);
            }
        }

        [Fact]
        public void CollectedColoursCountTowardsTheirGoalsUpToTheGoalsCount()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                // Two red and five yellow stones to collect; no red or yellow ones spawn.
                string goals = "{\"targetType\":1,\"count\":2},{\"targetType\":3,\"count\":5}";
                Board(run, Level(goals, "\"spawnRed\":false,\"spawnYelow\":false,", "YNRN", "NYRY", "YRBN", "NYYN"));
                // Three red stones in a column.
                Swap("cell[1,2]", "cell[2,2]");
                // A goal counts a stone as it lands on the goal, 1.3 s after the stone goes.
                Assert.True(run.RunUntil(() => Player.Program.Find("Canvas/game/tasks_panel/item[0]/fon_done") != null));
                Assert.Equal("2/2", Label("Canvas/game/tasks_panel/item[0]/fon_done/txt_col_done"));
                Assert.Equal("0/5", Label("Canvas/game/tasks_panel/item[1]/fon_not_done/txt_col"));
                Assert.Null(GameObject.Find("Canvas/m3_reward"));
            }
        }

        /// <summary>A level of fixed stones (all cells of the rows), 20 moves, seed 7, with the goals and spawn flags given.</summary>
        private static string Level(string targets, string spawns, params string[] rows)
        {
            var cells = rows.SelectMany((row, y) => row.Select((c, x) =>
                "{\"x\":" + x + ",\"y\":" + y + ",\"l1\":" + ("BRGYN".IndexOf(c) + 1) + "}"));
            return "{\"id\":\"rules\",\"seed\":7,\"mapWidth\":" + rows[0].Length + ",\"mapHeight\":" + rows.Length +
                ",\"steps\":20," + spawns + "\"targets\":[" + targets + "],\"cells\":[" + string.Join(",", cells) + "]}";
        }

        /// <summary>Signs in, opens the match-3 scene on gs1, then loads the level given in its place and waits for it.</summary>
        private static StoneField Board(GameRun run, string level)
        {
            Assert.True(run.SignIn());
            Assert.True(run.RunUntil(() => run.Scene == "farm"));
            GameContext.Mode = GameMode.Single;
            GameContext.Level = "gs1";
            LoadingManager.LoadScene("m3_editor");
            Assert.True(run.RunUntil(() => run.Scene == "m3_editor" && GameObject.Find(Stones + "cell[5,5]") != null));
            GameObject.Find("Canvas/game").GetComponent<GameWnd>().LoadLevel(utils.JSONNode.Parse(level));
            // The grid lays the new cells out at the end of a frame.
            run.RunUntil(() => false, 10);
            StoneField field = GameObject.Find(Stones.TrimEnd('/')).GetComponent<StoneField>();
            Assert.True(run.RunUntil(field.IsStatic));
            return field;
        }

        /// <summary>Runs frames until the board has been still for half a second (a cleared cell waits a frame to be filled).</summary>
        private static void Settle(GameRun run, StoneField field)
        {
            int still = 0;
            Assert.True(run.RunUntil(() => (still = field.IsStatic() ? still + 1 : 0) >= 15));
        }

        /// <summary>The player's drag from one stone onto its neighbour.</summary>
        private static void Swap(string from, string to)
        {
            Player.Program.Drag(Stones + from, Stones + to);
        }

        /// <summary>A row of the board in letters.</summary>
        private static string Row(StoneField field, int y)
        {
            int width = Checkered[0].Length;
            return new string(Enumerable.Range(0, width).Select(x => "?BRGYN"[(int)field.GetStone(x + y * width).Stone]).ToArray());
        }
    }
}
