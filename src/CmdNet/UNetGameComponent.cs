using System;
using System.Collections.Generic;
using theGame;
using UnityEngine;
using UnityEngine.Events;

namespace CmdNet
{
    /// <summary>
    /// Speaks the PvP match protocol over UNetGameService: a model goes out as a (typeMsg, msg) pair, the type naming
    /// the model and the text being its JSON, and a pair that comes in is read back and handed to its callback.
    /// It also starts the match: the client sends its player ("Player"), the host answers with the level and its own
    /// player ("Start"), and each side sets up UnetCombatComponent with the other's player. A bot game starts on the
    /// host alone.
    /// </summary>
    public class UNetGameComponent : MonoBehaviour
    {
        private const string MsgPlayer = "Player";
        private const string MsgStart = "Start";
        private const string MsgInitStoneField = "InitStoneField";
        private const string MsgSwapSwapStone = "SwapSwapStone";
        private const string MsgDropDownStone = "DropDownStone";
        private const string MsgSwapStone = "SwapStone";
        private const string MsgCollect = "Collect";
        private const string MsgDropTo = "DropTo";
        private const string MsgSpawn = "Spawn";
        private const string MsgSwitchMove = "SwitchMove";
        private const string MsgDestroy = "Destroy";
        private const string MsgChangeColor = "ChangeColor";
        private const string MsgRequestField = "RequestField";

        /// <summary>
        /// The host's answer to a client's player: the client's side of the match and the host's player.
        /// </summary>
        [Serializable]
        private class StartMessage
        {
            public UNetStartGameModel Start;
            public UNetPlayerDataModel Player;
        }

        public UnityAction<UnetStonesModel> OnActionInitStoneFieldResp;
        public UnityAction<UnetStonesModel> OnActionSwapSwapStoneResp;
        public UnityAction<UnetStonesModel> OnActionDropDownStoneResp;
        public UnityAction<UnetSwapStonesModel> OnActionSwapStoneResp;
        public UnityAction<UnetCollectStoneModel> OnActionCollectResp;
        public UnityAction<UnetDropToStoneModel> OnActionDropToResp;
        public UnityAction<UnetSpawnStoneModel> OnActionSpawnResp;
        public UnityAction<UnetSwitchMoveModel> OnActionSwitchMove;
        public UnityAction<UnetDestroyStoneModel> OnActionDestroyResp;
        public UnityAction<UnetChangeColorStoneModel> OnActionChangeColorResp;
        public UnityAction OnRequestFieldResp;

        private UNetGameService _gameService;
        private bool _started;
        private bool _fieldUp;

        /// <summary>
        /// The match's messages that came before this side's match screen took its field, in the order they came.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _early = new List<KeyValuePair<string, string>>();

        public void SetGameService(UNetGameService gameService)
        {
            _gameService = gameService;
            _gameService.OnActionResponce = OnResponce;
        }

        private void Update()
        {
            // A bot game has no peer to agree with: once the service works as host, the host starts alone.
            if (!_started && _gameService != null && _gameService.NetRole == UNetRole.Host && _gameService.IsBotGame())
            {
                _started = true;
                Setup(new UNetStartGameModel { GameRole = (int)UNetRole.Host, NameLevel = GetManager().Mission }, null, true);
            }

            if (_early.Count > 0 && IsFieldUp())
            {
                KeyValuePair<string, string>[] early = _early.ToArray();
                _early.Clear();
                foreach (KeyValuePair<string, string> message in early)
                {
                    Handle(message.Key, message.Value);
                }
            }
        }

        /// <summary>
        /// True once the match screen has been shown: it hands its field to UnetCombatComponent as it shows, and
        /// the board's messages are dropped before that.
        /// </summary>
        private bool IsFieldUp()
        {
            _fieldUp = _fieldUp || ScreenManager.CurManager != null && ScreenManager.CurManager.CurScreen is Combat.GameWndPvP;
            return _fieldUp;
        }

        /// <summary>
        /// Sent by the client once its link to the host is up.
        /// </summary>
        public void SendPlayerData()
        {
            Send(MsgPlayer, MyPlayer());
        }

        public void SendInitStoneField(UnetStonesModel model)
        {
            Send(MsgInitStoneField, model);
        }

        public void SendSwapStoneField(UnetSwapStonesModel model)
        {
            Send(MsgSwapStone, model);
        }

        public void SendCollect(UnetCollectStoneModel model)
        {
            Send(MsgCollect, model);
        }

        public void SendDropTo(UnetDropToStoneModel model)
        {
            Send(MsgDropTo, model);
        }

