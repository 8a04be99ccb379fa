/*
 * Declares serializable message models and a component that manages per-player game connections.
 * StartWorking, which also runs when the login service signals a ready game, loads the player
 * table and role from the manager and sets a flag. From then on, Update calls CreateConnection
 * every frame. On the host, CreateConnection waits until every player connection is ready and then
 * creates one UNetConnection per player, once, guarded by isInit. SetConnection wires the single
 * connection on the client side. Send broadcasts to every player connection, or in a bot game
 * hands the message straight back to OnActionResponce. Responce consumes the host's "System"
 * messages as node ids and forwards all other messages.
 */
using System;
using System.Collections.Generic;

using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.Events;

using theGame;

namespace CmdNet {
    [Serializable]
    public class UNetPlayerDataModel {
        public string Name;
        public string Icon;
        public int Id;
    }

    [Serializable]
    public class UNetStartGameModel {
        public int GameRole;
        public string NameLevel;
    }

    [Serializable]
    public class UnetStonesModel {
        public List<UnetStoneModel> Stones = new List<UnetStoneModel>();
    }

    [Serializable]
    public class UnetSwapStonesModel {
        public int PositionIndex;
        public int To;
    }

    [Serializable]
    public class UnetCollectStoneModel {
        public int PositionIndex;
        public int NewL1;
        public bool BigCombo;
    }

    [Serializable]
    public class UnetDropToStoneModel {
        public int PositionIndex;
        public int To;
        public float Delay;
        public float Duration;
        public bool River;
    }

    [Serializable]
    public class UnetSpawnStoneModel {
        public int PositionIndex;
        public float Offset;
        public int L1;
    }

    [Serializable]
    public class UnetSwitchMoveModel {
        public int Next;
    }

    [Serializable]
    public class UnetDestroyStoneModel {
        public int PositionIndex;
        public bool Cleanup;
        public float Delay;
    }

    [Serializable]
    public class UnetChangeColorStoneModel {
        public int PositionIndex;
        public int Color;
    }


    public class UNetGameService : MonoBehaviour {

        /// <summary>
        /// On the host, keys are network connection ids. On a client the table holds one entry
        /// under key 0 for the connection passed to SetConnection. StartWorking replaces this
        /// dictionary with the manager's own instance.
        /// </summary>
        private Dictionary<int, UNetPlayer> _players = new Dictionary<int, UNetPlayer>();
        private UNetManager _uNetManager;
        private UNetLoginService _loginService;
        private UNetRole _netRole = UNetRole.None;
        /// <summary>
        /// isInit limits connection creation to once per StartWorking; isStartWorking gates Update.
        /// </summary>
        private bool isInit;
        private bool isStartWorking;

        public UnityAction OnActionStartGame;
        public UnityAction<string, string> OnActionResponce;

        public UNetRole NetRole {
            get {
                return _netRole;
            }
        }

        void Start() {

        }

        void Update() {
            if (!isStartWorking) {
                return;
            }

            // Runs every frame while working. The isInit and role checks inside CreateConnection
            // make repeated calls return early.
            CreateConnection();
        }

        private void CreateConnection() {
            // Only the host creates connection objects; a client receives its connection through
            // SetConnection.
            if (isInit || _netRole != UNetRole.Host) {
                return;
            }

            if (!IsBotGame()) {

                // All-or-nothing check: one unready connection returns before isInit is set, so
                // the whole check runs again next frame. With three players and one unready, a
                // warning is logged every frame until that player becomes ready.
                foreach (KeyValuePair<int, UNetPlayer> pair in _players) {
                    if (!pair.Value.PlayerNetworkConnection.isReady) {
                        Debug.LogWarning("network id := " + pair.Value.PlayerNetworkConnection.connectionId + " not ready!");
                        return;
                    }
                }
                Debug.LogWarning("Create Connection");
                isInit = true;
                foreach (KeyValuePair<int, UNetPlayer> pair in _players) {
                    // The entry whose key equals the host client's own connection id gets no
                    // spawned object, and so no UNetConnection.
                    if (pair.Key == _uNetManager.client.connection.connectionId) {
                        continue;
                    }

                    GameObject UNetConnectionGO = Instantiate(Resources.Load("Prefab/UNetConnection")) as GameObject;
                    // The object is spawned with client authority for that player's connection.
                    NetworkServer.SpawnWithClientAuthority(UNetConnectionGO, pair.Value.PlayerNetworkConnection);

                    UNetConnection connection = UNetConnectionGO.GetComponent<UNetConnection>();
                    connection.PlayerNetworkConnection = pair.Value.PlayerNetworkConnection;
                    pair.Value.PlayerUNetConnection = connection;
                }

            } else {
                // In a bot game the objects are instantiated but not network-spawned, and no entry
                // is skipped.
                isInit = true;
                foreach (KeyValuePair<int, UNetPlayer> pair in _players) {
                    GameObject UNetConnectionGO = Instantiate(Resources.Load("Prefab/UNetConnection")) as GameObject;
                    UNetConnection connection = UNetConnectionGO.GetComponent<UNetConnection>();
                    connection.PlayerNetworkConnection = pair.Value.PlayerNetworkConnection;
                    pair.Value.PlayerUNetConnection = connection;
                }
            }

        }

