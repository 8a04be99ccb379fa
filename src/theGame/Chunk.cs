/*
 * Chunk holds one map area's cells and answers whether a cell index lies in it and whether the
 * user meets the area's stored requirements. Create and cell removal rebuild an x-to-y lookup from
 * the cell list, with every cell marked Void. The requirement checks read the matching DbChunk
 * from DataStorage by ID and test resource amounts or the level against the user.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace theGame
{
    public class Chunk
    {
        public string ID;
        bool _isHideChunk;
        /// <summary>
        /// Starts true; Create overwrites it with its isActiveChunk argument.
        /// </summary>
        bool _isBlockedChunk = true;

        private List<Chunk> _childerChunk;

        public UnityAction OnUpdateInformation;

        private List<ChunkCellInformation> _cellInformations = new List<ChunkCellInformation>();
        private Dictionary<int, Dictionary<int, EStateCell>> _stateCells =
            new Dictionary<int, Dictionary<int, EStateCell>>();

        private List<DbMapObjAvatar> _objectOnChunk = new List<DbMapObjAvatar>();

        public void Create(List<ChunkCellInformation> chunkCellInformations, bool isActiveChunk)
        {
            _cellInformations.Clear();
            _cellInformations.AddRange(chunkCellInformations);

            ToDictionary();
            IsBlockedChunk = isActiveChunk;
        }

        /// <summary>
        /// Returns the live list, so edits made through it do not update the lookup used by
        /// IsPositionOnChunk.
        /// </summary>
        public List<ChunkCellInformation> GetCellInformations()
        {
            return _cellInformations;
        }

        public bool IsBlockedChunk
        {
            get { return _isBlockedChunk; }
            set { _isBlockedChunk = value; }
        }

        public bool IsHideChunk
        {
            get { return _isHideChunk; }
            set { _isHideChunk = value; }
        }

        public bool IsPositionOnChunk(int x, int y)
        {
            return _stateCells.ContainsKey(x) && _stateCells[x].ContainsKey(y);
        }

        public void RemoveCellInChunk(Vector2 index)
        {
            if (_cellInformations.Any(g => g.IsPosition(index)))
            {
                if (_cellInformations.Remove(_cellInformations.Find(g => g.IsPosition(index))))
                    ToDictionary();
            }
        }

        public void AddMapObjToChunk(DbMapObjAvatar obj)
        {
            _objectOnChunk.Add(obj);
        }

        /// <summary>
        /// Cell coordinates are cast to int, so 2.7 becomes 2; two cells with the same integer x
        /// and y make the inner Add throw.
        /// </summary>
        private void ToDictionary()
        {
            _stateCells = new Dictionary<int, Dictionary<int, EStateCell>>();


            foreach (var i in _cellInformations)
            {
                if (!_stateCells.ContainsKey((int) i.CellIndexPosition.x))
                {
                    _stateCells.Add((int) i.CellIndexPosition.x, new Dictionary<int, EStateCell>());
                }
                
                _stateCells[(int)i.CellIndexPosition.x].Add((int)i.CellIndexPosition.y,EStateCell.Void);
            }
        }


        /// <summary>
        /// Returns false when DataStorage has no chunk with this ID. Otherwise every resource
        /// requirement is checked with &amp;=, which evaluates all of them, and an empty list gives
        /// true.
        /// </summary>
        public bool CheckEnoughMoney()
        {
            DbChunk dbChunk = null;
            if (DataStorage.Chunks.ContainsKey(ID))
                dbChunk = DataStorage.Chunks[ID];

            if (dbChunk == null)
                return false;

            bool isResult = true;

            foreach (var i in dbChunk.ChunkRequirements.Resources)
            {
                isResult &= Init(i.TypeValue, i.CountValue);
            }

            return isResult;

        }
        
        public bool CheckRequimentItem()
        {
            DbChunk dbChunk = null;
            if (DataStorage.Chunks.ContainsKey(ID))
                dbChunk = DataStorage.Chunks[ID];

            if (dbChunk == null)
                return false;

            // Builds a price string such as "5:xp" for level 5; Init treats a TypeValue of "xp" as
            // a check against the user's level.
            DbPrice price = new DbPrice(dbChunk.ChunkRequirements.Level + ":xp");

            return Init(price.TypeValue, price.CountValue);

        }

        public bool InitLevel(string idValue, int count)
        {
            return DataStorage.User.Level >= count;
        }

        public bool InitNormal(string idValue,int count )
        {
            int val = DataStorage.User.GetRes(idValue).Val;

            return val >= count;
        }

        /// <summary>
        /// Routes "xp" to the user's level and any other id to the amount of that resource held;
        /// each check passes when the value is at least count.
        /// </summary>
        public bool Init(string idValue, int count)
        {
            if (idValue == "xp")
            {
                return InitLevel( idValue,  count);
            }

            return InitNormal( idValue,  count);

        }
    }
}
