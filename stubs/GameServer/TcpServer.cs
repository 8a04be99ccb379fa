// Stand-in for the game's matchmaking and combat server: the TCP server that the game's CmdNet.Connection talks to
// (TcpNetComponent, MatchmakingComponent, CombatComponent). It listens on 127.0.0.1:<GAME_TCP_PORT, default 33000>,
// started and stopped by RunningServer. A message, both ways, is [int32 length of the rest][int32 category]
// [int32 command][protobuf body], little-endian; category 1 is matchmaking, 2 is combat.
// Matchmaking: 10 start search -> 1000; 11 stop search -> 1002; two searching clients are paired -> 1004 to both;
// 12 accept from both -> 1005 to each with its pStartCombatModel (its role, the level, the opponent). Combat messages
// are relayed as they are to the other client of the pair. A client that disconnects ends its pair.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using ProtoBuf;

namespace GameServer
{
    /// <summary>The TCP side of the server: matchmaking of two clients and the relay of their combat messages.</summary>
    public sealed class TcpServer
    {
        private const int HeaderSize = 8;
        private const int Matchmaking = 1;
        private const int Combat = 2;

        private const int StartFindCombatReq = 10;
        private const int StopFindCombatReq = 11;
        private const int AcceptStartGameReq = 12;
        private const int StartFindCombatDoneResp = 1000;
        private const int StopFindCombatDoneResp = 1002;
        private const int AcceptStartGameResp = 1004;
        private const int StartGameResp = 1005;

        /// <summary>The game's UNetRole values: the first of a pair builds the board (LocalUser), the second follows.</summary>
        private const int RoleClient = 1;
        private const int RoleLocalUser = 2;

        private const string DefaultLevel = "pvp_test1";

        private readonly TcpListener _listener;
        private readonly Thread _thread;
        private readonly object _lock = new object();
        private readonly List<Session> _sessions = new List<Session>();
        private readonly List<Session> _searching = new List<Session>();
        private readonly List<string> _levels;

        private TcpServer(int port)
        {
            _levels = PvpLevels();
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _thread = new Thread(Accept) { IsBackground = true, Name = "GameServer.Tcp" };
            _thread.Start();
        }

        /// <summary>Starts listening; null (with a line on the output) when the port is taken.</summary>
        public static TcpServer Start(int port)
        {
            try
            {
                return new TcpServer(port);
            }
            catch (SocketException e)
            {
                Console.WriteLine("tcp 127.0.0.1:" + port + " not started: " + e.Message);
                return null;
            }
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_lock)
            {
                foreach (Session session in _sessions)
                    session.Client.Close();
            }
            _thread.Join();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }

