using System.IO;
using System.Linq;
using theGame;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The farm's editor tools (DebugDrawGrid, DebugDrawChunks) when the player runs as the editor.</summary>
    public class EditorToolsTests
    {
        private const string Grid = "FarmScene/debug_grid";
        private const string Chunks = "FarmScene/debug_chunks";

        [Fact]
        public void TheEditorToolsPaintAndSaveCellsAndAChunkThatTheFarmThenReads()
        {
            // The tools write into the resources folder: here a copy of it.
            string resources = GameRun.CopyResources();
            System.Environment.SetEnvironmentVariable("GAME_RESOURCES", resources);
            System.Environment.SetEnvironmentVariable("GAME_IS_EDITOR", "1");
            try
            {
                string dir;
                using (GameRun run = GameRun.ReturningUser())
                {
                    Assert.True(run.SignIn());
                    Assert.True(run.RunUntil(() => run.Scene == "farm" && FarmContext.Grid != null));
                    // (-1, 3) lies on chunk1, locked until bought.
                    Assert.True(TheGame.GetComponent<ChunkManager>().CheckBlockPositionOnChunk(-1, 3));
                    Assert.False(TheGame.GetComponent<MapCellHelper>().IsBusyPositionOnMap(2, -2));

                    // The grid, shown from the inspector, paints (2, -2) as an obstacle and saves the cell file.
                    Player.Program.Inspect(Grid, "DebugDrawGrid", "_drawGrid", "true");
                    Player.Program.PressGui(Grid, "Block");
                    Player.Program.RightTap(CellOnScreen(2, -2));
                    Assert.Equal(EStateCell.Block, GameObject.Find(Grid + "/cells/tile(Clone)").GetComponent<GameTools.CellInformation>().StateCell);
                    Player.Program.PressGui(Grid, "Save");
                    Assert.True(File.Exists(Path.Combine(resources, "db", "mapCellInformations.json")));

                    // The chunk painter loads the layout, makes the chunk "meadow" of (-1, 3) and saves the chunk file.
                    Player.Program.PressGui(Chunks, "Load");
                    Player.Program.Type(Chunks, "meadow");
                    Player.Program.PressGui(Chunks, "New Chunk");
                    Player.Program.PressGui(Chunks, "Select");
                    Player.Program.RightTap(CellOnScreen(-1, 3));
                    Player.Program.PressGui(Chunks, "Save");
                    Assert.Contains("\"meadow\"", File.ReadAllText(Path.Combine(resources, "db", "chunkInformations.json")));
                    Assert.DoesNotContain(EngineHost.Errors, e => e.Contains("Exception"));
                    dir = run.Dir;
                }

                // The next start reads both files: the cell is busy, and the cell is open land of the new chunk.
                using (GameRun next = new GameRun(dir))
                {
                    Assert.True(next.SignIn());
                    Assert.True(next.RunUntil(() => next.Scene == "farm"));
                    ChunkManager chunks = TheGame.GetComponent<ChunkManager>();
                    Assert.True(TheGame.GetComponent<MapCellHelper>().IsBusyPositionOnMap(2, -2));
                    Assert.False(chunks.CheckBlockPositionOnChunk(-1, 3));
                    Assert.Equal(new[] { "base", "chunk1", "chunk2", "chunk3", "meadow" }, chunks.GetChunks().Select(c => c.ID));
                    Assert.Equal(8, chunks.GetChunks()[1].GetCellInformations().Count);
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("GAME_RESOURCES", null);
                System.Environment.SetEnvironmentVariable("GAME_IS_EDITOR", null);
                Directory.Delete(Path.GetDirectoryName(resources), true);
            }
        }

        /// <summary>The screen point over the middle of a map cell.</summary>
        private static Vector3 CellOnScreen(int x, int y)
        {
            return Camera.main.WorldToScreenPoint(FarmContext.Grid.GetCellPos(x, y) + FarmContext.Grid.GetCellCenterOffset());
        }
    }
}
