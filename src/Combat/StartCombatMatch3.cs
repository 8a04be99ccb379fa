/*
 * On start, copies the inspector prefix into the startup settings, logs the user, and, when a UNet
 * component exists, begins finding a game and starts the game service once the login service
 * reports the game ready.
 */
using UnityEngine;
using theGame;

namespace Combat
{
    //Bootstraps a Match3 combat
    public class StartCombatMatch3 : MonoBehaviour
    {
        public string UnetPrefics = "Developer";

        void Start()
        {
            theGame.Startup.PreficsUnet = UnetPrefics;
            Debug.LogWarning($"userName := {DataStorage.User.UserName} icon := {DataStorage.User.IconId}");

            var unetComponent = theGame.TheGame.GetComponent<theGame.UNetComponent>();

            if (unetComponent != null)
            {
                var loginService = unetComponent.GetLoginService();

                loginService.OnActionReadyGame = () =>
                {
                    Debug.LogError("Start game to " + (unetComponent.GetUNetManager().NetRole == CmdNet.ENetRole.ROLE_Host ? "Host!" : "Client!"));
                    // Clears its own handler first so the game service is started from this
                    // callback only once.
                    loginService.OnActionReadyGame = null;

                    var gameService = unetComponent.GetGameService();
                    gameService.StartWorking();
                };

                loginService.StartFindGame(2, string.Empty, string.Empty);
            }
        }

        void Update()
        {
        }
    }
}