        public void SendSpawn(UnetSpawnStoneModel model)
        {
            Send(MsgSpawn, model);
        }

        public void SendSwitchMove(UnetSwitchMoveModel model)
        {
            Send(MsgSwitchMove, model);
        }

        public void SendDestroy(UnetDestroyStoneModel model)
        {
            Send(MsgDestroy, model);
        }

        public void SendChangeColor(UnetChangeColorStoneModel model)
        {
            Send(MsgChangeColor, model);
        }

        public void SendRequestField()
        {
            _gameService.Send(MsgRequestField, string.Empty);
        }

        private void Send(string typeMsg, object model)
        {
            _gameService.Send(typeMsg, JsonUtility.ToJson(model));
        }

        private void OnResponce(string typeMsg, string msg)
        {
            // In a bot game the service hands this side's own messages back; there is no peer to hear from.
            if (_gameService.IsBotGame())
            {
                return;
            }

            if (typeMsg == MsgPlayer)
            {
                OnPlayer(JsonUtility.FromJson<UNetPlayerDataModel>(msg));
            }
            else if (typeMsg == MsgStart)
            {
                OnStart(JsonUtility.FromJson<StartMessage>(msg));
            }
            else if (_early.Count > 0 || !IsFieldUp())
            {
                // The peer's match screen came up first: its messages wait for this side's.
                _early.Add(new KeyValuePair<string, string>(typeMsg, msg));
            }
            else
            {
                Handle(typeMsg, msg);
            }
        }

        private void Handle(string typeMsg, string msg)
        {
            switch (typeMsg)
            {
                case MsgInitStoneField:
                    Raise(OnActionInitStoneFieldResp, msg);
                    break;
                case MsgSwapSwapStone:
                    Raise(OnActionSwapSwapStoneResp, msg);
                    break;
                case MsgDropDownStone:
                    Raise(OnActionDropDownStoneResp, msg);
                    break;
                case MsgSwapStone:
                    Raise(OnActionSwapStoneResp, msg);
                    break;
                case MsgCollect:
                    Raise(OnActionCollectResp, msg);
                    break;
                case MsgDropTo:
                    Raise(OnActionDropToResp, msg);
                    break;
                case MsgSpawn:
                    Raise(OnActionSpawnResp, msg);
                    break;
                case MsgSwitchMove:
                    Raise(OnActionSwitchMove, msg);
                    break;
                case MsgDestroy:
                    Raise(OnActionDestroyResp, msg);
                    break;
                case MsgChangeColor:
                    Raise(OnActionChangeColorResp, msg);
                    break;
                case MsgRequestField:
                    if (OnRequestFieldResp != null)
                    {
                        OnRequestFieldResp();
                    }
                    break;
                default:
                    Debug.LogWarning("UNetGameComponent: unknown message " + typeMsg);
                    break;
            }
        }

        private static void Raise<T>(UnityAction<T> action, string msg)
        {
            if (action != null)
            {
                action(JsonUtility.FromJson<T>(msg));
            }
        }

        /// <summary>
        /// On the host: the client's player arrived, so the match starts on the level this host asked for.
        /// </summary>
        private void OnPlayer(UNetPlayerDataModel enemy)
        {
            if (_started || _gameService.NetRole != UNetRole.Host)
            {
                return;
            }

            _started = true;
            string level = GetManager().Mission;
            Send(MsgStart, new StartMessage
            {
                Start = new UNetStartGameModel { GameRole = (int)UNetRole.Client, NameLevel = level },
                Player = MyPlayer()
            });
            Setup(new UNetStartGameModel { GameRole = (int)UNetRole.Host, NameLevel = level }, enemy, true);
        }

        /// <summary>
        /// On a client: the host's answer.
        /// </summary>
        private void OnStart(StartMessage start)
        {
            if (_started)
            {
                return;
            }

            _started = true;
            Setup(start.Start, start.Player, start.Start.GameRole == (int)UNetRole.Host);
        }

        private static void Setup(UNetStartGameModel start, UNetPlayerDataModel enemy, bool isHost)
        {
            TheGame.GetComponent<UNetComponent>().GetCombatComponent().Setup(start, enemy, isHost);
        }

        private static UNetManager GetManager()
        {
            return TheGame.GetComponent<UNetComponent>().GetUNetManager();
        }

        private static UNetPlayerDataModel MyPlayer()
        {
            return new UNetPlayerDataModel
            {
                Name = DataStorage.User.UserName,
                Icon = DataStorage.User.IconId,
                Id = DataStorage.User.UserId
            };
        }
    }
}
