using System;
using System.Collections.Generic;
using UnityEngine;

namespace theGame
{
    /// <summary>
    /// The chunk layout file db/chunkInformations (JsonUtility, one line): which cells make up
    /// each chunk. DebugDrawChunks writes it, ChunkManager reads it.
    /// </summary>
    [Serializable]
    public class jmChunkInformations
    {
        public List<jmChunkInformation> ChankInformations = new List<jmChunkInformation>();
    }

    [Serializable]
    public class jmChunkInformation
    {
        public string ChunkId;
        public List<jmCellInformation> CellInformations = new List<jmCellInformation>();
    }

    /// <summary>
    /// A cell: grid index, world position, and the corners in the order DownRight, DownLeft,
    /// UpRight, UpLeft.
    /// </summary>
    [Serializable]
    public class jmCellInformation
    {
        public Vector2 IndexPosition;
        public Vector3 WorldPosition;
        public List<Vector3> CornerPosition = new List<Vector3>();
    }

    /// <summary>
    /// The map cell file db/mapCellInformations (JsonUtility): cells marked as path (Move) or
    /// obstacle (Block) by DebugDrawGrid.
    /// </summary>
    [Serializable]
    public class jmMapCellInformation
    {
        public List<Vector2> vMoveCellInformations = new List<Vector2>();
        public List<Vector2> vBlockCellInformations = new List<Vector2>();
    }
}
