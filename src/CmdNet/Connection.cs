using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Events;

namespace CmdNet
{
    /// <summary>
    /// The TCP link to the game's matchmaking and combat server. A message on the wire, both ways, is
    /// [int32 length of the rest][int32 category][int32 command][protobuf body], little-endian.
    /// Connecting and reading run on a thread of their own; Update, once a frame, hands what happened to the
    /// listeners: OnActionInClient when the link comes up or goes down, OnErrorInClient with the reason of a failure,
    /// and each message to the handler of its category.
    /// </summary>
    public class Connection
    {
        private const int HeaderSize = 8;

        private readonly string _host;
        private readonly int _port;
        private readonly Dictionary<ECategory, IResponseHandler> _handlers = new Dictionary<ECategory, IResponseHandler>();
        private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();
        private NetworkStream _stream;
        private volatile bool _connected;

        public UnityAction OnActionInClient;
        public UnityAction<string> OnErrorInClient;

        public Connection(string host, int port)
        {
            _host = host;
            _port = port;
            MatchmakingService = new MatchmakingService(this);
            CombatService = new CombatService(this);
        }

        public MatchmakingService MatchmakingService { get; private set; }

        public CombatService CombatService { get; private set; }

        /// <summary>
        /// Connects and keeps reading in the background; a refused connect or a lost link is reported by Update.
        /// </summary>
        public void StartWorkServer()
        {
            Thread thread = new Thread(Work);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// True while the link to the server is up.
        /// </summary>
        public bool IsLogin()
        {
            return _connected;
        }

        public void AddResponseHandler(ECategory category, IResponseHandler handler)
        {
            _handlers[category] = handler;
        }

        /// <summary>
        /// Writes the request; without a link it is dropped and reported.
        /// </summary>
        public void Send(SendObject sendObject)
        {
            if (!_connected)
            {
                RaiseError("no connection to " + _host + ":" + _port);
                return;
            }

            byte[] body = ProtoHelper.ProtoSerialize(sendObject.obj);
            using (MemoryStream packet = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(packet);
                writer.Write(HeaderSize + body.Length);
                writer.Write((int)sendObject.category);
                writer.Write(sendObject.command);
                writer.Write(body);
                try
                {
                    _stream.Write(packet.GetBuffer(), 0, (int)packet.Length);
                }
                catch (Exception e)
                {
                    RaiseError(e.Message);
                }
            }
        }

        /// <summary>
        /// Hands what the background thread got since the last call to the listeners, on the caller's thread.
        /// </summary>
        public void Update()
        {
            Action action;
            while (_events.TryDequeue(out action))
            {
                action();
            }
        }

        private void Work()
        {
            try
            {
                TcpClient client = new TcpClient();
                client.Connect(_host, _port);
                _stream = client.GetStream();
                _connected = true;
                _events.Enqueue(RaiseChanged);

                BinaryReader reader = new BinaryReader(_stream);
                while (true)
                {
                    int length = reader.ReadInt32();
                    ECategory category = (ECategory)reader.ReadInt32();
                    int command = reader.ReadInt32();
                    byte[] body = reader.ReadBytes(length - HeaderSize);
                    _events.Enqueue(() => Dispatch(category, command, body));
                }
            }
            catch (Exception e)
            {
                bool wasConnected = _connected;
                _connected = false;
                string error = e is EndOfStreamException ? "the server closed the connection" : e.Message;
                _events.Enqueue(() => RaiseError(error));
                if (wasConnected)
                {
                    _events.Enqueue(RaiseChanged);
                }
            }
        }

        private void Dispatch(ECategory category, int command, byte[] body)
        {
            IResponseHandler handler;
            if (_handlers.TryGetValue(category, out handler))
            {
                handler.HandleResponse(command, body);
            }
        }

        private void RaiseChanged()
        {
            if (OnActionInClient != null)
            {
                OnActionInClient();
            }
        }

        private void RaiseError(string error)
        {
            if (OnErrorInClient != null)
            {
                OnErrorInClient(error);
            }
        }
    }
}
