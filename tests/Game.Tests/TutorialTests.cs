using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The farm tutorial of a new game.</summary>
    public class TutorialTests
    {
        [Fact]
        public void ANewGameRunsTheComicsTheHintsAndThePlantingToTheEndOfTheStartPhase()
        {
            string dir;
            using (GameRun run = new GameRun())
            {
                dir = run.Dir;
                Assert.True(run.SignIn());

                // The comics play over the farm, page by page with Next; Close ends them and the farm comes back.
                for (int page = 0; page < 2; page++)
                {
                    Assert.True(run.RunUntil(() => GameObject.Find("Comics/btn_next") != null));
                    run.Click("Comics/btn_next");
                }
                run.Click("Comics/btn_close");
                Assert.True(run.RunUntil(() => run.Scene == "farm" && GameObject.Find("Comics") == null));

                // The story line, then the spoken head pointing at the bed to tap.
                Assert.True(run.RunUntil(() => GameObject.Find("Canvas/story_line/btn_next") != null));
                run.Click("Canvas/story_line/btn_next");
                run.Click("Canvas/story_line/btn_next");
                Assert.True(run.RunUntil(() => GameObject.Find("Canvas/spoken_head/head/text") != null));
                Assert.NotEmpty(GameObject.Find("Canvas/spoken_head/head/text").GetComponent<Text>().text);
                run.Click("FarmScene/grid/soil-5");

                // The bed's seeds open and the finger shows the drag; dragging the first seed onto the bed plants it.
                Assert.True(run.RunUntil(() => GameObject.Find("Canvas/spoken_head/finger")?.GetComponent<Image>().enabled == true));
                Player.Program.Drag("Canvas/farm/seed/btn_seed0", "FarmScene/grid/soil-5");
                Assert.True(run.RunUntil(() => DataStorage.User.TutorPos.Phase == TutorPhase.none));
                Assert.Contains(DataStorage.User.Crafts, c => c.Avatar == "5");
                Assert.Null(GameObject.Find("Canvas/spoken_head"));
                run.RunUntil(() => false, 60);
                Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
            }

            // The finished tutorial was saved: the game starts again on the farm, without the comics.
            using (GameRun run = new GameRun(dir))
            {
                Assert.True(run.SignIn());
                Assert.True(run.RunUntil(() => run.Scene == "farm"));
                Assert.Equal(TutorPhase.none, DataStorage.User.TutorPos.Phase);
                run.RunUntil(() => false, 30);
                Assert.Null(Object.FindObjectOfType<ComicsContext>());
            }
        }
    }
}
