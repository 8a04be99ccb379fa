// Stand-in for UNet (UnityEngine.Networking): the one path every message takes between the two ends of a link.
// For now both ends live in this process (the host and its own client, or a client of the server in this process);
// carrying a link to another process changes only this file.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Links connection ends and carries their messages. A sent message is queued and handed to the other end's
    /// handlers at the end of the frame, in the order sent, as a network would deliver it on a later frame.
    /// </summary>
    internal static class Transport
    {
        private struct Packet
        {
            public NetworkConnection To;
            public short MsgType;
            public string Body;
        }

        private static readonly Queue<Packet> _packets = new Queue<Packet>();
        private static int _listenPort = -1;
        private static bool _hooked;

        /// <summary>The server in this process takes connections on the port.</summary>
        public static void Listen(int port)
        {
            Hook();
            _listenPort = port;
        }

        public static void StopListening()
        {
            _listenPort = -1;
        }

        /// <summary>
        /// Forgets the server, the links and the messages under way, as a new process starts with none (the engine's
        /// reset).
        /// </summary>
        public static void Reset()
        {
            NetworkServer.Shutdown();
            ClientScene.DestroyAllClientObjects();
            _packets.Clear();
            _listenPort = -1;
        }

        /// <summary>Links a client's end to the server listening at address:port; false when nothing listens there.</summary>
        public static bool Connect(NetworkConnection clientEnd, string address, int port)
        {
            Hook();
            if (_listenPort < 0 || port != _listenPort || !IsThisMachine(address))
                return false;
            Link(clientEnd, NetworkServer.Accept(false));
            clientEnd.address = address;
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
            if (from.Peer == null)
                return false;
            Queue(from.Peer, msgType, msg == null ? string.Empty : JsonUtility.ToJson(msg));
            return true;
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

        /// <summary>Delivers what was queued before this call; what the handlers send goes out at the next frame's end.</summary>
        private static void Pump()
        {
            for (int n = _packets.Count; n > 0; n--)
            {
                Packet packet = _packets.Dequeue();
                packet.To.Deliver(packet.MsgType, packet.Body);
            }
        }
    }
}
