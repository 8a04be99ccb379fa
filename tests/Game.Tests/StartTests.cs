using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The start chain: _Start, loading, sign-in with the game server stand-in, saving, analytics.</summary>
    public class StartTests
    {
        [Fact]
        public void ANewUserSignsInAndStartsANewGame()
        {
            using (GameRun run = new GameRun())
            {
                // A new run has to reach the "loading" scene before sign-in is attempted.
                Assert.True(run.RunUntil(() => run.Scene == "loading"));
                Assert.True(run.SignIn());
                // A positive id means the sign-in gave the new user an id.
                Assert.True(DataStorage.User.UserId > 0);
                Assert.Equal(DataStorage.Constants.PlayerStart.Level, DataStorage.User.Level);
                Assert.Equal(TutorPhase.Start, DataStorage.User.TutorPos.Phase);
            }
        }

        [Fact]
        public void AReturningUserReloadsTheLocalSaveAndReachesTheFarm()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                Assert.True(run.SignIn());
                // A returning user has no tutorial phase left, unlike the Start phase of a new
                // user.
                Assert.Equal(TutorPhase.none, DataStorage.User.TutorPos.Phase);
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
            }
        }

        [Fact]
        public void TheSavedGameComesBackFromTheServerWithoutALocalSave()
        {
            string dir;
            int gold;
            using (GameRun first = new GameRun())
            {
                Assert.True(first.SignIn());
                DataStorage.User.GainReward("gold", 7);
                gold = DataStorage.User.GetRes("gold").Val;
                bool saved = false;
                // The callback sets saved when the save gets its answer.
                DataStorage.User.NeedSaveGame(answer => saved = true);
                // Waiting here makes the save finish before the run is disposed and the local file
                // is deleted.
                Assert.True(first.RunUntil(() => saved));
                dir = first.Dir;
            }
            // With the local save file gone, the second run can only get the extra gold from the
            // server's copy.
            File.Delete(Path.Combine(dir, "save", Application.identifier + ".data"));
            using (GameRun second = new GameRun(dir))
            {
                Assert.True(second.SignIn());
                Assert.Equal(gold, DataStorage.User.GetRes("gold").Val);
            }
        }

        [Fact]
        public void AFarmWithNoDecorationOrGarbageLeftKeepsItsProfileOnTheNextLoad()
        {
            string dir;
            int gold;
            using (GameRun first = new GameRun())
            {
                Assert.True(first.SignIn());
                // As selling every decoration and clearing every garbage pile leave it.
                DataStorage.User.Things.RemoveAll(t => t.Model.Type == MapObjType.Decoration || t.Model.Type == MapObjType.Garbage);
                // The 7 gold makes the saved profile differ from a new user's start, so matching
                // gold later shows that the save was loaded.
                DataStorage.User.GainReward("gold", 7);
                gold = DataStorage.User.GetRes("gold").Val;
                DataStorage.User.SaveGame(true);
                dir = first.Dir;
            }
            // This run reuses the first run's directory and keeps its local save, unlike the
            // previous test.
            using (GameRun second = new GameRun(dir))
            {
                Assert.True(second.SignIn());
                Assert.Equal(gold, DataStorage.User.GetRes("gold").Val);
            }
        }

        [Fact]
        public void LosingTheServerAtSignInShowsTheLostConnectionDialog()
        {
            using (GameRun run = new GameRun())
            {
                Assert.True(run.RunUntil(() => GameObject.Find("Canvas/choose_mode/btn_device_user") != null));
                run.Click("Canvas/choose_mode/btn_device_user");
                // The server is stopped only after LoadingState leaves zero, so the loss happens
                // during sign-in and not before it.
                Assert.True(run.RunUntil(() => DataStorage.LoadingState > 0));
                run.StopServer();
                Assert.True(run.RunUntil(() => GameObject.Find("Canvas/lost_connection(Clone)") != null));
                Assert.Equal(utils.Lang.Get("i_autorization_error"), GameObject.Find("Canvas/lost_connection(Clone)/text").GetComponent<Text>().text);
                Assert.False(DataStorage.Loaded);
                run.Click("Canvas/lost_connection(Clone)/btn_ok");
                Assert.True(EngineHost.QuitRequested);
            }
        }

        [Fact]
        public void ANewerClientOnTheServerStopsLoadingWithTheUpdatePrompt()
        {
            // The variable is set before the run is created and cleared in finally, so it covers
            // this run's whole life and no later test in the same process sees it.
            Environment.SetEnvironmentVariable("GAME_SERVER_CLIENT_VERSION", "12");
            try
            {
                using (GameRun run = new GameRun())
                {
                    // SignIn reports false because loading stops at the update prompt.
                    Assert.False(run.SignIn());
                    Assert.NotNull(GameObject.Find("Canvas/new_version(Clone)"));
                    run.Click("Canvas/new_version(Clone)/btn_close");
                    Assert.True(EngineHost.QuitRequested);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_SERVER_CLIENT_VERSION", null);
            }
        }

        [Fact]
        public void TheStartOfTheGameReachesTheServersAnalytics()
        {
            using (GameRun run = new GameRun())
            {
                Assert.True(run.SignIn());
                string log = Path.Combine(run.Dir, "server", "analytics.log");
                // The log is polled because the start_game entry can be written some frames after
                // sign-in returns.
                Assert.True(run.RunUntil(() => File.Exists(log) && File.ReadAllText(log).Contains("start_game")));
            }
        }
    }
}
