// Stand-in for UNet (UnityEngine.Networking): the component that starts and stops the server and the client.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Starts a host (a server with its own client), a server or a client, and turns their link messages into the
    /// OnServer*/OnClient* callbacks a subclass overrides.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";

        public int networkPort = 7777;

        /// <summary>The prefabs the server may spawn on this client.</summary>
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        public NetworkClient client;

        public bool isNetworkActive;

        /// <summary>A server with the host's own client connected to it; null when the server could not start.</summary>
        public NetworkClient StartHost()
        {
            if (!StartServer())
                return null;
            client = NewClient();
            client.ConnectLocal();
            return client;
        }

        public bool StartServer()
        {
            if (!NetworkServer.Listen(networkPort))
                return false;
            NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, m => OnServerReady(m.conn));
            isNetworkActive = true;
            OnStartServer();
            return true;
        }

        /// <summary>A client connecting to <see cref="networkAddress"/>:<see cref="networkPort"/>.</summary>
        public NetworkClient StartClient()
        {
            client = NewClient();
            client.Connect(networkAddress, networkPort);
            return client;
        }

        public void StopHost()
        {
            StopClient();
            StopServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active)
                return;
            NetworkServer.Shutdown();
            isNetworkActive = false;
        }

        public void StopClient()
        {
            if (client != null)
            {
                client.Shutdown();
                client = null;
                ClientScene.DestroyAllClientObjects();
            }
            isNetworkActive = NetworkServer.active;
        }

        private NetworkClient NewClient()
        {
            foreach (GameObject prefab in spawnPrefabs)
                if (prefab != null)
                    ClientScene.RegisterPrefab(prefab);
            NetworkClient newClient = new NetworkClient();
            newClient.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
            newClient.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
            isNetworkActive = true;
            OnStartClient(newClient);
            return newClient;
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient(NetworkClient client)
        {
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerReady(NetworkConnection conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
        }
    }
}
