/*
 * Runs an in-play editor that groups painted isometric grid tiles into named chunks and stores
 * them as JSON. Holding the right mouse button raycasts against the ground collider, converts the
 * hit to grid indices and paints or erases scratch tiles for the selected chunk, while the IMGUI
 * bar selects, creates, rebuilds, saves and loads chunks. Painted tiles live only in the scratch
 * list until Rebuild or Save copies them into the selected Chunk, after first removing those
 * positions from every other chunk. Each Chunk is paired by list position with a ChunkVisual
 * instance, so the two lists are always added to and cleared together.
 */
using Farm;
using GameTools;
using System;
using System.Collections.Generic;
using System.Linq;
using theGame;
using UnityEngine;

public class DebugDrawChunks : MonoBehaviour
{
    public Collider GroundColider;
    public GameObject RootGameChunk;
    public GameObject RootGameTile;
    public GameObject ChunkVisualManager;

    /// <summary>
    /// Prefab cloned once per chunk under RootGameChunk; each clone receives its Chunk data through
    /// Create.
    /// </summary>
    [SerializeField] private Farm.ChunkVisual _chunk;
    /// <summary>
    /// Prefab cloned for every scratch tile under RootGameTile.
    /// </summary>
    [SerializeField] private CellInformation _cellInformation;
    [SerializeField] private bool _drawGrid = true;
    /// <summary>
    /// Horizontal (x) and depth (y) size of one tile. Both divide the hit offset in GetPositionCell
    /// and scale placement in CreateTile.
    /// </summary>
    [SerializeField] private Vector2 _tileSize = new Vector2(0.6f, 0.6f);
    [SerializeField] private Vector2 _from = new Vector2(-4, -4);
    [SerializeField] private Vector2 _to = new Vector2(4, 4);

    /// <summary>
    /// Stretches the depth axis of the diamond grid: each index step moves _tileSize.y * 0.5 *
    /// _yCoef along z, which is 0.39 with the default 0.6 tile.
    /// </summary>
    private float _yCoef = 1.3f;
    private EStateCell _currentDrawStateCell;
    /// <summary>
    /// Position of the selected chunk in _chunkInformation and _chunkVisualInformation. A value of
    /// -1 means none is selected, which SaveTimeDate checks before writing.
    /// </summary>
    private int _indexChunk = -1;
    private List<Farm.ChunkVisual> _chunkVisualInformation = new List<Farm.ChunkVisual>();
    private List<Chunk> _chunkInformation = new List<Chunk>();
    /// <summary>
    /// Scratch tiles shown for the selected chunk. Edits here reach the Chunk only when
    /// RebuildChunk runs.
    /// </summary>
    private List<CellInformation> _timeCellInformations = new List<CellInformation>();

    private string _nameChunk = string.Empty;
    /// <summary>
    /// Side length of the square brush in cells. The buttons keep it at 1 or more.
    /// </summary>
    private int _brushSize = 1;

    private void Awake()
    {
        // Deactivates the ChunkVisualManager object as soon as this component wakes, before any
        // Start runs.
        ChunkVisualManager.gameObject.SetActive(false);
    }

    void Start()
    {

    }

    void Update()
    {
        InputUpdate();
    }

