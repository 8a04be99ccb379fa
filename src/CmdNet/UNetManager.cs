using System;
using System.Collections.Generic;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace CmdNet
{
    /// <summary>
    /// The network side of a PvP match. A match for one player (a bot game) is a host on its own. For two players it
    /// joins the open match of the same name listed in the Matchmaker (on the game server) and connects to its host, or
    /// hosts one and lists it there. The match starts (OnActionStartGame) when the host has all its players, or when a
    /// client is in. The host listens on networkPort, or on the port the setting GAME_UNET_PORT gives.
    /// </summary>
    public class UNetManager : NetworkManager
    {
        /// <summary>
        /// On the host: the players by connection id, the host's own client (0) included.
        /// </summary>
        private readonly Dictionary<int, UNetPlayer> _players = new Dictionary<int, UNetPlayer>();
        private bool _started;
        private bool _listed;
        private int _search;

        public const float LostPeerDelay = 3f;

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
            string port = Environment.GetEnvironmentVariable("GAME_UNET_PORT");
            if (!string.IsNullOrEmpty(port))
            {
                networkPort = int.Parse(port);
            }

            // A bot game takes nobody from outside.
            NetworkServer.dontListen = maxPlayers < 2;
            if (maxPlayers < 2)
            {
                NetRole = UNetRole.Host;
                StartHost();
                return;
            }

            string matchName = Startup.PreficsUnet + matchFilter;
            int search = _search;
            Matchmaker.Instance.Join(matchName, listing =>
            {
                // The search was stopped or started again meanwhile.
                if (search != _search)
                {
                    return;
                }

                if (listing != null)
                {
                    NetRole = UNetRole.Client;
                    networkAddress = listing.address;
                    networkPort = listing.port;
                    StartClient();
                    return;
                }

                NetRole = UNetRole.Host;
                if (StartHost() != null)
                {
                    Matchmaker.Instance.List(matchName, networkAddress, networkPort);
                    _listed = true;
                }
            });
        }

        public void StopMatch()
        {
            _search++;
            CancelInvoke("LostPeer");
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
                Invoke("LostPeer", LostPeerDelay);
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
                Invoke("LostPeer", LostPeerDelay);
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
        /// The other side left a match under way: the login service's listeners (the battle screen) are told, after
        /// <see cref="LostPeerDelay"/> seconds, unless this side leaves the match meanwhile: a side that shows the
        /// result leaves at once, and the other, a moment behind, then shows its own.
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
