using System.Collections.Generic;
using Farm;
using UnityEngine;
using UnityEngine.Events;

namespace theGame
{
    /// <summary>
    /// The farm's land chunks. Init reads their layout (db/chunkInformations); at load
    /// ValidationInformationChunk builds them against the user: a chunk with a price in
    /// DataStorage.Chunks is locked until the user has bought it, a chunk without one is open land.
    /// A locked chunk that touches no open chunk is hidden and cannot be bought yet.
    /// </summary>
    public class ChunkManager : TheGameComponent
    {
        private const string LayoutPath = "db/chunkInformations";

        /// <summary>
        /// Chunk outlines are built as one mesh (true) or as one sprite per outline point (false).
        /// </summary>
        public static bool isGenerateMeshForBorder = true;

        private readonly List<Chunk> _chunks = new List<Chunk>();
        private jmChunkInformations _layout;
        private UnityAction _onUpdateInformation;
        private ChunkVisualManager _visualManager;

        /// <summary>
        /// True once the chunk layout has been read.
        /// </summary>
        public bool LoadInformation { get; private set; }

        /// <summary>
        /// The chunk whose purchase screen is open.
        /// </summary>
        public Chunk SelectedChunk { get; set; }

        public override void Init()
        {
            base.Init();
            TextAsset text = Resources.Load<TextAsset>(LayoutPath);
            if (text != null)
            {
                _layout = JsonUtility.FromJson<jmChunkInformations>(text.text);
            }
            LoadInformation = _layout != null;
        }

        /// <summary>
        /// Rebuilds the chunks from the layout: locked or open from the user's bought chunks, and
        /// the user's map objects recorded on the chunk they stand on. Then informs the listeners.
        /// </summary>
        public void ValidationInformationChunk()
        {
            _chunks.Clear();
            SelectedChunk = null;
            foreach (jmChunkInformation information in _layout.ChankInformations)
            {
                Chunk chunk = new Chunk();
                chunk.ID = information.ChunkId;
                chunk.Create(GetCellInformations(information.CellInformations), IsLockedForUser(chunk.ID));
                _chunks.Add(chunk);
            }

            foreach (DbMapObjAvatar thing in DataStorage.User.Things)
            {
                Chunk chunk = GetChunk(thing.Pos.X, thing.Pos.Y);
                if (chunk != null)
                {
                    chunk.AddMapObjToChunk(thing);
                }
            }

            UpdateInformation();
        }

        public List<Chunk> GetChunks()
        {
            return _chunks;
        }

        /// <summary>
        /// True when (x, y) lies on a locked chunk, where nothing can be placed.
        /// </summary>
        public bool CheckBlockPositionOnChunk(int x, int y)
        {
            Chunk chunk = GetChunk(x, y);
            return chunk != null && chunk.IsBlockedChunk;
        }

        /// <summary>
        /// Subscribes the action to the chunk under (x, y), runs it once for the chunk's current
        /// state and returns the chunk; null (and nothing subscribed) when no chunk is there.
        /// </summary>
        public Chunk AddActionUpdateInformation(UnityAction action, int x, int y)
        {
            Chunk chunk = GetChunk(x, y);
            if (chunk != null)
            {
                chunk.OnUpdateInformation += action;
                action();
            }
            return chunk;
        }

        /// <summary>
        /// Runs the action on every UpdateInformation until Clear.
        /// </summary>
        public void AddAction(UnityAction action)
        {
            _onUpdateInformation += action;
        }

        /// <summary>
        /// The farm scene's chunk visuals; registering brings them up to date at once.
        /// </summary>
        public void RegistrationVisualManager(ChunkVisualManager visualManager)
        {
            _visualManager = visualManager;
            UpdateInformation();
        }

