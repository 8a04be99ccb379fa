/*
 * Sends matchmaking requests over a Connection and routes the replies to caller callbacks. The
 * constructor registers the instance with the connection for the Matchmaking category, and the
 * replies then arrive in HandleResponse. The public methods each build a SendObject carrying a
 * request code. HandleResponse maps each reply code to a private handler. Start-search and
 * stop-search each keep one pair of done/error callbacks that fire at most once, while
 * accept-start and start-game replies go to public callbacks that stay set. Only the start-game
 * reply reads its payload, which is deserialized into pStartCombatModel.
 */
using UnityEngine;
using UnityEngine.Events;
using CmdNet;

namespace CmdNet {
    public class MatchmakingService : IResponseHandler {
        #region MatchmakingCommands
        /// <summary>
        /// Request codes are 10–13 and reply codes start at 1000. HandleResponse matches only reply
        /// codes, so a request code or any other value falls through the switch and is ignored.
        /// </summary>
        enum MatchmakingCommand {
            StartFindCombatReq = 10,
            StopFindCombatReq = 11,
            AcceptStartGameReq = 12,
            StartGameReq = 13,

            StartFindCombatDoneResp = 1000,
            StartFindCombatErrorResp = 1001,
            StopFindCombatDoneResp = 1002,
            StopFindCombatErrorResp = 1003,
            AcceptStartGameResp = 1004,
            StartGameResp = 1005,
        }
        #endregion

        #region Handles
        /// <summary>
        /// Pending callbacks for the latest StartFindCombat or StopFindCombat call. A second call
        /// made before the reply arrives overwrites the pair, so only the newest callbacks are
        /// invoked.
        /// </summary>
        private UnityEngine.Events.UnityAction<string> _onActionStartFindCombatDone;
        private UnityEngine.Events.UnityAction<string> _onActionStartFindCombatError;
        private UnityEngine.Events.UnityAction<string> _onActionStopFindCombatDone;
        private UnityEngine.Events.UnityAction<string> _onActionStopFindCombatError;
        /// <summary>
        /// These public callbacks are never cleared by this class, unlike the private pairs, so
        /// they fire on every matching reply until the caller replaces them.
        /// </summary>
        public UnityEngine.Events.UnityAction OnActionAcceptStartGame;
        public UnityEngine.Events.UnityAction<pStartCombatModel> OnActionStartGame;
        #endregion

        private Connection _connection;

        public MatchmakingService(Connection connection) {
            _connection = connection;
            _connection.AddResponseHandler(CmdNet.ECategory.Matchmaking, this);
        }

        public void HandleResponse(int command, byte[] data) {
            // The cast is unchecked: an int that matches no member still converts and simply hits
            // no case.
            MatchmakingCommand commandType = (MatchmakingCommand)command;
            switch (commandType) {
                case MatchmakingCommand.StartFindCombatDoneResp:
                    {
                        HandleStartFindCombatDoneResp(data);
                        break;
                    }

                case MatchmakingCommand.StartFindCombatErrorResp:
                    {
                        HandleStartFindCombatErrorResp(data);
                        break;
                    }
                case MatchmakingCommand.StopFindCombatDoneResp:
                    {
                        HandleStopFindCombatDoneResp(data);
                        break;
                    }
                case MatchmakingCommand.StopFindCombatErrorResp:
                    {
                        HandleStopFindCombatErrorResp(data);
                        break;
                    }
                case MatchmakingCommand.AcceptStartGameResp:
                    {
                        HandleAcceptStartGameResp(data);
                        break;
                    }
                case MatchmakingCommand.StartGameResp:
                    {
                        HandleStartGameResp(data);
                        break;
                    }
            }
        }

        private void HandleStartFindCombatDoneResp(byte[] data) {
            if (_onActionStartFindCombatDone != null) {
                _onActionStartFindCombatDone("done");
            }
            // Both slots are cleared whichever reply came, which makes the pair one-shot. A
            // duplicate done or error reply then finds null and does nothing.
            _onActionStartFindCombatDone = null;
            _onActionStartFindCombatError = null;
        }
        private void HandleStartFindCombatErrorResp(byte[] data) {
            if (_onActionStartFindCombatError != null) {
                _onActionStartFindCombatError("error");
            }
            _onActionStartFindCombatDone = null;
            _onActionStartFindCombatError = null;
        }
        private void HandleStopFindCombatDoneResp(byte[] data) {
            if (_onActionStopFindCombatDone != null) {
                _onActionStopFindCombatDone("done");
            }
            _onActionStopFindCombatDone = null;
            _onActionStopFindCombatError = null;
        }
        /// <summary>
        /// Same one-shot pattern as the start-search handlers, applied to the stop-search pair.
        /// </summary>
        private void HandleStopFindCombatErrorResp(byte[] data) {
            if (_onActionStopFindCombatError != null) {
                _onActionStopFindCombatError("error");
            }
            _onActionStopFindCombatDone = null;
            _onActionStopFindCombatError = null;
        }
        private void HandleAcceptStartGameResp(byte[] data) {
            if (OnActionAcceptStartGame != null) {
                OnActionAcceptStartGame();
            }
        }
        private void HandleStartGameResp(byte[] data) {
            // The payload is parsed before the listener check, so it is deserialized even when no
            // one is listening.
            pStartCombatModel jModel = ProtoHelper.ProtoDeserialize<pStartCombatModel>(data);
            if (OnActionStartGame != null) {
                OnActionStartGame(jModel);
            }
        }

        public void StartFindCombat(pCombatUserModel userModel, UnityEngine.Events.UnityAction<string> actionDone, UnityEngine.Events.UnityAction<string> actionError) {
            // The callbacks are stored before Send, so the pair is already in place whenever the
            // reply is dispatched.
            _onActionStartFindCombatDone = actionDone;
            _onActionStartFindCombatError = actionError;

            SendObject sendObject = new SendObject();
            sendObject.category = ECategory.Matchmaking;
            sendObject.command = (int)MatchmakingCommand.StartFindCombatReq;
            sendObject.obj = userModel;
            _connection.Send(sendObject);
        }

        public void StopFindCombat(UnityEngine.Events.UnityAction<string> actionDone, UnityEngine.Events.UnityAction<string> actionError) {
            _onActionStopFindCombatDone = actionDone;
            _onActionStopFindCombatError = actionError;
            
            SendObject sendObject = new SendObject();
            sendObject.category = ECategory.Matchmaking;
            sendObject.command = (int)MatchmakingCommand.StopFindCombatReq;
            // Stop carries no payload; the server tells the request apart by category and command
            // alone.
            sendObject.obj = null;
            _connection.Send(sendObject);
        }

        /// <summary>
        /// Fire-and-forget: the reply is reported through OnActionAcceptStartGame rather than
        /// through a per-call callback.
        /// </summary>
        public void AcceptStartGame() {
            SendObject sendObject = new SendObject();
            sendObject.category = ECategory.Matchmaking;
            sendObject.command = (int)MatchmakingCommand.AcceptStartGameReq;
            sendObject.obj = null;
            _connection.Send(sendObject);
        }

    }
}
