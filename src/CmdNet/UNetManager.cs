using System.Collections.Generic;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace CmdNet
{
    /// <summary>
    /// The network side of a PvP match. A match for one player (a bot game) is a host on its own. For two players it
    /// joins the open match of the same name listed in the Matchmaker, or hosts one and lists it there. The match
    /// starts (OnActionStartGame) when the host has all its players, or when a client is in.
    /// </summary>
    public class UNetManager : NetworkManager
    {
        /// <summary>
        /// On the host: the players by connection id, the host's own client (0) included.
        /// </summary>
        private readonly Dictionary<int, UNetPlayer> _players = new Dictionary<int, UNetPlayer>();
        private bool _started;
        private bool _listed;

        public UnityAction OnActionStartGame;

        public UNetRole NetRole { get; private set; } = UNetRole.None;

        /// <summary>
        /// The number of players of the current match; below 2 it is a bot game.
        /// </summary>
        public int MaxPlayers { get; private set; }

        /// <summary>
        /// The level asked for when the match was started; the host's one is played.
        /// </summary>
        public string Mission { get; private set; }

        /// <summary>
        /// Starts a new match search, leaving any earlier one. The match name is the build's prefix and the filter.
        /// </summary>
        public void StartMatch(int maxPlayers, string matchFilter, string mission)
        {
            StopMatch();
            MaxPlayers = maxPlayers;
            Mission = mission;

            if (maxPlayers < 2)
            {
                NetRole = UNetRole.Host;
                StartHost();
                return;
            }

            string matchName = Startup.PreficsUnet + matchFilter;
            Matchmaker.Listing listing = Matchmaker.Instance.Find(matchName);
            if (listing != null)
            {
                NetRole = UNetRole.Client;
                networkAddress = listing.Address;
                networkPort = listing.Port;
                StartClient();
                return;
            }

            NetRole = UNetRole.Host;
            if (StartHost() != null)
            {
                Matchmaker.Instance.List(matchName, networkAddress, networkPort);
                _listed = true;
            }
        }

        public void StopMatch()
        {
            Unlist();
            if (NetRole == UNetRole.Host)
            {
                StopHost();
            }
            else if (NetRole == UNetRole.Client)
            {
                StopClient();
            }

            _players.Clear();
            _started = false;
            NetRole = UNetRole.None;
        }

        public Dictionary<int, UNetPlayer> GetUNetPlayers()
        {
            return _players;
        }

        public override void OnStartServer()
        {
            NetworkServer.RegisterHandler(UNetConnection.MsgTypeRelay, UNetConnection.OnServerRelay);
        }

        public override void OnStartClient(NetworkClient newClient)
        {
            newClient.RegisterHandler(UNetConnection.MsgTypeRelay, UNetConnection.OnClientRelay);
        }

        public override void OnServerConnect(NetworkConnection conn)
        {
            // A full match takes nobody else.
            if (_started || _players.Count >= Mathf.Max(MaxPlayers, 1))
            {
                conn.Disconnect();
                return;
            }

            _players[conn.connectionId] = new UNetPlayer { PlayerNetworkConnection = conn };
            if (_players.Count >= Mathf.Max(MaxPlayers, 1))
            {
                StartGame();
            }
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            if (_players.Remove(conn.connectionId) && _started)
            {
                LostPeer();
            }
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            base.OnClientConnect(conn);
            if (NetRole == UNetRole.Client)
            {
                StartGame();
            }
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            base.OnClientDisconnect(conn);
            if (NetRole == UNetRole.Client && _started)
            {
                LostPeer();
            }
        }

        private void StartGame()
        {
            _started = true;
            Unlist();
            if (OnActionStartGame != null)
            {
                OnActionStartGame();
            }
        }

        /// <summary>
        /// The other side left a match under way: the login service's listeners (the battle screen) are told.
        /// </summary>
        private void LostPeer()
        {
            UNetLoginService loginService = TheGame.GetComponent<UNetComponent>().GetLoginService();
            if (loginService.OnActionDisconnection != null)
            {
                loginService.OnActionDisconnection();
            }
        }

        private void Unlist()
        {
            if (_listed)
            {
                Matchmaker.Instance.Disconnect();
                _listed = false;
            }
        }
    }
}
