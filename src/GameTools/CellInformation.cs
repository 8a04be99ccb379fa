using theGame;
using UnityEngine;

namespace GameTools
{
    /// <summary>
    /// A tile of the debug cell painters (DebugDrawGrid, DebugDrawChunks): its grid index, its
    /// corners in the world and the state painted on it, shown by its colour.
    /// </summary>
    public class CellInformation : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _image;

        public Vector2 CellPosition;
        public Vector3 WorldPosition;
        public Vector3 PositionDownLeft;
        public Vector3 PositionDownRight;
        public Vector3 PositionUpLeft;
        public Vector3 PositionUpRight;

        public EStateCell StateCell { get; private set; }

        public bool IsPosition(Vector2 position)
        {
            return CellPosition == position;
        }

        /// <summary>
        /// Move is green, Block red, Void white.
        /// </summary>
        public void SetClick(EStateCell state)
        {
            StateCell = state;
            if (state == EStateCell.Move)
            {
                _image.color = Color.green;
            }
            else if (state == EStateCell.Block)
            {
                _image.color = Color.red;
            }
            else
            {
                _image.color = Color.white;
            }
        }

        /// <summary>
        /// Places the tile by its lowest corner (the grid's (x + 1, y) corner); offsetTile is the
        /// tile's half width and half height.
        /// </summary>
        public void SetPosition(Vector3 position, Vector3 offsetTile)
        {
            transform.position = position;
            WorldPosition = position;
            PositionDownRight = position;
            PositionDownLeft = position + new Vector3(-offsetTile.x, 0, offsetTile.z);
            PositionUpRight = position + new Vector3(offsetTile.x, 0, offsetTile.z);
            PositionUpLeft = position + new Vector3(0, 0, offsetTile.z * 2);
        }
    }
}
