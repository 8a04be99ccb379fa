// Stand-in for UNet (UnityEngine.Networking): the one path every message takes between the two ends of a link.
// Both ends live in this process (the host and its own client), or the link goes to another process on this machine
// over TCP on 127.0.0.1: the server listens on its port, a client connects to it, and each message travels as one line
// "<msgType> <JSON body>".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Links connection ends and carries their messages. A sent message is queued and handed to the other end's
    /// handlers at the end of the frame, in the order sent, as a network would deliver it on a later frame. A message
    /// from another process is handed over at the end of the frame in which it came.
    /// While a link to another process is up, this process's virtual clock keeps pace with the other's: a frame ends
    /// only once the other side's clock (which it sends at each of its frame ends) or, if it sends none, real time has
    /// caught up with this one.
    /// </summary>
    internal static class Transport
    {
        /// <summary>The line carrying a side's clock: its virtual seconds since the link came up. Never handed to handlers.</summary>
        private const short ClockMsg = -1;

        /// <summary>How far, in virtual seconds, a side may run ahead of the other.</summary>
        private const float Slack = 0.05f;

        private struct Packet
        {
            public NetworkConnection To;
            public short MsgType;
            public string Body;
        }

        /// <summary>The socket of an end linked to another process.</summary>
        private sealed class Remote
        {
            public Socket Socket;
            public readonly List<byte> Received = new List<byte>();
            /// <summary>False on a client until the server's greeting (its Connect, naming the connection id) came.</summary>
            public bool Linked;
            /// <summary>This side's virtual clock and a real clock at the moment the link came up.</summary>
            public float Start;
            public Stopwatch Real;
            /// <summary>The other side's virtual seconds since the link came up; -1 until it sent one.</summary>
            public float PeerClock = -1f;
        }

        private static readonly Queue<Packet> _packets = new Queue<Packet>();
        private static readonly Dictionary<NetworkConnection, Remote> _remotes = new Dictionary<NetworkConnection, Remote>();
        private static readonly byte[] _buffer = new byte[16384];
        private static TcpListener _listener;
        private static int _listenPort = -1;
        private static bool _hooked;

        /// <summary>
        /// The server in this process takes connections on the port; unless the server is told not to listen, other
        /// processes reach it at 127.0.0.1:port. False when another program holds the port.
        /// </summary>
        public static bool Listen(int port)
        {
            Hook();
            if (!NetworkServer.dontListen)
            {
                try
                {
                    _listener = new TcpListener(IPAddress.Loopback, port);
                    _listener.Start();
                }
                catch (SocketException e)
                {
                    Debug.LogWarning("NetworkServer: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                    _listener = null;
                    return false;
                }
            }
            _listenPort = port;
            return true;
        }

        public static void StopListening()
        {
            _listenPort = -1;
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
        }

        /// <summary>
        /// Forgets the server, the links and the messages under way, as a new process starts with none (the engine's
        /// reset).
        /// </summary>
        public static void Reset()
        {
            NetworkServer.Shutdown();
            ClientScene.DestroyAllClientObjects();
            foreach (Remote remote in _remotes.Values)
                remote.Socket.Close();
            _remotes.Clear();
            StopListening();
            _packets.Clear();
        }

        /// <summary>
        /// Links a client's end to the server listening at address:port, in this process or another one on this
        /// machine; false when nothing listens there. A link to another process is up (Connect) once the server greets.
        /// </summary>
        public static bool Connect(NetworkConnection clientEnd, string address, int port)
        {
            Hook();
            if (!IsThisMachine(address))
                return false;
            clientEnd.address = address;
            if (_listenPort >= 0 && port == _listenPort)
            {
                Link(clientEnd, NetworkServer.Accept(false));
                return true;
            }
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(IPAddress.Loopback, port);
            }
            catch (SocketException)
            {
                socket.Close();
                return false;
            }
            socket.NoDelay = true;
            _remotes[clientEnd] = new Remote { Socket = socket };
            return true;
        }

        /// <summary>Links the host's own client to the server of this process.</summary>
        public static void ConnectLocal(NetworkConnection clientEnd)
        {
            Hook();
            Link(clientEnd, NetworkServer.Accept(true));
            clientEnd.address = "localClient";
        }

        public static bool Send(NetworkConnection from, short msgType, MessageBase msg)
        {
            string body = msg == null ? string.Empty : JsonUtility.ToJson(msg);
            if (from.Peer != null)
            {
                Queue(from.Peer, msgType, body);
                return true;
            }
            Remote remote;
            return _remotes.TryGetValue(from, out remote) && remote.Linked && Write(from, remote, msgType, body);
        }

        /// <summary>Cuts the link; both ends get a Disconnect message. An end that never linked gets it too (a failed connect).</summary>
        public static void Disconnect(NetworkConnection end)
        {
            Hook();
            NetworkConnection peer = end.Peer;
            end.Peer = null;
            end.isConnected = false;
            end.isReady = false;
            Queue(end, MsgType.Disconnect, string.Empty);
            NetworkServer.Forget(end);
            Remote remote;
            if (_remotes.TryGetValue(end, out remote))
            {
                // The other process sees its socket close and disconnects its end.
                _remotes.Remove(end);
                remote.Socket.Close();
            }
            if (peer != null)
            {
                peer.Peer = null;
                peer.isConnected = false;
                peer.isReady = false;
                Queue(peer, MsgType.Disconnect, string.Empty);
                NetworkServer.Forget(peer);
            }
        }

        private static void Link(NetworkConnection clientEnd, NetworkConnection serverEnd)
        {
            clientEnd.Peer = serverEnd;
            serverEnd.Peer = clientEnd;
            clientEnd.connectionId = serverEnd.connectionId;
            clientEnd.isConnected = serverEnd.isConnected = true;
            serverEnd.address = "127.0.0.1";
            Queue(serverEnd, MsgType.Connect, string.Empty);
            Queue(clientEnd, MsgType.Connect, string.Empty);
        }

        private static bool IsThisMachine(string address)
        {
            return address == "127.0.0.1" || address == "localhost";
        }

        private static void Queue(NetworkConnection to, short msgType, string body)
        {
            _packets.Enqueue(new Packet { To = to, MsgType = msgType, Body = body });
        }

        private static void Hook()
        {
            if (_hooked)
                return;
            _hooked = true;
            EngineHost.FrameEnded += Pump;
        }

        /// <summary>
        /// Takes new links and what came from other processes, delivers what was queued before this call (what the
        /// handlers send goes out at the next frame's end), then keeps pace with the other processes.
        /// </summary>
        private static void Pump()
        {
            while (_listener != null && _listener.Pending())
                Accept(_listener.AcceptSocket());
            Receive();
            for (int n = _packets.Count; n > 0; n--)
            {
                Packet packet = _packets.Dequeue();
                packet.To.Deliver(packet.MsgType, packet.Body);
            }
            KeepPace();
        }

        /// <summary>A client of another process: a new server end, greeted with its connection id.</summary>
        private static void Accept(Socket socket)
        {
            socket.NoDelay = true;
            NetworkConnection serverEnd = NetworkServer.Accept(false);
            serverEnd.address = "127.0.0.1";
            serverEnd.isConnected = true;
            Remote remote = new Remote { Socket = socket };
            _remotes[serverEnd] = remote;
            Up(remote);
            Write(serverEnd, remote, MsgType.Connect, serverEnd.connectionId.ToString(CultureInfo.InvariantCulture));
            Queue(serverEnd, MsgType.Connect, string.Empty);
        }

        private static void Up(Remote remote)
        {
            remote.Linked = true;
            remote.Start = Time.realtimeSinceStartup;
            remote.Real = Stopwatch.StartNew();
        }

        /// <summary>Reads every socket: its complete lines are queued for delivery; a closed one disconnects its end.</summary>
        private static void Receive()
        {
            foreach (KeyValuePair<NetworkConnection, Remote> pair in new List<KeyValuePair<NetworkConnection, Remote>>(_remotes))
            {
                Remote remote = pair.Value;
                bool closed;
                try
                {
                    while (remote.Socket.Available > 0)
                        remote.Received.AddRange(new ArraySegment<byte>(_buffer, 0, remote.Socket.Receive(_buffer)));
                    closed = remote.Socket.Poll(0, SelectMode.SelectRead) && remote.Socket.Available == 0;
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    closed = true;
                }
                for (int end = remote.Received.IndexOf((byte)'\n'); end >= 0; end = remote.Received.IndexOf((byte)'\n'))
                {
                    string line = Encoding.UTF8.GetString(remote.Received.GetRange(0, end).ToArray());
                    remote.Received.RemoveRange(0, end + 1);
                    Arrive(pair.Key, remote, line);
                }
                if (closed && _remotes.ContainsKey(pair.Key))
                    Disconnect(pair.Key);
            }
        }

        private static void Arrive(NetworkConnection end, Remote remote, string line)
        {
            int space = line.IndexOf(' ');
            short msgType = short.Parse(space < 0 ? line : line.Substring(0, space), CultureInfo.InvariantCulture);
            string body = space < 0 ? string.Empty : line.Substring(space + 1);
            if (msgType == ClockMsg)
            {
                remote.PeerClock = float.Parse(body, CultureInfo.InvariantCulture);
                return;
            }
            if (msgType == MsgType.Connect && !remote.Linked)
            {
                end.connectionId = int.Parse(body, CultureInfo.InvariantCulture);
                end.isConnected = true;
                Up(remote);
                body = string.Empty;
            }
            Queue(end, msgType, body);
        }

        private static bool Write(NetworkConnection end, Remote remote, short msgType, string body)
        {
            byte[] line = Encoding.UTF8.GetBytes(msgType.ToString(CultureInfo.InvariantCulture) + " " + body + "\n");
            try
            {
                remote.Socket.Send(line);
                return true;
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                Disconnect(end);
                return false;
            }
        }

        /// <summary>
        /// Sends this side's clock over every link to another process, then waits while this side is ahead of the
        /// other side's clock and of real time since the link came up.
        /// </summary>
        private static void KeepPace()
        {
            if (_remotes.Count == 0)
                return;
            foreach (KeyValuePair<NetworkConnection, Remote> pair in new List<KeyValuePair<NetworkConnection, Remote>>(_remotes))
                if (pair.Value.Linked)
                    Write(pair.Key, pair.Value, ClockMsg, (Time.realtimeSinceStartup - pair.Value.Start).ToString("R", CultureInfo.InvariantCulture));
            while (IsAhead())
            {
                Thread.Sleep(1);
                Receive();
            }
        }

        private static bool IsAhead()
        {
            foreach (Remote remote in _remotes.Values)
                if (remote.Linked && Time.realtimeSinceStartup - remote.Start > Math.Max(remote.PeerClock, (float)remote.Real.Elapsed.TotalSeconds) + Slack)
                    return true;
            return false;
        }
    }
}
