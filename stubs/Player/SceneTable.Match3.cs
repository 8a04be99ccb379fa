// The host's part: the match-3 scene "m3_editor", as the editor would have built it. Its canvas holds GameContext
// (the scene's ScreenManager: it opens the "game" screen and the windows over it as its children), the music
// source GameContext looks up by name and the scene's EffectScene, which flies gained rewards (LevelRewardWnd).
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneTable
    {
        /// <summary>
        /// The canvas is drawn by the camera (orthographic size 5): at the default screen height of 720 pixels one
        /// canvas unit is one screen pixel, and the board's stones move at the speeds the game's code gives them in
        /// world units.
        /// </summary>
        private const float CanvasScale = 1f / 72f;

        static partial void RegisterMatch3()
        {
            EngineHost.Scenes["m3_editor"] = () =>
            {
                Basics();
                GameObject canvas = new GameObject("Canvas", typeof(Canvas));
                canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1280f, 720f);
                canvas.transform.localScale = new Vector3(CanvasScale, CanvasScale, CanvasScale);
                // GameContext.Awake reads its music child, so the child exists before the component is added.
                AudioSource music = Child(canvas, "music").AddComponent<AudioSource>();
                music.loop = true;
                music.clip = Resources.Load<AudioClip>("SFX_Music/music/game");
                EffectScene effects = Child(canvas, "effects").AddComponent<EffectScene>();
                effects.FlyGameElement = Resources.Load<GameObject>("farm/scene/fly_element");
                canvas.AddComponent<GameContext>();
            };
        }
    }
}
