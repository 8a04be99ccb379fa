using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests
{
    public class TmpHrCoords
    {
        private readonly ITestOutputHelper _out;
        public TmpHrCoords(ITestOutputHelper o) { _out = o; }
        [Fact]
        public void Coords()
        {
            using (GameRun run = new GameRun())
            {
                Assert.True(run.SignIn());
                Assert.True(run.RunUntil(() => run.Scene == "farm" && FarmContext.Grid != null));
                EngineHost.Wait(5);
                foreach (var c in new[] { (2, -2), (-1, 3) })
                    _out.WriteLine(c + " " + Camera.main.WorldToScreenPoint(FarmContext.Grid.GetCellPos(c.Item1, c.Item2) + FarmContext.Grid.GetCellCenterOffset()));
            }
        }
    }
}
