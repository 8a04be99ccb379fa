using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
    /// <summary>
    /// One run of the game from its first scene, as the player starts it: a fresh engine, the game's static data
    /// forgotten, its own save folder, and the game server stand-in on a free port of this machine.
    /// </summary>
    internal sealed class GameRun : IDisposable
    {
        public readonly string Dir;
        public readonly int Port;
        private RunningServer _server;

        public GameRun(string dir = null, bool withServer = true)
        {
            Dir = dir ?? Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Port = FreePort();
            Environment.SetEnvironmentVariable("GAME_SAVEDATA", Path.Combine(Dir, "save"));
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + Port);
            if (withServer)
                StartServer();
            EngineHost.Reset();
            typeof(DataStorage).TypeInitializer.Invoke(null, null);
            Player.SceneTable.Register();
            EngineHost.Start(Player.SceneTable.FirstScene);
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

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
