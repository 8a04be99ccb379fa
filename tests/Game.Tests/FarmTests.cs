using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>The farm scene: map objects from data, the top bar, the camera.</summary>
    public class FarmTests
    {
        [Fact]
        public void TheFarmOpensWithTheUsersObjectsTheTopBarAndAMovableCamera()
        {
            using (GameRun run = GameRun.ReturningUser())
            {
                Assert.True(run.SignIn());
                Assert.True(run.RunUntil(() => run.Scene == "farm" && FarmContext.FarmVision != null));
                run.RunUntil(() => false, 10);

                // Every object of the user stands on the grid, in a view of its own.
                User user = DataStorage.User;
                Assert.NotEmpty(user.Things);
                foreach (DbMapObjAvatar thing in user.Things)
                    Assert.Same(thing, FarmContext.Grid.GetView(thing).Avatar);
                Assert.Equal(user.Things.Count, Object.FindObjectsOfType<MapObjView>().Count(v => v.Avatar != null));
                // Each locked land chunk has its visual.
                int locked = theGame.TheGame.GetComponent<theGame.ChunkManager>().GetChunks().Count(c => c.IsBlockedChunk);
                Assert.True(locked > 0);
                Assert.Equal(locked, Object.FindObjectsOfType<Farm.ChunkVisual>().Length);

                // The top bar shows the user's gold, diamonds, level and experience.
                Assert.Equal(user.GetRes("gold").Val.ToString(), Label("Canvas/farm/top/gold/btn/txt_gold_val"));
                Assert.Equal(user.GetRes("diamond").Val.ToString(), Label("Canvas/farm/top/diamond/crystal/txt_crystal_val"));
                Assert.Equal(user.Level.ToString(), Label("Canvas/farm/top/level/txt_lv"));
                Assert.Equal(user.GetCurExpProgress() + "/" + user.GetExpCap(), Label("Canvas/farm/top/level/exp/txt_exp_val"));

                // A drag on the map pans the camera the other way; the wheel zooms it in.
                CameraZoom camera = CameraZoom.Instance;
                Vector3 start = camera.Pos;
                TouchCatcher touch = GameObject.Find("Canvas/farm/touch_catcher").GetComponent<TouchCatcher>();
                Input.SetMousePosition(new Vector3(640f, 360f, 0f));
                touch.OnPointerDown(new PointerEventData(EventSystem.current));
                Input.SetMouseButton(0, true);
                for (int x = 600; x >= 400; x -= 40)
                {
                    EngineHost.Frames(1);
                    Input.SetMousePosition(new Vector3(x, 360f, 0f));
                }
                EngineHost.Frames(2);
                touch.OnPointerUp(new PointerEventData(EventSystem.current));
                Input.SetMouseButton(0, false);
                EngineHost.Frames(2);
                Assert.True(camera.Pos.x > start.x + 1f);

                float zoom = camera.Zoom;
                Input.SetMouseScrollDelta(new Vector2(0f, 1f));
                EngineHost.Frames(1);
                Assert.True(camera.Zoom < zoom);
                Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
            }
        }
    }
}
