/*
 * Owns the networking pieces as components on its own object, creating each one lazily on first
 * request and wiring its dependencies: the game component gets the game service, and the combat
 * component is initialised with the game component. Init spawns the UNetManager prefab as a child,
 * and Reset tears everything down and spawns a fresh manager, leaving the other pieces to be
 * recreated on their next request.
 */
using CmdNet;
using UnityEngine;

namespace theGame
{
    /// <summary>
    /// UnityNetworkManager组件,控制服务器以及socket，联入游戏微服务
    /// </summary>
    public class UNetComponent : TheGameComponent
    {

        private UNetLoginService _loginService;
        private UNetGameService _gameService;
        private UNetGameComponent _gameComponent;
        private UnetCombatComponent _combatComponent;
        private UNetManager _uNetManager;

        /// <summary>
        /// mission id for PvP battle from editor
        /// </summary>
        [SerializeField] private int _debugPvpMission = -1;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
        public override void Init()
        {
            base.Init();
            InitServer();
        }

        /// <summary>
        /// Components are destroyed first, then the match is stopped and the manager's whole object
        /// destroyed; fields are nulled so each getter creates a fresh instance, and InitServer
        /// runs last so a manager exists right after the reset.
        /// </summary>
        public void Reset()
        {
            if (_gameComponent != null)
            {
                Destroy(_gameComponent);
                _gameComponent = null;
            }
            if (_gameService != null)
            {
                Destroy(_gameService);
                _gameService = null;
            }
            if (_loginService != null)
            {
                Destroy(_loginService);
                _loginService = null;
            }
            if (_combatComponent != null)
            {
                Destroy(_combatComponent);
                _combatComponent = null;
            }

            if (_uNetManager != null)
            {
                _uNetManager.StopMatch();
                Destroy(_uNetManager.gameObject);
                _uNetManager = null;
            }

            InitServer();
        }

        void InitServer()
        {
            GameObject otherPlayer = Instantiate(Resources.Load("Prefab/UNetManager")) as GameObject;
            // If the instance is not a GameObject the cast yields null and _uNetManager is left as
            // it was.
            if (otherPlayer != null)
            {
                otherPlayer.transform.parent = transform;
                _uNetManager = otherPlayer.GetComponent<UNetManager>();
            }
        }

        public UNetManager GetUNetManager()
        {
            // Unity's overloaded == also treats a destroyed manager as null, so a destroyed one is
            // replaced here.
            if (_uNetManager == null)
            {
                InitServer();
            }
            return _uNetManager;
        }

        public UnetCombatComponent GetCombatComponent()
        {
            if (_combatComponent == null)
            {
                // Through GetGameComponent this may also create the game component and game
                // service, so the callbacks are registered on the same instance that
                // GetGameComponent returns later.
                _combatComponent = gameObject.AddComponent<UnetCombatComponent>();
                _combatComponent.Init(GetGameComponent());
            }
            return _combatComponent;
        }

        public UNetLoginService GetLoginService() {
            if (_loginService == null) {
                _loginService = gameObject.AddComponent<UNetLoginService>();
                _loginService.Init();
            }
            return _loginService;
        }

        public UNetGameService GetGameService() {
            if (_gameService == null) {
                // Unlike the login service, no Init call is made after adding it.
                _gameService = gameObject.AddComponent<UNetGameService>();
                }
            return _gameService;
        }

        public UNetGameComponent GetGameComponent() {
            if (_gameComponent == null) {
                _gameComponent = gameObject.AddComponent<UNetGameComponent>();
                _gameComponent.SetGameService(GetGameService());
            }
            return _gameComponent;
        }

        public bool IsBotGame()
        {
            // Creates the game service if it does not exist yet before asking it.
            return GetGameService().IsBotGame();
        }
    }
}