    private void OnGUI()
    {
        // With _drawGrid off, neither the GUI bar nor painting in InputUpdate is active.
        if (!_drawGrid)
        {
            return;
        }

        var w = 100;
        var h = 30;

        // Prev and Next appear only with two or more chunks; with fewer there is nothing to step
        // through.
        if (_chunkInformation.Count > 1)
        {
            if (GUI.Button(new Rect(200 + (w + 10) * 0, Screen.height - h * 2, w, h), "Prev Chunk"))
            {
                _indexChunk--;

                // Clamps at the first chunk, so Prev from 0, or from -1 with nothing selected,
                // lands on 0, and that chunk's tiles are reloaded.
                if (_indexChunk <= 0)
                {
                    _indexChunk = 0;
                }

                _nameChunk = _chunkInformation[_indexChunk].ID;
                GetChunkData();
            }

            if (GUI.Button(new Rect(200 + (w + 10), Screen.height - h * 2, w, h), "Next Chunk"))
            {
                _indexChunk++;

                // Clamps at the last chunk: with 3 chunks, Next from index 2 gives 3 and is set
                // back to 2.
                if (_indexChunk >= _chunkInformation.Count)
                {
                    _indexChunk = _chunkInformation.Count - 1;
                }

                _nameChunk = _chunkInformation[_indexChunk].ID;
                GetChunkData();
            }
        }

        // A new chunk needs a non-empty name that no existing chunk uses. The check compares the
        // name as typed, before spaces are stripped.
        if (GUI.Button(new Rect(200 + (w + 10) * 2, Screen.height - h * 2, w, h), "New Chunk"))
        {
            if (_nameChunk.Length <= 0)
            {
                return;
            }

            if (_chunkInformation.Any(g => g.ID == _nameChunk))
            {
                return;
            }

            int lastLenth = _nameChunk.Length;

            // Spaces are removed, so the new chunk's ID and the text field both show the name
            // without them.
            _nameChunk = _nameChunk.Replace(" ", string.Empty);

            if (lastLenth < _nameChunk.Length)
            {
                return;
            }


            // AddNewChunk selects the new empty chunk, and clearing the scratch tiles then matches
            // the canvas to it. Tiles painted before pressing New Chunk are discarded unless
            // Rebuild or Save ran first.
            AddNewChunk();
            ClearTimeTile();
        }

        var oldText = _nameChunk;
        _nameChunk = GUI.TextField(new Rect(200 + (w + 10) * 3, Screen.height - h * 2, w, h), _nameChunk);

        // Typing the exact ID of an existing chunk switches to it and reloads its tiles, replacing
        // any unsaved scratch edits. Text that matches nothing only changes the name used by New
        // Chunk.
        if (oldText != _nameChunk)
        {
            var index = _chunkInformation.FindIndex(g => g.ID == _nameChunk);

            if (index != -1)
            {
                _indexChunk = index;
                GetChunkData();
            }
        }

        // Commits the scratch tiles into the selected chunk and refreshes every chunk visual,
        // without writing the file.
        if (GUI.Button(new Rect(200 + (w + 10) * 4, Screen.height - h * 2, w, h), "Rebuild"))
        {
            RebuildChunk();
        }

        if (GUI.Button(new Rect(200 + (w + 10) * 5, Screen.height - h * 2, w, h), "Save"))
        {
            // Rebuild runs first so the file includes the tiles currently painted.
            RebuildChunk();
            Save();
        }

        if (GUI.Button(new Rect(200 + (w + 10) * 6, Screen.height - h * 2, w, h), "Load"))
        {
            Load();
        }

        // Void makes painting erase tiles; Select makes it add them as Block.
        if (GUI.Button(new Rect(200 + (w + 10) * 0, Screen.height - h * 4, w, h), "Void"))
        {
            _currentDrawStateCell = EStateCell.Void;
        }

        if (GUI.Button(new Rect(200 + (w + 10) * 1, Screen.height - h * 4, w, h), "Select"))
        {
            _currentDrawStateCell = EStateCell.Block;
        }

        if (GUI.Button(new Rect(200 + (w + 10) * 4, Screen.height - h * 4, h, h), "-"))
        {
            _brushSize--;

            if (_brushSize < 1)
            {
                _brushSize = 1;
            }
        }

        // Display only: the returned text is not read back, so the size changes only through the -
        // and + buttons.
        GUI.TextField(new Rect(200 + (w + 10) * 4 + 30, Screen.height - h * 4, 30, h), string.Empty + _brushSize);

        if (GUI.Button(new Rect(200 + (w + 10) * 4 + 60, Screen.height - h * 4, h, h), "+"))
        {
            _brushSize++;
        }
    }