                Session session = new Session { Client = client, Stream = client.GetStream() };
                lock (_lock)
                    _sessions.Add(session);
                new Thread(() => Read(session)) { IsBackground = true, Name = "GameServer.TcpClient" }.Start();
            }
        }

        private void Read(Session session)
        {
            try
            {
                BinaryReader reader = new BinaryReader(session.Stream);
                while (true)
                {
                    int length = reader.ReadInt32();
                    int category = reader.ReadInt32();
                    int command = reader.ReadInt32();
                    byte[] body = reader.ReadBytes(length - HeaderSize);
                    lock (_lock)
                        Handle(session, category, command, body);
                }
            }
            catch (Exception)
            {
            }

            lock (_lock)
            {
                _sessions.Remove(session);
                _searching.Remove(session);
                if (session.Partner != null)
                    session.Partner.Partner = null;
                session.Partner = null;
                session.Client.Close();
            }
            Console.WriteLine("tcp: a client left");
        }

        private void Handle(Session session, int category, int command, byte[] body)
        {
            if (category == Combat)
            {
                if (session.Partner != null)
                    Send(session.Partner, Combat, command, body);
                return;
            }
            if (category != Matchmaking)
                return;

            Console.WriteLine("tcp matchmaking " + command);
            switch (command)
            {
                case StartFindCombatReq:
                    session.User = Deserialize<pCombatUserModel>(body);
                    Send(session, Matchmaking, StartFindCombatDoneResp, null);
                    if (!_searching.Contains(session))
                        _searching.Add(session);
                    Pair();
                    break;
                case StopFindCombatReq:
                    _searching.Remove(session);
                    Send(session, Matchmaking, StopFindCombatDoneResp, null);
                    break;
                case AcceptStartGameReq:
                    session.Accepted = true;
                    if (session.Partner != null && session.Partner.Accepted)
                        StartGame(session.Partner, session);
                    break;
            }
        }

        /// <summary>Pairs the two clients searching longest and asks both to accept.</summary>
        private void Pair()
        {
            while (_searching.Count >= 2)
            {
                Session first = _searching[0];
                Session second = _searching[1];
                _searching.RemoveRange(0, 2);
                first.Partner = second;
                second.Partner = first;
                first.Role = RoleLocalUser;
                second.Role = RoleClient;
                first.Accepted = false;
                second.Accepted = false;
                Send(first, Matchmaking, AcceptStartGameResp, null);
                Send(second, Matchmaking, AcceptStartGameResp, null);
            }
        }

        /// <summary>Both accepted: each gets its role, one PvP level for both and the other's user.</summary>
        private void StartGame(Session one, Session other)
        {
            string level = _levels[Random.Shared.Next(_levels.Count)];
            Send(one, Matchmaking, StartGameResp, Serialize(new pStartCombatModel { UserRole = one.Role, NameLevel = level, UserModel = other.User }));
            Send(other, Matchmaking, StartGameResp, Serialize(new pStartCombatModel { UserRole = other.Role, NameLevel = level, UserModel = one.User }));
        }

        /// <summary>Writes one message; a client gone meanwhile is left to its own reader.</summary>
        private static void Send(Session session, int category, int command, byte[] body)
        {
            body = body ?? new byte[0];
            using (MemoryStream packet = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(packet);
                writer.Write(HeaderSize + body.Length);
                writer.Write(category);
                writer.Write(command);
                writer.Write(body);
                try
                {
                    session.Stream.Write(packet.GetBuffer(), 0, (int)packet.Length);
                }
                catch (Exception)
                {
                }
            }
        }

        private static T Deserialize<T>(byte[] body)
        {
            using (MemoryStream stream = new MemoryStream(body))
                return Serializer.Deserialize<T>(stream);
        }

        private static byte[] Serialize<T>(T model)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Serializer.Serialize(stream, model);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The PvP levels the game knows: "pvpLevels" of db/pvp.json in the game's resources (GAME_RESOURCES, else
        /// src/Resources above the working or program folder), else the game's default level.
        /// </summary>
        private static List<string> PvpLevels()
        {
            string root = Environment.GetEnvironmentVariable("GAME_RESOURCES") ?? FindUp(Directory.GetCurrentDirectory()) ?? FindUp(AppContext.BaseDirectory);
            string path = root == null ? null : Path.Combine(root, "db", "pvp.json");
            if (path != null && File.Exists(path))
            {
                JsonElement levels;
                if (JsonDocument.Parse(File.ReadAllText(path)).RootElement.TryGetProperty("pvpLevels", out levels))
                {
                    List<string> names = levels.EnumerateArray().Select(e => e.GetString()).ToList();
                    if (names.Count > 0)
                        return names;
                }
            }
            return new List<string> { DefaultLevel };
        }

        private static string FindUp(string dir)
        {
            for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "src", "Resources");
                if (Directory.Exists(candidate))
                    return candidate;
            }
            return null;
        }

        private sealed class Session
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public pCombatUserModel User;
            public Session Partner;
            public int Role;
            public bool Accepted;
        }

        /// <summary>The game's CmdNet.pCombatUserModel (same field numbers).</summary>
        [ProtoContract]
        public sealed class pCombatUserModel
        {
            [ProtoMember(1)]
            public string IconId;

            [ProtoMember(2)]
            public int UserId;

            [ProtoMember(3)]
            public string UserName;
        }

        /// <summary>The game's CmdNet.pStartCombatModel (same field numbers).</summary>
        [ProtoContract]
        public sealed class pStartCombatModel
        {
            [ProtoMember(1)]
            public int UserRole;

            [ProtoMember(2)]
            public string NameLevel;

            [ProtoMember(3)]
            public pCombatUserModel UserModel;
        }
    }
}