        public void SetConnection(UNetConnection connection) {

            //  Service init	
            TheGame.GetComponent<UNetComponent>().GetGameComponent();

            _loginService = TheGame.GetComponent<UNetComponent>().GetLoginService();
            _uNetManager = TheGame.GetComponent<UNetComponent>().GetUNetManager();
            // A later ready signal from the login service calls StartWorking again.
            _loginService.OnActionReadyGame = OnActionReadyGame;

            connection.NetRole = _uNetManager.NetRole;
            connection.OnActionResponce = Responce;

            _netRole = _uNetManager.NetRole;

            if (_netRole == UNetRole.Client) {
                // The client's table is reset to exactly one entry. It has NodeId -1 and no
                // network connection, because it only holds the local UNetConnection.
                _players.Clear();
                _players.Add(0, new UNetPlayer() {
                    NodeId = -1,
                    PlayerNetworkConnection = null,
                    PlayerUNetConnection = connection
                });
            }

            Debug.LogWarning("Set Connection myRole := " + _netRole + " count players := " + _players.Count);
        }

        private void OnActionReadyGame() {
            StartWorking();
        }

        public void Send(string typeMsg, string msg) {
            Debug.LogWarning("Send typeMsg := " + typeMsg + " msg := " + msg);

            // In a bot game nothing goes over the network; the message is delivered locally at
            // once.
            if (IsBotGame()) {
                OnActionResponce(typeMsg, msg);
                return;
            }

            foreach (KeyValuePair<int, UNetPlayer> pair in _players) {
                // Entries without a UNetConnection, such as the host's own entry skipped in
                // CreateConnection, receive nothing.
                if (pair.Value.PlayerUNetConnection != null) {
                    pair.Value.PlayerUNetConnection.Send(typeMsg, msg);
                }
            }
        }

        public void Responce(NetworkConnection conn, string typeMsg, string msg) {
            Debug.LogWarning("responce typeMsg := " + typeMsg + " msg := " + msg);

            // On the host, "System" messages carry a player's node id as decimal text and never
            // reach OnActionResponce. For example, "System" with "3" from connection 5 sets
            // _players[5].NodeId to 3. Unknown connections are dropped, and int.Parse throws on
            // non-numeric text.
            if (_netRole == UNetRole.Host && typeMsg == "System") {
                if (_players.ContainsKey(conn.connectionId)) {
                    _players[conn.connectionId].NodeId = int.Parse(msg);
                    Debug.LogWarning("nodeId := " + msg);
                }
                return;
            }

            if (OnActionResponce != null) {
                OnActionResponce(typeMsg, msg);
            }

        }

        public void StartWorking() {
            // Resetting isInit lets CreateConnection run again for the freshly loaded player
            // table.
            isInit = false;

            isStartWorking = true;

            _loginService = TheGame.GetComponent<UNetComponent>().GetLoginService();
            _loginService.OnActionReadyGame = OnActionReadyGame;

            _uNetManager = TheGame.GetComponent<UNetComponent>().GetUNetManager();
            _players = _uNetManager.GetUNetPlayers();
            _netRole = _uNetManager.NetRole;

            Debug.LogWarning("netRole := " + _netRole);
        }

        public void StopWorking() {
            // Stops Update from calling CreateConnection; the player table and existing
            // connections stay as they are.
            isStartWorking = false;
            isInit = false;
        }

        public bool IsBotGame() {
            // A MaxPlayers of 0 or 1 counts as a bot game. _uNetManager must already be set by
            // SetConnection or StartWorking.
            return _uNetManager.MaxPlayers < 2;
        }

    }
}
