/*
 * Wraps the manager's match calls. Init fetches the manager and relays its start-game event as
 * OnActionReadyGame, and StartFindGame and StopFindGame rely on Init having set the manager.
 */
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.Events;

using theGame;

namespace CmdNet {
    public class UNetLoginService : MonoBehaviour {

        private UNetManager _uNetManager;

        public UnityAction OnActionReadyGame;
        public UnityAction OnActionDisconnection;

        void Start() {

        }

        void Update() {

        }

        public void Init() {

            // Without the component, Init does nothing and _uNetManager stays null.
            if (TheGame.GetComponent<UNetComponent>() != null) {

                _uNetManager = TheGame.GetComponent<UNetComponent>().GetUNetManager();
                if (_uNetManager == null) {
                    Debug.LogError("UNet Manager Is not create!!!");
                    return;
                }

                _uNetManager.OnActionStartGame = OnActionStartGame;
            }
        }

        public void StartFindGame(int maxPlayer, string mathcFilter, string mission) {
            _uNetManager.StartMatch(maxPlayer, mathcFilter, mission);
        }

        public void StopFindGame() {
            _uNetManager.StopMatch();
        }

        private void OnActionStartGame() {

            if (OnActionReadyGame != null) {
                OnActionReadyGame();
            }
        }
    }
}
