// Stand-in for UNet (UnityEngine.Networking): a client's link to a server, and the objects the server spawned on it.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>A client: it connects to a server and hands the server's messages to its handlers.</summary>
    public class NetworkClient
    {
        private readonly Dictionary<short, NetworkMessageDelegate> _handlers = new Dictionary<short, NetworkMessageDelegate>();

        public NetworkClient()
        {
            RegisterHandler(MsgType.ObjectSpawn, ClientScene.OnObjectSpawn);
        }

        public NetworkConnection connection { get; private set; }

        public bool isConnected
        {
            get { return connection != null && connection.isConnected; }
        }

        public string serverIp { get; private set; }

        public int serverPort { get; private set; }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            _handlers[msgType] = handler;
        }

        /// <summary>Connects; the Connect handler runs once linked, the Disconnect handler when nothing answers.</summary>
        public void Connect(string serverIp, int serverPort)
        {
            this.serverIp = serverIp;
            this.serverPort = serverPort;
            connection = new NetworkConnection(-1, _handlers);
            if (!Transport.Connect(connection, serverIp, serverPort))
            {
                Debug.LogWarning("NetworkClient: no server at " + serverIp + ":" + serverPort);
                Transport.Disconnect(connection);
            }
        }

        /// <summary>Connects the host's own client to the server of this process.</summary>
        internal void ConnectLocal()
        {
            connection = new NetworkConnection(0, _handlers);
            Transport.ConnectLocal(connection);
        }

        public void Disconnect()
        {
            if (connection != null && connection.isConnected)
                Transport.Disconnect(connection);
        }

        /// <summary>Disconnects and stops handling messages.</summary>
        public void Shutdown()
        {
            Disconnect();
            _handlers.Clear();
        }
    }

    /// <summary>The client's side of spawning: the prefabs it can make and the copies it made.</summary>
    public static class ClientScene
    {
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> _objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        /// <summary>Lets the server spawn copies of the prefab here, by its NetworkIdentity's assetId.</summary>
        public static void RegisterPrefab(GameObject prefab)
        {
            NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
            if (identity == null)
            {
                Debug.LogError("RegisterPrefab " + prefab.name + " has no NetworkIdentity");
                return;
            }
            _prefabs[identity.assetId] = prefab;
        }

        /// <summary>Tells the server this client is ready to get spawned objects.</summary>
        public static bool Ready(NetworkConnection conn)
        {
            return conn.Send(MsgType.Ready, null);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            NetworkIdentity identity;
            return _objects.TryGetValue(netId, out identity) && identity ? identity.gameObject : null;
        }

        /// <summary>Destroys the copies the server spawned here.</summary>
        public static void DestroyAllClientObjects()
        {
            foreach (NetworkIdentity identity in _objects.Values)
                if (identity)
                    Object.Destroy(identity.gameObject);
            _objects.Clear();
        }

        internal static void OnObjectSpawn(NetworkMessage netMsg)
        {
            ObjectSpawnMessage msg = netMsg.ReadMessage<ObjectSpawnMessage>();
            GameObject prefab;
            if (!_prefabs.TryGetValue(msg.assetId ?? string.Empty, out prefab))
            {
                Debug.LogError("ClientScene: no registered prefab for asset " + msg.assetId);
                return;
            }
            GameObject copy = Object.Instantiate(prefab);
            NetworkIdentity identity = copy.GetComponent<NetworkIdentity>();
            identity.netId = new NetworkInstanceId(msg.netId);
            identity.isClient = true;
            identity.hasAuthority = true;
            identity.connectionToServer = netMsg.conn;
            _objects[identity.netId] = identity;
        }
    }
}
