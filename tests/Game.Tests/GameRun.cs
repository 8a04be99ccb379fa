using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// One run of the game from its first scene, as the player starts it: a fresh engine, the game's static data
    /// forgotten, its own save folder, and the game server stand-in on a free port of this machine.
    /// </summary>
    internal sealed class GameRun : IDisposable
    {
        /// <summary>The runs' folders of this test process, removed when it ends.</summary>
        private static readonly string Root = CreateRoot();

        public readonly string Dir;
        public readonly int Port;
        private RunningServer _server;

        public GameRun(string dir = null, bool withServer = true)
        {
            Dir = dir ?? Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Port = FreePort();
            Environment.SetEnvironmentVariable("GAME_SAVEDATA", Path.Combine(Dir, "save"));
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable("GAME_TCP_PORT", FreePort().ToString());
            if (withServer)
                StartServer();
            EngineHost.Reset();
            // The game's catalogues are static: each run starts them empty, as a new process would.
            foreach (System.Reflection.FieldInfo f in typeof(DataStorage).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
                if (!f.IsInitOnly && f.GetValue(null) != null && f.FieldType.IsClass && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(null, Activator.CreateInstance(f.FieldType));
            DataStorage.Loaded = false;
            DataStorage.LoadingState = 0;
            DataStorage.User = null;
            FarmContext.MoveObj = null;
            FarmContext.ThingsMoveDisabled = false;
            ScreenManager.ValidTouch = null;
            if (utils.Lang.Instance != null)
                utils.Lang.Instance.SetLang(SystemLanguage.English);
            ScreenManager.StartupScreen = null;
            TutorHideUi.HidedElements.Clear();
            Animal.onClick = null;
            // The farm camera keeps its place for the next farm in a static (as after a match-3 level).
            typeof(CameraZoom).GetField("_isCache", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
            Animal.onStateChange = null;
            CmdNet.Net.ResetUrls();
            Player.SceneTable.Register();
            EngineHost.Start(Player.SceneTable.FirstScene);
        }

        /// <summary>
        /// Signs in as this device's user from the loading scene's mode chooser and waits for the data to load.
        /// </summary>
        public bool SignIn()
        {
            if (!RunUntil(() => GameObject.Find("Canvas/choose_mode/btn_device_user") != null))
                return false;
            Click("Canvas/choose_mode/btn_device_user");
            return RunUntil(() => DataStorage.Loaded);
        }

        /// <summary>
        /// A run of a user who has played before and finished the tutorial: a first run signs in, the tutorial is
        /// marked done and saved; the returned run starts the game again on the same save and server.
        /// </summary>
        public static GameRun ReturningUser()
        {
            string dir;
            using (GameRun first = new GameRun())
            {
                first.SignIn();
                DataStorage.User.TutorPos.Phase = TutorPhase.none;
                DataStorage.User.SaveGame();
                first.RunUntil(() => false, 60);
                dir = first.Dir;
            }
            return new GameRun(dir);
        }

        /// <summary>
        /// A returning user on the farm; with pastNewSeason, after the new-season window (5 s in) was paged through and
        /// closed. beforeSignIn runs before the user signs in.
        /// </summary>
        public static GameRun AtTheFarm(bool pastNewSeason = false, Action<GameRun> beforeSignIn = null)
        {
            GameRun run = ReturningUser();
            beforeSignIn?.Invoke(run);
            Assert.True(run.SignIn());
            Assert.True(run.RunUntil(() => run.Scene == "farm" && FarmContext.FarmVision != null));
            run.RunUntil(() => false, 10);
            if (pastNewSeason)
            {
                Assert.True(run.RunUntil(() => Screen() == "new_season_window"));
                run.Click("Canvas/new_season_window/btn_next");
                run.Click("Canvas/new_season_window/btn_next");
                run.Click("Canvas/new_season_window/btn_luck_day");
                Assert.Equal("farm", Screen());
            }
            return run;
        }

        /// <summary>The screen on show, or null.</summary>
        public static string Screen()
        {
            ScreenManager screens = ScreenManager.CurManager;
            return screens != null && screens.CurScreen != null ? screens.CurScreen.name : null;
        }

        /// <summary>The text at path (found as the player's click finds it), or at path below root.</summary>
        public static string Label(string path, GameObject root = null)
        {
            return (root == null ? Player.Program.Find(path).transform : root.transform.Find(path)).GetComponent<Text>().text;
        }

        public static int Res(string id)
        {
            return DataStorage.User.GetRes(id).Val;
        }

        /// <summary>The farm's bed soil-id.</summary>
        public static Soil Bed(int id)
        {
            return GameObject.Find("FarmScene/grid/soil-" + id).GetComponent<Soil>();
        }

        /// <summary>The path of an object from its root, for the player's commands.</summary>
        public static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        public void StartServer()
        {
            _server = ServerHost.Start(Port, Path.Combine(Dir, "server"));
        }

        public void StopServer()
        {
            _server?.Dispose();
            _server = null;
        }

        public string Scene
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        /// <summary>Runs frames until the condition holds; false when it never does within the frames given.</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames = 900)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                EngineHost.Frames(1);
            }
            return condition();
        }

        public void Click(string path)
        {
            Player.Program.Click(path);
        }

        public void Dispose()
        {
            StopServer();
            EngineHost.Reset();
        }

        /// <summary>A copy of the game's resources folder, for a test whose game writes into it or reads a changed file.</summary>
        public static string CopyResources()
        {
            string resources = Path.Combine(Root, Guid.NewGuid().ToString("N"), "Resources");
            foreach (string file in Directory.GetFiles(Resources.Root, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(resources, Path.GetRelativePath(Resources.Root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            return resources;
        }

        private static string CreateRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "gamerun-" + Environment.ProcessId);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                try
                {
                    Directory.Delete(root, true);
                }
                catch (IOException)
                {
                }
            };
            return root;
        }

        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
