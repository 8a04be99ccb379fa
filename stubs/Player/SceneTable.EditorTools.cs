// The host's part: the farm scene's editor tools, there only when the player runs as the editor (GAME_IS_EDITOR=1):
// DebugDrawGrid paints map cells as path or obstacle (db/mapCellInformations) and DebugDrawChunks groups cells into
// land chunks (db/chunkInformations). Both stand at the map grid's origin with its tile size, so their cells are the
// farm's; they paint with the right mouse button and are driven by their OnGUI buttons.
using Farm;
using GameTools;
using UnityEngine;

namespace Player
{
    public static partial class SceneTable
    {
        /// <summary>The farm grid's tile size, which the saved chunk cells use too.</summary>
        private static readonly Vector2 FarmTileSize = new Vector2(0.3f, 0.3f);

        private static void FarmEditorTools(GameObject farmScene, Collider ground, GameObject chunkVisuals)
        {
            // Built inactive, so the tools wake with their inspector fields set.
            GameObject gridObject = Child(farmScene, "debug_grid");
            gridObject.SetActive(false);
            DebugDrawGrid grid = gridObject.AddComponent<DebugDrawGrid>();
            grid.Root = Child(gridObject, "cells");
            grid.Cell = EditorTile(gridObject).gameObject;
            grid.GroundColider = ground;
            FarmWire(grid, "_tileSize", FarmTileSize);
            gridObject.SetActive(true);

            GameObject chunksObject = Child(farmScene, "debug_chunks");
            chunksObject.SetActive(false);
            DebugDrawChunks chunks = chunksObject.AddComponent<DebugDrawChunks>();
            chunks.GroundColider = ground;
            chunks.RootGameChunk = Child(chunksObject, "chunks");
            chunks.RootGameTile = Child(chunksObject, "tiles");
            chunks.ChunkVisualManager = chunkVisuals;
            FarmWire(chunks, "_chunk", Resources.Load<GameObject>("farm/scene/chunk_visual").GetComponent<ChunkVisual>());
            FarmWire(chunks, "_cellInformation", EditorTile(chunksObject));
            FarmWire(chunks, "_tileSize", FarmTileSize);
            chunksObject.SetActive(true);
        }

        /// <summary>The painters' tile, copied for each painted cell: a flat sprite coloured by its state.</summary>
        private static CellInformation EditorTile(GameObject parent)
        {
            GameObject tile = Child(parent, "tile");
            tile.SetActive(false);
            tile.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            CellInformation cell = tile.AddComponent<CellInformation>();
            FarmWire(cell, "_image", tile.AddComponent<SpriteRenderer>());
            return cell;
        }
    }
}
