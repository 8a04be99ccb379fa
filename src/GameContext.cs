/*
 * Starts a game scene. Awake hides the farm scene root, picks the game mode, registers this as the
 * current screen manager and clears timers. Start picks the level, prepares a random PvE match
 * when needed, switches to the "gamePvP" or "game" screen and starts music. Update applies the
 * inspector time scale each frame and pauses or resumes music to match the user setting.
 */
using UnityEngine;
using Random = UnityEngine.Random;

enum GameMode
{
    Single,
    PvE,
    PvP,
}

class GameContext : ScreenManager
{
    public static GameMode Mode;

    [SerializeField] private string _startupLevel;
    [SerializeField] [Range(0.01f, 2)] private float _timeScale = 1;
    [SerializeField] private GameMode _gameMode =GameMode.Single;

    public static string Level = string.Empty;

    private AudioSource _music;

    private void Awake()
    {
        if (FarmContext.FarmScene != null)
        {
            FarmContext.FarmScene.SetActive(false);
        }
        
        // A mode set earlier on the static Mode is kept only when it is not Single. Otherwise the
        // inspector value is used.
        if (Mode == GameMode.Single)
        {
            Mode = _gameMode;
        }

        CurManager = this;
        TimersManager.RemoveAll();
        _music = GetChild<AudioSource>("music");
    }

    private void Start()
    {
        if (string.IsNullOrEmpty(Level))
        {
            Level = string.IsNullOrEmpty(_startupLevel) ? "gs1" : _startupLevel;
        }

        if (Mode == GameMode.PvP)
        {
            SwitchScreen("gamePvP");
        }
        else
        {
            if (Mode == GameMode.PvE)
            {
                PveBattle.Enemy = new UserKeeper();
                PveBattle.Player = new UserKeeper();

                // Picks a random keeper by walking the dictionary to the rnd-th entry. Integer
                // Random.Range excludes the upper bound, so rnd is 0 to Count-1.
                int rnd = Random.Range(0, DataStorage.Keepers.Count);
                int k = 0;
                foreach(var pair in DataStorage.Keepers)
                {
                    if (k++ == rnd)
                    {
                        PveBattle.Enemy.Model = pair.Value;
                        break;
                    }
                }

                rnd = Random.Range(0, DataStorage.Keepers.Count);
                k = 0;
                foreach (var pair in DataStorage.Keepers)
                {
                    if (k++ == rnd)
                    {
                        PveBattle.Player.Model = pair.Value;
                        break;
                    }
                }

                // The player level is 5 to 20, since Range(4, 20) gives 4 to 19 and then 1 is
                // added. The enemy is set from the player's LevelData.Level minus 0, 1 or 2.
                PveBattle.Player.SetLevel(Random.Range(4, 20) + 1);
                PveBattle.Enemy.SetLevel(PveBattle.Player.LevelData.Level - Random.Range(0, 3));

                PveBattle.Player.Name = "Player";
                PveBattle.Enemy.Name = "Opponent";
            }
            
            SwitchScreen("game");
        }

        if (DataStorage.User != null && DataStorage.User.Music)
        {
            _music.Play();
        }
    }

    private void Update()
    {
        Time.timeScale = _timeScale;

        if (_music.isPlaying && DataStorage.User != null && !DataStorage.User.Music)
        {
            _music.Pause();
        }
        
        if (!_music.isPlaying && DataStorage.User != null && DataStorage.User.Music) 
        {
            _music.UnPause();
        }
    }
}