        /// <summary>
        /// The visual of the locked, shown chunk under the cell, or null.
        /// </summary>
        public ChunkVisual GetChunkVisual(Vector2 cell)
        {
            Chunk chunk = GetChunk((int)cell.x, (int)cell.y);
            if (chunk == null || !chunk.IsBlockedChunk || chunk.IsHideChunk || _visualManager == null)
            {
                return null;
            }
            return _visualManager.GetVisualChunk(chunk);
        }

        /// <summary>
        /// Recomputes which locked chunks are hidden, then tells each chunk's listeners and the
        /// general ones (the visuals) to refresh.
        /// </summary>
        public void UpdateInformation()
        {
            foreach (Chunk chunk in _chunks)
            {
                chunk.IsHideChunk = chunk.IsBlockedChunk && !IsNearOpenChunk(chunk);
            }

            foreach (Chunk chunk in _chunks)
            {
                if (chunk.OnUpdateInformation != null)
                {
                    chunk.OnUpdateInformation();
                }
            }

            if (_onUpdateInformation != null)
            {
                _onUpdateInformation();
            }
        }

        /// <summary>
        /// Forgets everything the farm scene registered (its visuals and listeners) when the scene
        /// goes away; the chunks and their states stay.
        /// </summary>
        public void Clear()
        {
            _onUpdateInformation = null;
            _visualManager = null;
            SelectedChunk = null;
            foreach (Chunk chunk in _chunks)
            {
                chunk.OnUpdateInformation = null;
            }
        }

        private Chunk GetChunk(int x, int y)
        {
            return _chunks.Find(chunk => chunk.IsPositionOnChunk(x, y));
        }

        private bool IsLockedForUser(string id)
        {
            return DataStorage.Chunks.ContainsKey(id) && !DataStorage.User.Chunks.Exists(userChunk => userChunk.IdChunk == id);
        }

        /// <summary>
        /// True when a cell of the chunk has a side neighbour on an open chunk.
        /// </summary>
        private bool IsNearOpenChunk(Chunk chunk)
        {
            foreach (ChunkCellInformation cell in chunk.GetCellInformations())
            {
                int x = (int)cell.CellIndexPosition.x;
                int y = (int)cell.CellIndexPosition.y;
                if (IsOpenPosition(x + 1, y) || IsOpenPosition(x - 1, y) || IsOpenPosition(x, y + 1) || IsOpenPosition(x, y - 1))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsOpenPosition(int x, int y)
        {
            Chunk chunk = GetChunk(x, y);
            return chunk != null && !chunk.IsBlockedChunk;
        }

        /// <summary>
        /// Turns saved cells into chunk cells and links each to its eight neighbours in the order
        /// ChunkCellInformation.CheckChilds reads them.
        /// </summary>
        private static List<ChunkCellInformation> GetCellInformations(List<jmCellInformation> cellInformations)
        {
            List<ChunkCellInformation> cells = new List<ChunkCellInformation>();
            foreach (jmCellInformation cell in cellInformations)
            {
                ChunkCellInformation chunkCell = new ChunkCellInformation();
                chunkCell.CellIndexPosition = cell.IndexPosition;
                chunkCell.CellWorldPosition = cell.WorldPosition;
                chunkCell.PositionDownRight = cell.CornerPosition[0];
                chunkCell.PositionDownLeft = cell.CornerPosition[1];
                chunkCell.PositionUpRight = cell.CornerPosition[2];
                chunkCell.PositionUpLeft = cell.CornerPosition[3];
                cells.Add(chunkCell);
            }

            Vector2[] directions =
            {
                new Vector2(0, 1), new Vector2(0, -1), new Vector2(1, 0), new Vector2(-1, 0),
                new Vector2(-1, 1), new Vector2(1, 1), new Vector2(-1, -1), new Vector2(1, -1)
            };
            foreach (ChunkCellInformation cell in cells)
            {
                cell.Clear();
                foreach (Vector2 direction in directions)
                {
                    Vector2 index = cell.CellIndexPosition + direction;
                    cell.AddChilds(index, cells.Find(other => other.IsPosition(index)));
                }
            }
            return cells;
        }
    }
}
