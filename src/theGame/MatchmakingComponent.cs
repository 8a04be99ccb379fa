/*
 * Connects the game to the server's matchmaking service. Start takes the service from the shared
 * connection and routes its accept and start notifications to this component's public callbacks.
 * The public methods send search, stop and accept requests. Replies to search and stop are only
 * logged, and errors go to OnActionError.
 */
using CmdNet;
using UnityEngine;
using UnityEngine.Events;

namespace theGame
{
    public class MatchmakingComponent : TheGameComponent
    {
        private MatchmakingService _matchmakingService;
        /// <summary>
        /// Optional listeners; a notification is dropped when its listener is null.
        /// </summary>
        public UnityAction OnActionAcceptStartGame;
        public UnityAction<pStartCombatModel> OnActionStartGame;

        // Use this for initialization
        private void Start()
        {
            // Wiring happens in Start, so the connection must exist by then. If it does not, no
            // notifications arrive and the search methods return without sending.
            if (TcpNetComponent.GameConnection != null)
            {
                _matchmakingService = TcpNetComponent.GameConnection.MatchmakingService;
            }

            if (_matchmakingService != null)
            {
                _matchmakingService.OnActionAcceptStartGame = ActionAcceptStartGame;
                _matchmakingService.OnActionStartGame = ActionStartGame;
            }
        }

        // Update is called once per frame
        private void Update()
        {
        }

        public override void Init()
        {
            base.Init();
        }

        private void ActionAcceptStartGame()
        {
            if (OnActionAcceptStartGame != null)
            {
                OnActionAcceptStartGame();
            }
        }

        private void ActionStartGame(pStartCombatModel startCombatModel)
        {
            if (OnActionStartGame != null)
            {
                OnActionStartGame(startCombatModel);
            }

            // The enemy's name is logged after listeners run, whether or not any listener is set.
            Debug.LogError("My enemy := " + startCombatModel.UserModel.UserName);
        }

        public void AcceptStartGame()
        {
            // There is no null check here, so this needs the service found in Start.
            _matchmakingService.AcceptStartGame();
        }

        public void StartFindCombat()
        {
            if (_matchmakingService == null)
            {
                return;
            }

            // The player is identified by icon, id and name, copied from the stored user at the
            // moment of the call.
            var userModel = new pCombatUserModel();
            userModel.IconId = DataStorage.User.IconId;
            userModel.UserId = DataStorage.User.UserId;
            userModel.UserName = DataStorage.User.UserName;
            _matchmakingService.StartFindCombat(userModel, (string message) => {
                Debug.LogWarning("start find combat : " + message);
            }, OnActionError);
        }

        public void StopFindCombat()
        {
            if (_matchmakingService == null)
            {
                return;
            }

            _matchmakingService.StopFindCombat((string message) => {
                Debug.LogWarning("stop find combat : " + message);
            }, OnActionError);
        }

        private void OnActionError(string messageError)
        {
            Debug.LogError("Error : " + messageError);
        }
    }
}
