// The host's part: the PvP match scene "m3_pvp", as the editor would have built it. UnetCombatComponent.Setup loads
// it once a match starts; its canvas holds GameContext set to PvP (GameContext opens the "gamePvP" screen and the
// windows over it as its children), the music source GameContext looks up by name and the scene's EffectScene.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneTable
    {
        /// <summary>The canvas scale of the match-3 scenes: one canvas unit is one screen pixel at 720 pixels high.</summary>
        private const float PvpCanvasScale = 1f / 72f;

        static partial void RegisterPvp()
        {
            EngineHost.Scenes["m3_pvp"] = () =>
            {
                Basics();
                GameObject canvas = new GameObject("Canvas", typeof(Canvas));
                // Built inactive, so GameContext wakes with its inspector fields set.
                canvas.SetActive(false);
                canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1280f, 720f);
                canvas.transform.localScale = new Vector3(PvpCanvasScale, PvpCanvasScale, PvpCanvasScale);
                // GameContext.Awake reads its music child, so the child exists before the component is added.
                AudioSource music = Child(canvas, "music").AddComponent<AudioSource>();
                music.loop = true;
                music.clip = Resources.Load<AudioClip>("SFX_Music/music/game");
                EffectScene effects = Child(canvas, "effects").AddComponent<EffectScene>();
                effects.FlyGameElement = Resources.Load<GameObject>("farm/scene/fly_element");
                // The scene's inspector mode; Awake takes it only while the static mode is still Single.
                GameContext context = canvas.AddComponent<GameContext>();
                typeof(GameContext).GetField("_gameMode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, GameMode.PvP);
                canvas.SetActive(true);
            };
        }
    }
}
