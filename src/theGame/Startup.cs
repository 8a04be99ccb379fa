using UnityEngine;

namespace theGame
{
    /// <summary>
    /// The first scene's settings object: it copies its settings to the statics the game reads and then goes
    /// through the loading scene to the first game scene.
    /// </summary>
    public class Startup : MonoBehaviour
    {
        public static string LoadLevelAfterAuth;

        public static bool PublishingBuild;

        public static bool AuthIsNeeded;

        public static TutorPhase TutorPhase;

        public static TutorialABEnum TutorialAb;

        public static bool IsPVPTutorialEnable;

        public static string PreficsUnet = string.Empty;

        public string FirstScene = "farm";

        public bool IsPublishingBuild;

        public bool IsAuthNeeded = true;

        public TutorialABEnum TutorialAbTest = TutorialABEnum.Tutorial_NONE;

        public bool PvpTutorialEnable = true;

        private void Awake()
        {
            PublishingBuild = IsPublishingBuild;
            AuthIsNeeded = IsAuthNeeded;
            TutorialAb = TutorialAbTest;
            IsPVPTutorialEnable = PvpTutorialEnable;
        }

        private void Start()
        {
            LoadingManager.LoadScene(FirstScene);
        }
    }
}
