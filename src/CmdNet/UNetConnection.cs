using System;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace CmdNet
{
    /// <summary>
    /// The relay object of one host-client link. The host makes one per remote player and spawns it on that player's
    /// client with the player's authority; each copy hands itself to UNetGameService when it starts and carries
    /// (typeMsg, msg) pairs to the other copy. In a bot game the host makes plain local copies that send nothing.
    /// </summary>
    public class UNetConnection : NetworkBehaviour
    {
        /// <summary>The network message type of a relayed pair.</summary>
        public const short MsgTypeRelay = MsgType.Highest + 1;

        /// <summary>
        /// On the host: the link to the player this object serves.
        /// </summary>
        public NetworkConnection PlayerNetworkConnection;

        public UNetRole NetRole = UNetRole.None;

        public UnityAction<NetworkConnection, string, string> OnActionResponce;

        private UNetGameService _gameService;

        internal class RelayMessage : MessageBase
        {
            public uint netId;
            public string typeMsg;
            public string msg;
        }

        private void Awake()
        {
            // The match scene replaces the search scene; the link has to outlive it.
            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            UNetComponent uNetComponent = TheGame.GetComponent<UNetComponent>();
            _gameService = uNetComponent.GetGameService();
            _gameService.SetConnection(this);

            // The client reports its node id and its player; the host answers with the match start.
            if (NetRole == UNetRole.Client)
            {
                Send("System", connectionToServer.connectionId.ToString());
                uNetComponent.GetGameComponent().SendPlayerData();
            }
        }

        private void Update()
        {
            // A reset of the network (a new search) replaces the service; a link of the old match goes with it.
            if (!_gameService)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Sends the pair to the other copy: from the host to the player it serves, from a client to the host.
        /// </summary>
        public void Send(string typeMsg, string msg)
        {
            NetworkConnection link = isServer ? PlayerNetworkConnection : connectionToServer;
            if (link == null)
            {
                return;
            }

            link.Send(MsgTypeRelay, new RelayMessage { netId = netId.Value, typeMsg = typeMsg, msg = msg });
        }

        /// <summary>
        /// The handler of relayed pairs on the host (registered by UNetManager).
        /// </summary>
        internal static void OnServerRelay(NetworkMessage netMsg)
        {
            Receive(netMsg, NetworkServer.FindLocalObject);
        }

        /// <summary>
        /// The handler of relayed pairs on a client (registered by UNetManager).
        /// </summary>
        internal static void OnClientRelay(NetworkMessage netMsg)
        {
            Receive(netMsg, ClientScene.FindLocalObject);
        }

        private static void Receive(NetworkMessage netMsg, Func<NetworkInstanceId, GameObject> find)
        {
            RelayMessage message = netMsg.ReadMessage<RelayMessage>();
            GameObject target = find(new NetworkInstanceId(message.netId));
            UNetConnection connection = target != null ? target.GetComponent<UNetConnection>() : null;
            if (connection == null || connection.OnActionResponce == null)
            {
                Debug.LogWarning("UNetConnection: no receiver for " + message.typeMsg);
                return;
            }

            connection.OnActionResponce(netMsg.conn, message.typeMsg, message.msg);
        }
    }
}
