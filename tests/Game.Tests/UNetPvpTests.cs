using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Combat;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Two players on this machine find each other through the game server and play a PvP match over UNet. The
    /// host is this test's game; the client is the console player in a process of its own, driven through its
    /// standard input (the engine stand-in is one per process).
    /// </summary>
    public class UNetPvpTests
    {
        private const string Game = "Canvas/gamePvP";
        private const string LostConnection = "Canvas/lost_connection(Clone)";
        private static readonly string[] Results = { "win", "win_no_chest", "lose", "draw" };

        [Fact]
        public void TwoPlayersFindEachOtherPlayTheSameBoardTurnByTurnAndGetOppositeResults()
        {
            Match((run, client) =>
            {
                // Each turn begins on the same board on both sides, and both agree whose turn it is.
                List<char> turns = new List<char>();
                int still = 0;
                Func<bool> over = () => GameObject.Find("Canvas/pvp_end") != null;
                while (turns.Count < 100 && !over())
                {
                    Assert.True(Run(run, client, () => over() || (still = Field().IsStatic() ? still + 1 : 0) >= 15 &&
                        (Panel("player").IsMyTurn() || Panel("enemy").IsMyTurn()), 40 * 30));
                    if (over())
                        break;
                    // The host makes the first move at once, maybe before the client's board is up.
                    bool mine = Panel("player").IsMyTurn();
                    if (turns.Count > 0)
                    {
                        // (A turn that ends the match may end it on the client first.)
                        string[] seen = null;
                        Assert.True(Run(run, client, () => (seen = client.Tree(run)).Contains("  pvp_end") ||
                            Label(seen, "player", "txt_timer") != "" == !mine, 10));
                        if (seen.Contains("  pvp_end"))
                            continue;
                        Assert.Equal(Board(Player.Program.Tree().Split('\n')), Board(seen));
                    }
                    turns.Add(mine ? 'H' : 'C');
                    // The longest match, but a plain one first (a bomb gives one more move).
                    KeyValuePair<StoneCellPvP, List<StoneCellPvP>> move = Field().GetTipsForBot().Where(t => t.Value.Count > 1)
                        .OrderByDescending(t => turns.Count == 1 ? -t.Value.Count : t.Value.Count).First();
                    StoneCellPvP to = move.Value[move.Value.Count - 1];
                    if (mine)
                        Move(move.Key, to);
                    else
                        client.Send("drag " + Game + "/stones/" + move.Key.name + " " + Game + "/stones/" + to.name);
                    Assert.True(Run(run, client, () => !Field().IsStatic() || over(), 10 * 30));
                    // The client lags behind the first move: the move and the turn switch after it reach it at once.
                    if (turns.Count == 1)
                        Assert.True(run.RunUntil(() => (still = Field().IsStatic() ? still + 1 : 0) >= 15));
                }
                Assert.Contains('H', turns);
                Assert.Contains('C', turns);

                // Each side shows the result from its own side, a win on one being a loss on the other, and the link
                // that goes with the end is no lost connection to either.
                string mineResult = Results.Single(w => GameObject.Find("Canvas/pvp_end/" + w) != null);
                string[] end = null;
                Assert.True(Run(run, client, () => Results.Any(w => (end = client.Tree(run)).Contains("    " + w)), 90));
                string theirs = Results.Single(w => end.Contains("    " + w));
                Assert.Equal(mineResult == "draw" ? "draw" : mineResult == "lose" ? "win" : "lose", theirs.Replace("win_no_chest", "win"));
                string[] here = Player.Program.Tree().Split('\n');
                Assert.Equal(Goals(here, "player") + Goals(here, "enemy"), Goals(end, "enemy") + Goals(end, "player"));
                client.Send("wait " + (CmdNet.UNetManager.LostPeerDelay + 1));
                run.RunUntil(() => false, (int)(CmdNet.UNetManager.LostPeerDelay + 1) * 30);
                Assert.Null(GameObject.Find(LostConnection));
                Assert.DoesNotContain("  lost_connection(Clone)", client.Tree(run));
            });
        }

        [Fact]
        public void WhenTheClientGoesMidMatchTheHostsMatchEndsWithTheLostConnectionNoticeAndGoesBackToTheFarm()
        {
            Match((run, client) =>
            {
                Assert.True(Run(run, client, () => Panel("player").IsMyTurn() || Panel("enemy").IsMyTurn()));
                client.Dispose();
                Assert.True(run.RunUntil(() => GameObject.Find(LostConnection) != null, (int)(CmdNet.UNetManager.LostPeerDelay + 1) * 30));
                run.Click(LostConnection + "/btn_ok");
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
            });
        }

        /// <summary>
        /// Two users ready for PvP on one server: the host, this test's game, starts its search first and lists its
        /// match; the client, in its own process, joins it. Plays the match once both sides have it on screen.
        /// </summary>
        private static void Match(Action<GameRun, Peer> play)
        {
            string clientDir = ReadyUser(null, null);
            string hostDir = ReadyUser(Path.Combine(clientDir, "host"), Path.Combine(clientDir, "server"));
            string port = Environment.GetEnvironmentVariable("GAME_UNET_PORT");
            Environment.SetEnvironmentVariable("GAME_UNET_PORT", GameRun.FreePort().ToString());
            try
            {
                using (GameRun run = new GameRun(hostDir))
                using (Peer client = new Peer(Path.Combine(clientDir, "save")))
                {
                    client.Send("frames 30", "click Canvas/choose_mode/btn_device_user", "wait 15");
                    Assert.True(run.SignIn());
                    Assert.True(run.RunUntil(() => run.Scene == "farm" && FarmContext.FarmVision != null));
                    run.RunUntil(() => false, 10);

                    // The host's search finds no match of its name on the server, so it lists its own and listens.
                    run.Click("Canvas/farm/bottom/btn_pvp");
                    run.Click("Canvas/pvp_chest/list/item(Clone)/btn_run");
                    Func<CmdNet.UNetManager> manager = () => theGame.TheGame.GetComponent<theGame.UNetComponent>().GetUNetManager();
                    Assert.True(run.RunUntil(() => NetworkServer.active, 30));
                    run.RunUntil(() => false, 3);
                    Assert.Equal(CmdNet.UNetRole.Host, manager().NetRole);

                    // The client's search joins it; till the link is up the host's frames go at about real time.
                    client.Send("click Canvas/farm/bottom/btn_pvp", "click Canvas/pvp_chest/list/item(Clone)/btn_run");
                    client.Fed = Time.realtimeSinceStartup;
                    Assert.True(run.RunUntil(() =>
                    {
                        client.Feed();
                        Thread.Sleep(25);
                        return manager().GetUNetPlayers().Count == 2;
                    }, 20 * 30));
                    Assert.True(Run(run, client, () => run.Scene == "m3_pvp" && GameObject.Find(Game) != null));
                    play(run, client);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_UNET_PORT", port);
            }
        }

        /// <summary>
        /// A user past the farm's and the PvP tutorials, signed in once in the run folder given (a new one for null) on
        /// a server that knows the users of the server folder given; returns the run folder.
        /// </summary>
        private static string ReadyUser(string dir, string serverFrom)
        {
            if (serverFrom != null)
            {
                Directory.CreateDirectory(Path.Combine(dir, "server"));
                foreach (string file in Directory.GetFiles(serverFrom, "user_*.json"))
                    File.Copy(file, Path.Combine(dir, "server", Path.GetFileName(file)));
            }
            using (GameRun first = new GameRun(dir))
            {
                Assert.True(first.SignIn());
                DataStorage.User.TutorPos.Phase = TutorPhase.none;
                DataStorage.User.IsPVPTutorialEnable = false;
                DataStorage.User.SaveGame();
                first.RunUntil(() => false, 60);
                return first.Dir;
            }
        }

        /// <summary>Runs the host's frames, keeping the client busy, until the condition holds.</summary>
        private static bool Run(GameRun run, Peer client, Func<bool> condition, int maxFrames = 900)
        {
            return run.RunUntil(() =>
            {
                client.Feed();
                return condition();
            }, maxFrames);
        }

        /// <summary>The board in a tree printout: each cell with the stones and pieces shown on it.</summary>
        private static string Board(string[] tree)
        {
            int at = Array.IndexOf(tree, "    stones");
            return string.Join(" ", tree.Skip(at + 1).TakeWhile(l => l.StartsWith("     "))
                .Where(l => l.StartsWith("      cell[") || l.Contains("(Clone)")).Select(l => l.Trim()));
        }

        /// <summary>A side's goal counters in a tree printout, "done/needed".</summary>
        private static string Goals(string[] tree, string side)
        {
            return string.Join(" ", tree.SkipWhile(l => l != "    " + side).Skip(1).TakeWhile(l => l.StartsWith("     "))
                .Where(l => l.Contains("txt_col")).Select(l => l.Substring(l.IndexOf('"'))));
        }

        /// <summary>The text of a label in a side's panel of a tree printout.</summary>
        private static string Label(string[] tree, string side, string label)
        {
            string line = tree.SkipWhile(l => l != "    " + side).First(l => l.StartsWith("      " + label + " "));
            return line.Substring(line.IndexOf('"')).Trim('"');
        }

        private static StoneFieldPvP Field()
        {
            return GameObject.Find(Game + "/stones").GetComponent<StoneFieldPvP>();
        }

        private static Match3InfoWindow Panel(string side)
        {
            return GameObject.Find(Game + "/" + side).GetComponent<Match3InfoWindow>();
        }

        /// <summary>The host's move: a drag from one stone to the other.</summary>
        private static void Move(StoneCellPvP from, StoneCellPvP to)
        {
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(from.Pos));
            Input.SetMouseButton(0, true);
            EngineHost.Frames(1);
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(to.Pos));
            EngineHost.Frames(1);
            Input.SetMouseButton(0, false);
            EngineHost.Frames(1);
        }

        /// <summary>
        /// The console player in a process of its own, with its own save, on the server of this test's run. It is fed
        /// short waits ahead of the host's clock, so it keeps running frames (the two clocks keep pace over the link).
        /// </summary>
        private sealed class Peer : IDisposable
        {
            private const float Lead = 0.6f;
            private readonly Process _process;
            private readonly List<string> _lines = new List<string>();
            private int _marks;
            private bool _gone;

            /// <summary>The host's clock up to which the client has been given waits.</summary>
            public float Fed = float.MaxValue;

            public Peer(string saveDir)
            {
                string bin = Path.GetDirectoryName(typeof(Player.Program).Assembly.Location);
                ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(bin, "Player.dll") + "\"")
                {
                    WorkingDirectory = bin,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false
                };
                start.Environment["GAME_SAVEDATA"] = saveDir;
                _process = Process.Start(start);
                _process.OutputDataReceived += (sender, e) =>
                {
                    lock (_lines)
                        _lines.Add(e.Data ?? string.Empty);
                };
                _process.ErrorDataReceived += (sender, e) => { };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            public void Send(params string[] commands)
            {
                foreach (string command in commands)
                    _process.StandardInput.WriteLine(command);
                _process.StandardInput.Flush();
            }

            public void Feed()
            {
                for (; Fed < Time.realtimeSinceStartup + Lead; Fed += 0.2f)
                    Send("wait 0.2");
            }

            /// <summary>The client's tree, printed after the waits it was given; the host's frames run meanwhile.</summary>
            public string[] Tree(GameRun run)
            {
                // The player answers an unknown command with a line naming it: the mark after the tree.
                string mark = "unknown command: mark" + ++_marks + " ";
                Send("tree", "mark" + _marks);
                int at = -1;
                Assert.True(run.RunUntil(() =>
                {
                    Feed();
                    lock (_lines)
                        at = _lines.FindIndex(l => l.StartsWith(mark));
                    return at >= 0;
                }, 30 * 30));
                lock (_lines)
                {
                    string[] tree = _lines.Take(at).ToArray();
                    _lines.RemoveRange(0, at + 1);
                    return tree;
                }
            }

            /// <summary>Ends the player at once, as a closed game.</summary>
            public void Dispose()
            {
                if (_gone)
                    return;
                _gone = true;
                _process.Kill();
                _process.WaitForExit();
                _process.Dispose();
            }
        }
    }
}
