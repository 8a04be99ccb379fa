/*
 * Checks the screen manager once a signed-in returning user reaches the farm. Switching by name
 * opens a screen over the current one and leaves that one visible. Words after the name reach the
 * opened screen as its ShowTag and ShowParam. "_back_" or a close button returns to the screen
 * before. Picking a language relabels screens that are already open.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>The screen framework on the farm: navigation by name, the back stack, the fade, the language choice.</summary>
    public class ScreenTests
    {
        [Fact]
        public void ScreensOpenByNameWithParamsAndBackReturnsToThePreviousOne()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                Assert.True(run.SignIn());
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
                ScreenManager screens = ScreenManager.CurManager;
                GuiScreen farm = screens.CurScreen;

                screens.SwitchScreen("lang");
                Assert.Equal("lang", screens.CurScreen.name);
                Assert.True(farm.Visible);

                // The text after "fade" splits at spaces, so "0;1" becomes ShowTag and 500 becomes
                // ShowParam.
                screens.SwitchScreen("fade 0;1 500");
                GuiScreen fade = screens.CurScreen;
                Assert.Equal("0;1", fade.ShowTag);
                Assert.Equal(500, fade.ShowParam);
                bool faded = false;
                ((FadeWnd)fade).SetHandler(() => faded = true);
                // The test takes 0.6 seconds to be past the fade's 500, so by then the handler has
                // run and the alpha has reached 1.
                EngineHost.Wait(0.6f);
                Assert.True(faded);
                Assert.Equal(1f, fade.GetChild<Image>("fade").color.a);

                // "_back_" pops only the fade, so lang is current again and the fade is hidden.
                screens.SwitchScreen("_back_");
                Assert.Equal("lang", screens.CurScreen.name);
                Assert.False(fade.Visible);
                // The close button returns to the very farm instance captured before, not a new
                // one.
                run.Click("Canvas/lang/btn_close");
                Assert.Same(farm, screens.CurScreen);
                Assert.False(screens.GetScreen("lang").Visible);
            }
        }

        [Fact]
        public void ChoosingALanguageInTheOptionsChangesTheLabels()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                Assert.True(run.SignIn());
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
                // English is set first, so the label check starts from a known language whatever
                // the save holds.
                Lang.Instance.SetLang(SystemLanguage.English);
                run.Click("Canvas/farm/bottom/btn_option");
                Assert.Equal("Music", Label("Canvas/farm/options/btn_music/label"));

                run.Click("Canvas/farm/options/btn_lang");
                Assert.Equal("lang", ScreenManager.CurManager.CurScreen.name);
                run.Click("Canvas/lang/btn_rus");
                Assert.Equal(SystemLanguage.Russian, Lang.Instance.CurLang);
                Assert.Equal("Музыка", Label("Canvas/farm/options/btn_music/label"));
                Assert.Equal("Язык", Label("Canvas/lang/title"));
                // Only the chosen language's button shows its select mark.
                Assert.True(GameObject.Find("Canvas/lang/btn_rus/select_rus") != null);
                Assert.Null(GameObject.Find("Canvas/lang/btn_eng/select_eng"));
            }
        }
    }
}
