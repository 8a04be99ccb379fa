// The host's part: the table of scenes (scene name -> root objects and the project's components they carry, wired
// as the editor would wire them); no scene files are written.
using theGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static partial class SceneTable
    {
        public const string FirstScene = "_Start";

        /// <summary>Puts every scene of the game into the engine's scene table.</summary>
        public static void Register()
        {
            EngineHost.Scenes[FirstScene] = () =>
            {
                Basics();
                // The game's services, in the order their Init needs; TheGame comes last and initialises them.
                new GameObject("TheGame", typeof(GameState), typeof(SessionTimeManager), typeof(TimeSaveGame), typeof(TimeSendAnalytic),
                    typeof(SenderAnalyticComponent), typeof(RatingManager), typeof(HeartsTimer), typeof(Quests.QuestSystemManager),
                    typeof(ChunkManager), typeof(MapCellHelper), typeof(ManagerGameElementsForEffect), typeof(TcpNetComponent),
                    typeof(MatchmakingComponent), typeof(CombatComponent), typeof(UNetComponent), typeof(ClanManager), typeof(TheGame));
                new GameObject("Startup", typeof(Startup));
                // The music and sound player, kept across scenes, with its list of sounds; it makes its own audio sources.
                SFX.SoundManager sounds = new GameObject("SoundManager").AddComponent<SFX.SoundManager>();
                sounds.isPersistant = true;
                EngineHost.KeepNull(sounds, "_musicSource");
                EngineHost.KeepNull(sounds, "_sfxSource");
                FarmWire(sounds, "json", Resources.Load<TextAsset>("SFX_Music/sounds"));
                // Its music: 0 the farm's (also after achievements and PvP), 1 the PvP battle's, 2 the achievements'.
                sounds.musicClips = new[] { Resources.Load<AudioClip>("SFX_Music/music/farm"),
                    Resources.Load<AudioClip>("SFX_Music/music/battle"), Resources.Load<AudioClip>("SFX_Music/music/achievements") };
            };
            EngineHost.Scenes["loading"] = () =>
            {
                Basics();
                GameObject canvas = new GameObject("Canvas", typeof(Canvas));
                ManagerDataLoader loader = Child(canvas, "loader").AddComponent<ManagerDataLoader>();
                loader.ImageLoadingSlider = Child(canvas, "slider").AddComponent<Image>();
                loader.TextTips = Child(canvas, "tips").AddComponent<Text>();
                loader.ChooseLoadingMode = Child(canvas, "choose_mode");
                ModeButton(loader.ChooseLoadingMode, "btn_device_user", "Device user").onClick.AddListener(loader.LoadDeviceUser);
                ModeButton(loader.ChooseLoadingMode, "btn_hilevel_user", "High-level user").onClick.AddListener(loader.LoadHilevelUser);
                ModeButton(loader.ChooseLoadingMode, "btn_lowlevel_user", "Low-level user").onClick.AddListener(loader.LoadLowlevelUser);
            };
            RegisterFarm();
            RegisterVideo();
            RegisterMatch3();
            RegisterPvp();
        }

        static partial void RegisterFarm();

        static partial void RegisterVideo();

        static partial void RegisterMatch3();

        static partial void RegisterPvp();

        /// <summary>The camera and the event system every scene has; answers the scene's camera object.</summary>
        internal static GameObject Basics()
        {
            GameObject camera = new GameObject("Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            new GameObject("EventSystem", typeof(EventSystem));
            return camera;
        }

        internal static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static Button ModeButton(GameObject parent, string name, string label)
        {
            GameObject go = Child(parent, name);
            Child(go, "label").AddComponent<Text>().text = label;
            return go.AddComponent<Button>();
        }
    }
}