    public void Save()
    {
        // Application.dataPath is the Assets folder when running in the editor, so the file lands
        // under Assets/Resources/db. File.CreateText fails if that folder is missing and
        // overwrites any existing file.
        var chanksOutputPath = Application.dataPath + "/Resources/db/chunkInformations.json";

        var jmChunkInformationss = new jmChunkInformations();

        foreach (var chunk in _chunkInformation)
        {
            var jmChunkInformation = new jmChunkInformation();
            jmChunkInformation.ChunkId = chunk.ID;

            foreach (var cell in chunk.GetCellInformations())
            {
                var jmCellInformation = new jmCellInformation();

                jmCellInformation.IndexPosition = cell.CellIndexPosition;
                jmCellInformation.WorldPosition = cell.CellWorldPosition;
                // Corners are stored in the order DownRight, DownLeft, UpRight, UpLeft.
                // GetCellInformations reads them back by index 0 to 3 in that same order, so the
                // two must change together.
                jmCellInformation.CornerPosition.Add(cell.PositionDownRight);
                jmCellInformation.CornerPosition.Add(cell.PositionDownLeft);
                jmCellInformation.CornerPosition.Add(cell.PositionUpRight);
                jmCellInformation.CornerPosition.Add(cell.PositionUpLeft);

                jmChunkInformation.CellInformations.Add(jmCellInformation);
            }

            jmChunkInformationss.ChankInformations.Add(jmChunkInformation);
        }

        System.IO.StreamWriter sw = null;
        sw = System.IO.File.CreateText(chanksOutputPath);
        // JsonUtility.ToJson without pretty printing produces a single line, which Load relies on
        // because it reads only the first line.
        var json = JsonUtility.ToJson(jmChunkInformationss);

        Debug.Log(json);
        sw.WriteLine(json);
        sw.Close();
    }

    private void OnDrawGizmos()
    {
    }

    private void Load()
    {
        // Load replaces everything in memory: every chunk visual is destroyed, and both lists and
        // the selection are reset before the file is read.
        foreach (var chunkVisual in _chunkVisualInformation)
        {
            DestroyImmediate(chunkVisual.gameObject);
        }

        _chunkInformation.Clear();
        _indexChunk = -1;
        _chunkVisualInformation.Clear();

        var db_path = Application.dataPath + "/Resources/db/chunkInformations.json";
        string dataLoad = string.Empty;

        if (System.IO.File.Exists(db_path))
        {
            var sr = new System.IO.StreamReader(db_path);

            dataLoad = sr.ReadLine();
            sr.Close();
        }

        Debug.Log(dataLoad);

        var jMapCellInformation = JsonUtility.FromJson<jmChunkInformations>(dataLoad);

        // A null result leaves the editor with no chunks and nothing selected.
        if (jMapCellInformation == null)
        {
            return;
        }

        foreach (var chunkInformation in jMapCellInformation.ChankInformations)
        {
            // Each saved chunk is rebuilt with neighbour links and gets a fresh visual, in file
            // order.
            var info = GetCellInformations(chunkInformation.CellInformations);
            AddNewChunk(info, chunkInformation.ChunkId);
        }

        // The first loaded chunk becomes selected and its cells are drawn as scratch tiles.
        if (_chunkInformation.Count > 0)
        {
            _indexChunk = 0;
            _nameChunk = _chunkInformation[_indexChunk].ID;
            GetChunkData();
        }
    }

    /// <summary>
    /// Turns saved cell records into ChunkCellInformation objects. CornerPosition must hold at
    /// least four entries, or the indexing throws.
    /// </summary>
    private List<ChunkCellInformation> GetCellInformations(List<jmCellInformation> cellInformations)
    {
        var temp = new List<ChunkCellInformation>();

        foreach (var cell in cellInformations)
        {
            var chunkCellInformation = new ChunkCellInformation();
            chunkCellInformation.CellIndexPosition = cell.IndexPosition;
            chunkCellInformation.CellWorldPosition = cell.WorldPosition;
            chunkCellInformation.PositionDownRight = cell.CornerPosition[0];
            chunkCellInformation.PositionDownLeft = cell.CornerPosition[1];
            chunkCellInformation.PositionUpRight = cell.CornerPosition[2];
            chunkCellInformation.PositionUpLeft = cell.CornerPosition[3];
            temp.Add(chunkCellInformation);
        }

        CheckChield(temp);

        return temp;
    }

