/*
 * Clicks through the farm's options and debug panels in a running game and checks the results in
 * the user data, the scene and the server's user file. The music and sound toggles are checked
 * against both the settings and the SoundManager's audio sources, along with the exit and wipe
 * buttons and the debug buttons for level, diamonds, fps and a new game. The wipe test keeps the
 * run's folder and opens a second GameRun on it to see how the next start treats the wiped save.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>The options panel and the debug panel on the farm.</summary>
    public class OptionsTests
    {
        [Fact]
        public void TheOptionsToggleMusicAndSoundAndExitToTheFarm()
        {
            using (GameRun run = AtTheFarm())
            {
                run.Click("Canvas/farm/bottom/btn_option");
                // The toggles flip the current value, so each check compares with the value read
                // just before its click.
                bool music = DataStorage.User.Music;
                run.Click("Canvas/farm/options/btn_music");
                Assert.Equal(!music, DataStorage.User.Music);
                Assert.Equal(!music, GameObject.Find("Canvas/farm/options/btn_music/music_on") != null);
                bool sound = DataStorage.User.Sound;
                run.Click("Canvas/farm/options/btn_sound");
                Assert.Equal(!sound, DataStorage.User.Sound);
                // SoundManager follows both toggles: its music sources and its sound sources are muted when off.
                SFX.SoundManager sounds = SFX.SoundManager.instance;
                // After one click each, a source is muted exactly when its setting was on before
                // the click.
                Assert.Equal(music, sounds._musicSource.mute);
                Assert.Equal(sound, sounds._sfxSource.mute);
                // The second sound click unmutes again and the third restores the toggled state;
                // only the music setting is checked after the restart.
                run.Click("Canvas/farm/options/btn_sound");
                Assert.Equal(!sound, sounds._sfxSource.mute);
                run.Click("Canvas/farm/options/btn_sound");

                // Exit passes through the loading scene back to the farm, and the toggled music
                // setting must survive the reload.
                run.Click("Canvas/farm/options/exit");
                Assert.True(run.RunUntil(() => run.Scene == "loading"));
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
                Assert.Equal(!music, DataStorage.User.Music);
            }
        }

        [Fact]
        public void WipeQuitsAndTheNextStartRejectsTheWipedSave()
        {
            string dir;
            using (GameRun run = AtTheFarm())
            {
                run.Click("Canvas/farm/bottom/btn_option");
                run.Click("Canvas/farm/options/wipe/btn_wipe");
                Assert.True(run.RunUntil(() => EngineHost.QuitRequested));
                // The folder is kept past disposal of the run so the next GameRun starts from the
                // same files.
                dir = run.Dir;
            }
            using (GameRun next = new GameRun(dir))
            {
                Assert.True(next.SignIn());
                // The save of version 13 is dropped for a new game, which starts with the tutorial.
                Assert.NotEqual(TutorPhase.none, DataStorage.User.TutorPos.Phase);
            }
        }

        [Fact]
        public void TheDebugPanelChangesLevelAndDiamondsShowsFpsAndStartsANewGame()
        {
            using (GameRun run = AtTheFarm())
            {
                run.Click("Canvas/farm/bottom/btn_debug");
                Assert.Equal("debug", ScreenManager.CurManager.CurScreen.name);
                int level = DataStorage.User.Level;
                int diamonds = DataStorage.User.GetRes("diamond").Val;
                run.Click("Canvas/debug/btn_level_up");
                Assert.Equal(level + 1, DataStorage.User.Level);
                run.Click("Canvas/debug/btn_level_down");
                Assert.Equal(level, DataStorage.User.Level);
                run.Click("Canvas/debug/btn_real_100");
                Assert.Equal(diamonds + 100, DataStorage.User.GetRes("diamond").Val);
                Assert.StartsWith("fps:", GameObject.Find("Canvas/debug/txt_fps").GetComponent<Text>().text);

                // The server's user file must exist before the new game and be gone once the
                // loading scene has started.
                string saved = System.IO.Path.Combine(run.Dir, "server", "user_" + DataStorage.User.UserId + ".json");
                Assert.True(System.IO.File.Exists(saved));
                run.Click("Canvas/debug/btn_new_game");
                Assert.True(run.RunUntil(() => run.Scene == "loading"));
                Assert.False(System.IO.File.Exists(saved));
            }
        }
    }
}
