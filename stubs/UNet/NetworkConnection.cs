// Stand-in for UNet (UnityEngine.Networking): one end of the link between the server and a client.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// One end of a server-client link. The server keeps one per client (the host's own client is 0), a client keeps
    /// one to the server; both ends of a link carry the same <see cref="connectionId"/>. Messages sent here arrive at
    /// the other end's handlers (see <see cref="Transport"/>).
    /// </summary>
    public class NetworkConnection
    {
        public int connectionId;
        public bool isReady;
        public bool isConnected;
        public string address;

        /// <summary>The other end of the link; null until connected and after a disconnect.</summary>
        internal NetworkConnection Peer;

        /// <summary>The handlers of the side this end belongs to (the server's or its client's); null once that side shut down.</summary>
        internal Dictionary<short, NetworkMessageDelegate> Handlers;

        /// <summary>The server's end of the host's own client.</summary>
        internal bool IsLocal;

        internal NetworkConnection(int id, Dictionary<short, NetworkMessageDelegate> handlers)
        {
            connectionId = id;
            Handlers = handlers;
        }

        /// <summary>Sends a message to the other end; false when the link is down.</summary>
        public virtual bool Send(short msgType, MessageBase msg)
        {
            return Transport.Send(this, msgType, msg);
        }

        public void Disconnect()
        {
            Transport.Disconnect(this);
        }

        /// <summary>Hands one arrived message to this side's handler for its type; a handler's exception is logged.</summary>
        internal void Deliver(short msgType, string body)
        {
            NetworkMessageDelegate handler;
            if (Handlers == null || !Handlers.TryGetValue(msgType, out handler))
                return;
            try
            {
                handler(new NetworkMessage { msgType = msgType, conn = this, Body = body });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override string ToString()
        {
            return "connectionId: " + connectionId + " isReady: " + isReady;
        }
    }
}
