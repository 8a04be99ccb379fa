using UnityEngine;

namespace ManagerTasks
{
    /// <summary>
    /// Shows the notice of a completed achievement (the "achiv_event" screen, AchievEventWnd) with the
    /// achievement's id as its tag.
    /// </summary>
    public class TaskAchievement : TaskBase
    {
        private const string ScreenName = "achiv_event";

        /// <summary>
        /// Id of the completed achievement.
        /// </summary>
        public string AchievementTag;

        private ScreenManager _manager;

        /// <summary>
        /// Waits for a screen manager that shows its first screen with nothing over it, so the notice
        /// does not cover another window.
        /// </summary>
        public override bool CanStart()
        {
            ScreenManager manager = ScreenManager.CurManager;
            return manager != null && manager.CurScreen != null && manager.IsStackEmpty;
        }

        public override void Start()
        {
            _manager = ScreenManager.CurManager;
            _manager.SwitchScreen(ScreenName + " " + AchievementTag);
            _manager.transform.PlaySound(string.Empty, "achivment");
        }

        /// <summary>
        /// Finished once the notice is no longer the current screen: closed, or it could not be shown,
        /// or its scene is gone.
        /// </summary>
        public override bool IsFinished()
        {
            return !_manager || _manager.CurScreen == null || _manager.CurScreen.name != ScreenName;
        }
    }
}
