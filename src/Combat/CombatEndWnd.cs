/*
 * Screen that shows the outcome of a PvP match. A caller uses the static Show to store the outcome
 * in a static field and switch to the "pvp_end" screen; if the player has no free chest, a win
 * becomes the no-chest variant. OnShow then indexes CombatEndWindows by the enum value, shows and
 * initialises that window, and stops the network matchmaking and game services. Every child
 * window's close button leads to OnCompleteButton, which loads the "farm" scene.
 */
using CmdNet;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using utils;

namespace Combat
{
    /// <summary>
    /// Окно конца сражения. Управляет отображением: победа, проигрыш или ничья
    /// </summary>
    public class CombatEndWnd : GuiScreen
    {
        /// <summary>
        /// Static so Show can set it before any instance is displayed; None makes OnShow show
        /// nothing.
        /// </summary>
        private static TypeWindow _typeWindow = TypeWindow.None;
        /// <summary>
        /// The array order must match TypeWindow values: index 0 win, 1 win without chest, 2 lose,
        /// 3 draw.
        /// </summary>
        public CombatEndWindow[] CombatEndWindows;

        protected override void OnStart()
        {
            base.OnStart();
            foreach (var combatEndWindowse in CombatEndWindows)
                combatEndWindowse.OnCompleteButton = OnCompleteButton;
        }

        private void OnCompleteButton()
        {
            Debug.LogWarning("Exit window and PVP");
            LoadingManager.LoadScene("farm");
        }

        public override void OnShow()
        {
            base.OnShow();

            if (_typeWindow == TypeWindow.None)
                return;


            // The stored type is not reset after use, so each later OnShow with the same type
            // calls Init again, and Init changes the rating and saves.
            CombatEndWindows[(int) _typeWindow].ShowWindow(true);
            CombatEndWindows[(int) _typeWindow].Init();

            Disconected();
        }

        /// <summary>
        /// Static so the lost-connection handler in GameWndPvP can call it too; each service is
        /// null-checked, and with no UNetComponent nothing happens.
        /// </summary>
        public static void Disconected()
        {
            var tnet = TheGame.GetComponent<UNetComponent>();
            if (tnet != null)
            {
                var ul = tnet.GetLoginService();
                if (ul != null)
                    ul.StopFindGame();
                var us = tnet.GetGameService();
                if (us != null)
                    us.StopWorking();
            }
        }

        private void Update()
        {
        }

        public static void Show(TypeWindow typeWindow)
        {
            _typeWindow = typeWindow;

            // When the screen is already showing, only the stored type changes and the
            // win-to-no-chest swap below is skipped.
            if (ScreenManager.CurManager.IsScreenShowing("pvp_end"))
                return;

            //если сфейды закончились.
            if (_typeWindow == TypeWindow.Win && !DataStorage.User.IsAnyFreeChest())
                _typeWindow = TypeWindow.Win_and_no_chest;

            ScreenManager.CurManager.SwitchScreen("pvp_end");
        }

        /// <summary>
        /// Тип окна.
        /// </summary>
        public enum TypeWindow
        {
            /// <summary>
            /// Не отображается ничего.
            /// </summary>
            None = -1,

            /// <summary>
            /// Финиш ПВП. Победа.
            /// </summary>
            Win = 0,

            /// <summary>
            /// Финиш ПВП. Победили, но нет выбора между сундуками.
            /// </summary>
            Win_and_no_chest = 1,

            /// <summary>
            /// Финиш ПВП. Проигрыш.
            /// </summary>
            Lose = 2,

            /// <summary>
            /// Финиш ПВП. Ничья.
            /// </summary>
            Draw = 3
        }
    }
}
