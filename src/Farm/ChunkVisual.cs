using System.Collections.Generic;
using theGame;
using UnityEngine;

namespace Farm
{
    /// <summary>
    /// The look of one locked chunk on the farm: a ground mesh over its cells, its outline
    /// (ChunkBorder) and a plus sign while its requirements are met. A tap on it goes to
    /// ChunkSelect.
    /// The cells carry world positions, so the visual is expected at the world origin.
    /// </summary>
    public class ChunkVisual : MapObjView
    {
        [SerializeField] private ChunkBorder _border;
        [SerializeField] private GameObject _plus;

        public Chunk ChunkInformation { get; private set; }

        public bool IsHideBoarder { get; set; }

        public void Create(Chunk chunk, bool hideBorder)
        {
            ChunkInformation = chunk;
            IsHideBoarder = hideBorder;
            name = chunk.ID;
            AddFunc(MapObjType.Chunk);
            Rebuild();
        }

        /// <summary>
        /// Redraws the ground mesh and the outline from the chunk's current cells; a hidden border
        /// is switched off.
        /// </summary>
        public void Rebuild()
        {
            List<ChunkCellInformation> cells = ChunkInformation.GetCellInformations();
            Bounds bounds = BuildArea(cells);

            _border.gameObject.SetActive(!IsHideBoarder);
            if (!IsHideBoarder)
            {
                _border.Create(cells);
            }

            _plus.transform.position = bounds.center;
            ShowHidePlus();
        }

        /// <summary>
        /// The plus shows while the chunk is shown and its level and resource requirements are met
        /// (the price is settled on the purchase screen).
        /// </summary>
        public void ShowHidePlus()
        {
            bool canBuy = !IsHideBoarder && ChunkInformation.CheckRequimentItem() && ChunkInformation.CheckEnoughMoney();
            if (_plus.activeSelf != canBuy)
            {
                _plus.SetActive(canBuy);
            }
        }

        /// <summary>
        /// Green when the level and the required resources are there, yellow when only resources
        /// are missing, red when the level is not reached.
        /// </summary>
        public void SetVisualColor(bool isLevelOk, bool isResourcesOk)
        {
            Color color = Color.red;
            if (isLevelOk)
            {
                color = isResourcesOk ? Color.green : Color.yellow;
            }

            _border.SetMeshColor(color);
            MeshRenderer area = GetComponent<MeshRenderer>();
            if (area.sharedMaterial != null)
            {
                area.material.color = color;
            }
        }

        /// <summary>
        /// One quad per cell from its corners, on this object, where ChunkBorder looks for the
        /// chunk's centre.
        /// </summary>
        private Bounds BuildArea(List<ChunkCellInformation> cells)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<MeshFilter>();
            }
            if (GetComponent<MeshRenderer>() == null)
            {
                gameObject.AddComponent<MeshRenderer>();
            }

            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            foreach (ChunkCellInformation cell in cells)
            {
                int first = vertices.Count;
                vertices.Add(cell.PositionDownLeft);
                vertices.Add(cell.PositionUpLeft);
                vertices.Add(cell.PositionDownRight);
                vertices.Add(cell.PositionUpRight);
                triangles.AddRange(new[] { first, first + 1, first + 2, first + 2, first + 1, first + 3 });
            }

            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            filter.mesh = mesh;
            return mesh.bounds;
        }
    }
}
