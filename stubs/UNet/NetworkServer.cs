// Stand-in for UNet (UnityEngine.Networking): the server of this process.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The server: it takes connections on a port (from this process and, over TCP on 127.0.0.1, from others), hands
    /// their messages to its handlers and spawns objects on the clients. One per process.
    /// </summary>
    public static class NetworkServer
    {
        private static readonly Dictionary<short, NetworkMessageDelegate> _handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly List<NetworkConnection> _connections = new List<NetworkConnection>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> _objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        private static int _nextConnectionId = 1;
        private static uint _nextNetId = 1;

        public static bool active { get; private set; }

        public static int listenPort { get; private set; }

        /// <summary>When set, the server takes no connections from other processes (a host playing alone).</summary>
        public static bool dontListen { get; set; }

        public static ReadOnlyCollection<NetworkConnection> connections
        {
            get { return _connections.AsReadOnly(); }
        }

        public static bool Listen(int serverPort)
        {
            if (active)
            {
                Debug.LogError("NetworkServer: already listening on port " + listenPort);
                return false;
            }
            if (!Transport.Listen(serverPort))
                return false;
            active = true;
            listenPort = serverPort;
            return true;
        }

        /// <summary>Drops every client, destroys the spawned objects and forgets the handlers.</summary>
        public static void Shutdown()
        {
            if (!active)
                return;
            Transport.StopListening();
            foreach (NetworkConnection conn in _connections.ToArray())
            {
                conn.Handlers = null;
                Transport.Disconnect(conn);
            }
            _connections.Clear();
            _handlers.Clear();
            foreach (NetworkIdentity identity in _objects.Values)
                if (identity)
                    Object.Destroy(identity.gameObject);
            _objects.Clear();
            active = false;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            _handlers[msgType] = handler;
        }

        public static void SetClientReady(NetworkConnection conn)
        {
            conn.isReady = true;
        }

        /// <summary>
        /// Gives the object a network id and makes the client of <paramref name="conn"/> create its own copy, which that
        /// client owns. The object needs a NetworkIdentity whose prefab the client registered.
        /// </summary>
        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("SpawnWithClientAuthority " + obj.name + " has no NetworkIdentity");
                return false;
            }
            if (!active || conn == null || !conn.isReady)
            {
                Debug.LogError("SpawnWithClientAuthority " + obj.name + ": the server is not active or the connection is not ready");
                return false;
            }
            identity.netId = new NetworkInstanceId(_nextNetId++);
            identity.isServer = true;
            identity.clientAuthorityOwner = conn;
            _objects[identity.netId] = identity;
            if (conn.IsLocal)
                identity.hasAuthority = true;
            else
                conn.Send(MsgType.ObjectSpawn, new ObjectSpawnMessage { netId = identity.netId.Value, assetId = identity.assetId });
            return true;
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity identity;
            return _objects.TryGetValue(netId, out identity) && identity ? identity.gameObject : null;
        }

        /// <summary>A new server end for a client: the host's own client is 0, the others count up from 1.</summary>
        internal static NetworkConnection Accept(bool local)
        {
            NetworkConnection conn = new NetworkConnection(local ? 0 : _nextConnectionId++, _handlers);
            conn.IsLocal = local;
            _connections.Add(conn);
            return conn;
        }

        internal static void Forget(NetworkConnection conn)
        {
            _connections.Remove(conn);
        }
    }
}
