using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The tutorial runner's rules: finishing a phase, jumping to a stage, resuming a saved stage.</summary>
    public class TutorialRuleTests
    {
        private const string Head = "Canvas/spoken_head/head/text";
        private const string Story = "Canvas/story_line/btn_next";

        [Fact]
        public void AFinishPhaseStepSavesTheNextPhaseAndStartsItAtOnceSkippingTheRestOfItsStage()
        {
            // Comics, then the finish stage; it finishes Start into Complete (the only phase after it) and has one more
            // step, which must not run. Complete's first step is the story line, which must not be stepped over.
            WithScript(script =>
            {
                JsonArray stages = script["Phases"][0]["Stages"].AsArray();
                while (stages.Count > 2)
                    stages.RemoveAt(1);
                JsonArray actions = stages[1]["Actions"].AsArray();
                actions[actions.Count - 1]["NextPhase"] = "Complete";
                actions.Add(JsonNode.Parse("{\"Action\": \"ThingsMove\", \"Enable\": false}"));
                script["Phases"].AsArray().Add(JsonNode.Parse("{\"Phase\": \"Complete\", \"Stages\": [{\"Name\": \"next\", \"Actions\": " +
                    "[{\"Action\": \"Story\", \"Pers\": \"farmer\", \"Text\": \"tutor_story_1\"}]}]}"));
            }, run =>
            {
                Assert.True(run.RunUntil(() => DataStorage.User.TutorPos.Phase == TutorPhase.Complete));
                Assert.Null(DataStorage.User.TutorPos.Stage);
                Assert.True(run.RunUntil(() => GameObject.Find(Story) != null));
                Assert.False(FarmContext.ThingsMoveDisabled);
            });
        }

        [Fact]
        public void AJumpToANamedStageSkipsTheStagesBetween()
        {
            // After the comics a stage jumps over the story, the bed and the planting to the finish.
            WithScript(script => script["Phases"][0]["Stages"].AsArray().Insert(1, JsonNode.Parse("{\"Name\": \"skip\", \"Actions\": " +
                "[{\"Action\": \"WaitScene\", \"Scene\": \"farm\"}, {\"Action\": \"Jump\", \"Jump\": \"finish\"}]}")), run =>
            {
                bool shown = false;
                Assert.True(run.RunUntil(() =>
                {
                    shown |= GameObject.Find(Story) != null || GameObject.Find(Head) != null;
                    return DataStorage.User.TutorPos.Phase == TutorPhase.none;
                }));
                Assert.False(shown);
                Assert.DoesNotContain(DataStorage.User.Crafts, c => c.Avatar == "5");
            });
        }

        [Fact]
        public void AGameQuitMidScriptResumesAtTheSavedStageNotFromTheComics()
        {
            string dir;
            using (GameRun run = new GameRun())
            {
                dir = run.Dir;
                Assert.True(run.SignIn());
                CloseComics(run);
                Assert.True(run.RunUntil(() => GameObject.Find(Story) != null));
                run.Click(Story);
                run.Click(Story);
                Assert.True(run.RunUntil(() => GameObject.Find(Head) != null));
                Assert.Equal("tap_bed", DataStorage.User.TutorPos.Stage);
            }

            // Started again on the same save: the farm with its locked camera and still things, the bed's hint.
            using (GameRun run = new GameRun(dir))
            {
                Assert.True(run.SignIn());
                bool comics = false;
                Assert.True(run.RunUntil(() =>
                {
                    comics |= UnityEngine.Object.FindObjectOfType<ComicsContext>() != null;
                    return GameObject.Find(Head) != null;
                }));
                Assert.False(comics);
                Assert.Equal("farm", run.Scene);
                Assert.False(CameraZoom.Instance.Enabled);
                Assert.True(FarmContext.ThingsMoveDisabled);
                run.Click("FarmScene/grid/soil-5");
                Assert.True(run.RunUntil(() => GameObject.Find("Canvas/spoken_head/finger")?.GetComponent<UnityEngine.UI.Image>().enabled == true));
                Player.Program.Drag("Canvas/farm/seed/btn_seed0", "FarmScene/grid/soil-5");
                Assert.True(run.RunUntil(() => DataStorage.User.TutorPos.Phase == TutorPhase.none));
                Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
            }
        }

        private static void CloseComics(GameRun run)
        {
            Assert.True(run.RunUntil(() => GameObject.Find("Comics/btn_close") != null));
            run.Click("Comics/btn_close");
        }

        /// <summary>
        /// Runs a new game, signed in and past the comics, on a copy of the resources whose tutorial script is changed.
        /// </summary>
        private static void WithScript(Action<JsonNode> change, Action<GameRun> test)
        {
            string resources = GameRun.CopyResources();
            string path = Path.Combine(resources, "db", "tutorial.json");
            JsonNode script = JsonNode.Parse(File.ReadAllText(path));
            change(script);
            File.WriteAllText(path, script.ToJsonString());
            Environment.SetEnvironmentVariable("GAME_RESOURCES", resources);
            try
            {
                using (GameRun run = new GameRun())
                {
                    Assert.True(run.SignIn());
                    CloseComics(run);
                    test(run);
                    Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_RESOURCES", null);
                Directory.Delete(Path.GetDirectoryName(resources), true);
            }
        }
    }
}