    /// <summary>
    /// Links each cell to its eight grid neighbours (four sides and four diagonals) found in the
    /// same list by index position, passing null from Find when a neighbour is absent. Every lookup
    /// scans the whole list, so cost grows with the square of the cell count: 100 cells make 800
    /// scans of up to 100 entries.
    /// </summary>
    private void CheckChield(List<ChunkCellInformation> chunkCellInformations)
    {
        foreach (var chunkCellInformation in chunkCellInformations)
        {
            var index = chunkCellInformation.CellIndexPosition;
            chunkCellInformation.Clear();
            var checkIndex = Vector2.zero;

            //up
            checkIndex = new Vector2(index.x, index.y + 1);
            // Find runs at once, so reassigning checkIndex for the next direction does not affect
            // this lookup, even though the lambda captures the variable.
            chunkCellInformation.AddChilds(checkIndex, chunkCellInformations.Find(g => g.IsPosition(checkIndex)));

            //down
            checkIndex = new Vector2(index.x, index.y - 1);
            chunkCellInformation.AddChilds(checkIndex, chunkCellInformations.Find(g => g.IsPosition(checkIndex)));
            //to right
            checkIndex = new Vector2(index.x + 1, index.y);
            chunkCellInformation.AddChilds(checkIndex, chunkCellInformations.Find(g => g.IsPosition(checkIndex)));

            //to left
            checkIndex = new Vector2(index.x - 1, index.y);
            chunkCellInformation.AddChilds(checkIndex, chunkCellInformations.Find(g => g.IsPosition(checkIndex)));

            //to leftUp
            checkIndex = new Vector2(index.x - 1, index.y + 1);
            chunkCellInformation.AddChilds(checkIndex, chunkCellInformations.Find(g => g.IsPosition(checkIndex)));

            //to rightUp
            checkIndex = new Vector2(index.x + 1, index.y + 1);
            chunkCellInformation.AddChilds(checkIndex, chunkCellInformations.Find(g => g.IsPosition(checkIndex)));

            //to leftDown
            checkIndex = new Vector2(index.x - 1, index.y - 1);
            chunkCellInformation.AddChilds(checkIndex, chunkCellInformations.Find(g => g.IsPosition(checkIndex)));

            //to rightDown
            checkIndex = new Vector2(index.x + 1, index.y - 1);
            chunkCellInformation.AddChilds(checkIndex, chunkCellInformations.Find(g => g.IsPosition(checkIndex)));
        }
    }

    /// <summary>
    /// Creates an empty chunk named by the text field, pairs it with a new visual and selects it as
    /// the last entry.
    /// </summary>
    private void AddNewChunk()
    {
        var newChunk = Instantiate(_chunk, RootGameChunk.transform);

        var chunk = new Chunk();
        chunk.ID = _nameChunk;
        newChunk.Create(chunk, false);
        _chunkVisualInformation.Add(newChunk);
        _chunkInformation.Add(chunk);
        _indexChunk = _chunkInformation.Count - 1;
    }

    /// <summary>
    /// Used by Load: builds a chunk from saved cells, together with its visual, but leaves
    /// _indexChunk unchanged. Load sets the selection afterwards.
    /// </summary>
    private void AddNewChunk(List<ChunkCellInformation> cellInformations, string chunkId)
    {
        var newChunk = Instantiate(_chunk, RootGameChunk.transform);

        var chunk = new Chunk();
        chunk.ID = chunkId;
        chunk.Create(cellInformations, false);

        newChunk.Create(chunk, false);
        _chunkVisualInformation.Add(newChunk);
        _chunkInformation.Add(chunk);
    }

