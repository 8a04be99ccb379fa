using System.Collections.Generic;
using UnityEngine;

namespace theGame
{
    /// <summary>
    /// The map cells marked by hand as path or obstacle (db/mapCellInformations), with an x-&gt;y
    /// lookup of their states. A missing file means no marked cells.
    /// </summary>
    public class MapCellInformation
    {
        private const string ResourcePath = "db/mapCellInformations";

        public jmMapCellInformation _mapCellInformation = new jmMapCellInformation();
        public Dictionary<int, Dictionary<int, EStateCell>> _stateCells = new Dictionary<int, Dictionary<int, EStateCell>>();

        public void Load()
        {
            TextAsset text = Resources.Load<TextAsset>(ResourcePath);
            if (text != null)
            {
                _mapCellInformation = JsonUtility.FromJson<jmMapCellInformation>(text.text);
            }
            ToDictionary();
        }

        /// <summary>
        /// Replaces the marked cells and writes them to the project's Resources/db folder.
        /// </summary>
        public void Save(List<Vector2> move, List<Vector2> block)
        {
            _mapCellInformation = new jmMapCellInformation();
            _mapCellInformation.vMoveCellInformations.AddRange(move);
            _mapCellInformation.vBlockCellInformations.AddRange(block);
            ToDictionary();

            string path = Application.dataPath + "/Resources/" + ResourcePath + ".json";
            System.IO.File.WriteAllText(path, JsonUtility.ToJson(_mapCellInformation));
        }

        /// <summary>
        /// Block is applied after Move, so a cell in both lists is Block.
        /// </summary>
        private void ToDictionary()
        {
            _stateCells = new Dictionary<int, Dictionary<int, EStateCell>>();
            foreach (Vector2 cell in _mapCellInformation.vMoveCellInformations)
            {
                SetState(cell, EStateCell.Move);
            }
            foreach (Vector2 cell in _mapCellInformation.vBlockCellInformations)
            {
                SetState(cell, EStateCell.Block);
            }
        }

        private void SetState(Vector2 cell, EStateCell state)
        {
            int x = (int)cell.x;
            if (!_stateCells.ContainsKey(x))
            {
                _stateCells.Add(x, new Dictionary<int, EStateCell>());
            }
            _stateCells[x][(int)cell.y] = state;
        }
    }
}
