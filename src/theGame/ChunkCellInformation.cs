using System.Collections.Generic;
using UnityEngine;

namespace theGame
{
    /// <summary>
    /// One map cell of a chunk: its grid index, its world corners and links to the neighbouring
    /// cells of the same chunk. "Down"/"Up" are the low/high grid y side and "Left"/"Right" the
    /// low/high grid x side, so PositionDownLeft is the corner at (x, y) and PositionUpRight the
    /// one at (x + 1, y + 1).
    /// </summary>
    public class ChunkCellInformation
    {
        public Vector2 CellIndexPosition;
        public Vector3 CellWorldPosition;
        public Vector3 PositionUpLeft;
        public Vector3 PositionUpRight;
        public Vector3 PositionDownLeft;
        public Vector3 PositionDownRight;

        /// <summary>
        /// Neighbours in the order they are added: 0 up (x, y+1), 1 down (x, y-1), 2 right (x+1, y),
        /// 3 left (x-1, y), 4 left-up, 5 right-up, 6 left-down, 7 right-down. An absent neighbour
        /// is stored as null.
        /// </summary>
        private readonly List<KeyValuePair<Vector2, ChunkCellInformation>> _childs =
            new List<KeyValuePair<Vector2, ChunkCellInformation>>();

        public bool IsPosition(Vector2 index)
        {
            return CellIndexPosition == index;
        }

        public void Clear()
        {
            _childs.Clear();
        }

        public void AddChilds(Vector2 index, ChunkCellInformation cell)
        {
            _childs.Add(new KeyValuePair<Vector2, ChunkCellInformation>(index, cell));
        }

        /// <summary>
        /// True when the neighbour in that direction (see _childs) belongs to the same chunk.
        /// </summary>
        public bool CheckChilds(int direction)
        {
            return direction < _childs.Count && _childs[direction].Value != null;
        }
    }
}