    /// <summary>
    /// Moves the painted positions into the selected chunk. Each scratch tile's position is first
    /// removed from every other chunk, so a cell ends up in one chunk only. Then the selected chunk
    /// is given the scratch tiles and every visual is rebuilt. With nothing selected (-1), the
    /// removal still runs on all chunks but nothing is written.
    /// </summary>
    private void RebuildChunk()
    {
        foreach (var cellInformation in _timeCellInformations)
        {
            var position = cellInformation.CellPosition;

            for (int i = 0; i < _chunkInformation.Count; i++)
            {
                if (i == _indexChunk)
                {
                    continue;
                }

                _chunkInformation[i].RemoveCellInChunk(position);
            }
        }

        SaveTimeDate();

        foreach (var chunkVisualInformation in _chunkVisualInformation)
        {
            chunkVisualInformation.Rebuild();
        }
    }

    /// <summary>
    /// Writes the scratch tiles into the selected chunk through Chunk.Create. It is skipped when no
    /// chunk is selected.
    /// </summary>
    private void SaveTimeDate()
    {
        if (_indexChunk <= -1)
        {
            return;
        }

        Chunk chunk = _chunkInformation[_indexChunk];
        var chunkCellInformations = GetChunkCellInformation();
        chunk.Create(chunkCellInformations, false);
    }

    /// <summary>
    /// Copies the index, world position and corners of each scratch tile into new
    /// ChunkCellInformation objects, then links neighbours with CheckChield.
    /// </summary>
    private List<ChunkCellInformation> GetChunkCellInformation()
    {
        var temp = new List<ChunkCellInformation>();

        foreach (var cellInformation in _timeCellInformations)
        {
            Vector2 chunkCellIndexPosition = cellInformation.CellPosition;
            Vector3 WorldPosition = cellInformation.WorldPosition;
            Vector3 DownRight = cellInformation.PositionDownRight;
            Vector3 DownLeft = cellInformation.PositionDownLeft;
            Vector3 UpRight = cellInformation.PositionUpRight;
            Vector3 UpLeft = cellInformation.PositionUpLeft;

            var chunkCellInformation = new ChunkCellInformation();
            chunkCellInformation.CellIndexPosition = chunkCellIndexPosition;
            chunkCellInformation.CellWorldPosition = WorldPosition;
            chunkCellInformation.PositionDownRight = DownRight;
            chunkCellInformation.PositionDownLeft = DownLeft;
            chunkCellInformation.PositionUpRight = UpRight;
            chunkCellInformation.PositionUpLeft = UpLeft;

            temp.Add(chunkCellInformation);
        }

        CheckChield(temp);

        return temp;
    }

