// The host's part: the table of scenes (scene name -> root objects and the project's components they carry);
// no scene files are written.
using theGame;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    public static class SceneTable
    {
        public const string FirstScene = "_Start";

        /// <summary>Puts every scene of the game into the engine's scene table.</summary>
        public static void Register()
        {
            EngineHost.Scenes[FirstScene] = () =>
            {
                new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
                new GameObject("EventSystem", typeof(EventSystem));
                new GameObject("TheGame", typeof(GameState), typeof(ManagerGameElementsForEffect));
            };
        }
    }
}
