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

        /// <summary>
        /// How long the board stays still, all the moves before it replayed, before a turn switch is applied.
        /// </summary>
        private const float StillTime = 0.25f;

        private UNetGameService _gameService;
        private bool _started;
        private Combat.StoneFieldPvP _field;
        private float _still;

        /// <summary>
        /// The match's messages held back, in the order they came: all of them till this side's match screen has
        /// taken its field (the board drops them before that), and from a turn switch on till the board is still.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _held = new List<KeyValuePair<string, string>>();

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

            if (!IsFieldUp())
            {
                return;
            }

            // A client replays the host's moves after they come; the turn switch that follows them waits till the
            // board is still, so their pieces count for the side that moved.
            _still = _field.IsStatic() ? _still + Time.deltaTime : 0f;
            while (_held.Count > 0 && (_held[0].Key != MsgSwitchMove || _still >= StillTime))
            {
                KeyValuePair<string, string> message = _held[0];
                _held.RemoveAt(0);
                Handle(message.Key, message.Value);
            }
        }

        /// <summary>
        /// True once the match screen has been shown: it hands its field to UnetCombatComponent as it shows.
        /// </summary>
        private bool IsFieldUp()
        {
            if (_field == null && ScreenManager.CurManager != null && ScreenManager.CurManager.CurScreen is Combat.GameWndPvP)
            {
                _field = ScreenManager.CurManager.CurScreen.GetComponentInChildren<Combat.StoneFieldPvP>();
            }
            return _field != null;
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
            else if (_held.Count > 0 || typeMsg == MsgSwitchMove || !IsFieldUp())
            {
                _held.Add(new KeyValuePair<string, string>(typeMsg, msg));
            }
            else
            {
                Handle(typeMsg, msg);
            }
        }

        private void Handle(string typeMsg, string msg)
        {
            _still = 0f;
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