    /// <summary>
    /// While the right mouse button is held, every frame paints the brush area under the cursor.
    /// </summary>
    private void InputUpdate()
    {
        if (!_drawGrid)
        {
            return;
        }

        if (Input.GetMouseButton(1))
        {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            if (GroundColider.Raycast(ray, out var hit, 2000f))
            {
                var centerPositionCube = GetPositionCell(hit.point);

                // The brush grows from the hit cell towards +x and +y rather than around it: size
                // 3 at (2, 5) covers columns 2 to 4 and rows 5 to 7.
                for (int x = 0; x < _brushSize; x++)
                {
                    for (int y = 0; y < _brushSize; y++)
                    {
                        var positionCell = centerPositionCube + new Vector2(x, y);

                        var cell = GetCellInformation(positionCell);
                        // Each covered cell is fetched or created and marked Block. In Void mode
                        // it is then removed from the scratch list and destroyed, so erasing an
                        // empty spot creates and immediately discards a tile.
                        cell.SetClick(EStateCell.Block);

                        if (_currentDrawStateCell == EStateCell.Void)
                        {
                            _timeCellInformations.Remove(cell);
                            DestroyImmediate(cell.gameObject);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the scratch tile at that grid index, creating one if none exists, and makes sure it
    /// is active.
    /// </summary>
    private CellInformation GetCellInformation(Vector2 position)
    {
        var tile = _timeCellInformations.Find(g => g.IsPosition(position));

        if (tile == null)
        {
            tile = CreateTile(new Vector2(position.x, position.y));
        }

        tile.gameObject.SetActive(true);
        return tile;
    }

    /// <summary>
    /// Converts a world point to the (column, row) of the diamond grid, relative to this transform.
    /// The x offset counts half-tiles, x / (2 * tileSize.x), and z counts depth steps, z /
    /// (tileSize.y * yCoef). Their sum gives the row and their difference the column, each rounded
    /// up and then reduced by one.
    /// </summary>
    private Vector2 GetPositionCell(Vector3 positionMouse)
    {
        var rootPosition = GetComponent<Transform>().position;
        var way = positionMouse - rootPosition;
        // Example with the defaults 0.6 and 1.3: offset (0.9, 0, 0.39) gives 0.75 and 0.5, so row
        // = ceil(1.25) - 1 = 1 and column = ceil(0.25) - 1 = 0, returned as (0, 1).
        var row = Mathf.CeilToInt(way.z / _tileSize.y / 1 / _yCoef + way.x / _tileSize.x / 2) - 1;
        var column = Mathf.CeilToInt(way.x / _tileSize.x / 2 - way.z / _tileSize.y / 1 / _yCoef) - 1;

        var position = new Vector2(column, row);
        return position;
    }

    /// <summary>
    /// Places a new scratch tile for a grid index and adds it to _timeCellInformations. The _from
    /// terms in startPosition and in _gridX/_gridY cancel, so the position is the transform plus
    /// ((i.x + i.y + 1) * tileSize.x, 0, -(i.x - i.y + 1) * tileSize.y * 0.5 * yCoef), with world y
    /// fixed at 0.
    /// </summary>
    private CellInformation CreateTile(Vector2 posionOnGrid)
    {
        var startPosition = transform.position + new Vector3(_tileSize.x * _from.y, 0, _tileSize.y * _from.y * 0.5f * _yCoef)
             + new Vector3(_tileSize.x * _from.x, 0, -_tileSize.y * _from.x * 0.5f * _yCoef);

        var diagonal = startPosition;
        var offsetTile = new Vector3(_tileSize.x, 0, _tileSize.y * 0.5f * _yCoef);
        var _gridX = posionOnGrid.x - _from.x;
        var _gridY = posionOnGrid.y - _from.y;
        // Example with the defaults: index (1, 2) gives x = (1 + 2 + 1) * 0.6 = 2.4 and z = -(1 -
        // 2 + 1) * 0.39 = 0, both measured from the transform.
        var x = diagonal.x + (_gridX + _gridY) * _tileSize.x + offsetTile.x;
        var z = diagonal.z - (_gridX - _gridY) * (_tileSize.y * 0.5f * _yCoef) - offsetTile.z;

        var go = Instantiate(_cellInformation, RootGameTile.transform);
        go.gameObject.transform.localScale = new Vector3(1, 1, 1);
        go.CellPosition = posionOnGrid;
        go.SetPosition(new Vector3(x, 0, z), offsetTile);
        go.gameObject.SetActive(true);
        _timeCellInformations.Add(go);

        return go;
    }

    /// <summary>
    /// Destroys every scratch tile object and empties the list. DestroyImmediate removes them at
    /// once rather than at frame end.
    /// </summary>
    private void ClearTimeTile()
    {
        foreach (var item in _timeCellInformations)
        {
            DestroyImmediate(item.gameObject);
        }

        _timeCellInformations.Clear();
    }

    /// <summary>
    /// Replaces the canvas with the selected chunk: scratch tiles are cleared, then one Block tile
    /// is created per stored cell index. Requires _indexChunk to be a valid index.
    /// </summary>
    private void GetChunkData()
    {
        ClearTimeTile();
        var chunk = _chunkInformation[_indexChunk];

        Debug.Log("name chunk := " + chunk.ID);

        foreach (var chunkCellInformation in chunk.GetCellInformations())
        {
            CreateTile(chunkCellInformation.CellIndexPosition);
            // CreateTile appends to the list, so the last element is the tile just created.
            _timeCellInformations[_timeCellInformations.Count - 1].SetClick(EStateCell.Block);
        }
    }
}
