/*
 * Provides an editor overlay for marking cells of the same diamond grid as Move or Block and
 * storing them through the game's MapCellHelper. Start switches the grid off. Once _drawGrid is
 * on, Update shows the Root object, loads the saved cells a single time, and lets the right mouse
 * button set the state of the cell under the cursor. Save collects the positions of Move and Block
 * tiles and passes both lists on, while OnDrawGizmos outlines the grid in the Scene view.
 */
using GameTools;
using System.Collections.Generic;
using theGame;
using UnityEngine;

class DebugDrawGrid : MonoBehaviour
{
    public GameObject Root;
    public GameObject Cell;
    public Collider GroundColider;

    [SerializeField] private bool _drawGrid = true;
    [SerializeField] private Vector2 _tileSize = new Vector2(0.3f, 0.3f);
    [SerializeField] private Vector2 _from = new Vector2(-4, -4);
    [SerializeField] private Vector2 _to = new Vector2(4, 4);

    /// <summary>
    /// Set the first time the grid is shown, so saved cells are loaded once per component.
    /// </summary>
    private bool _initTileGrid;
    private bool _viewTileGrid;
    /// <summary>
    /// Depth stretch shared by placement and picking: one index step moves tileSize.y * 0.5 *
    /// _yCoef along z, which is 0.195 with the default 0.3 tile.
    /// </summary>
    private float _yCoef = 1.3f;
    private EStateCell _currentDrawStateCell;
    /// <summary>
    /// Every tile currently placed. Erased (Void) tiles are removed from it.
    /// </summary>
    private List<CellInformation> _cellInformations = new List<CellInformation>();

    private int _sizeBrush = 1;

    void Start()
    {
        // Overrides the serialized value, so the grid, GUI and painting stay off until the flag is
        // set at runtime.
        _drawGrid = false;
        Cell.SetActive(false);
    }

    void Update()
    {
        ShowGrid(_drawGrid);
        InputUpdate();
    }

    private void OnGUI()
    {
        if (_drawGrid == false)
        {
            return;
        }

        // Buttons are spaced w + h - 10 = 80 pixels apart, starting 150 pixels left of screen
        // centre and w pixels above the bottom edge.
        var w = 60;
        var h = 30;

        if (GUI.Button(new Rect(UnityEngine.Screen.width / 2 - 150 + (w + h - 10) * 0, UnityEngine.Screen.height - w, w, h), "Void"))
        {
            _currentDrawStateCell = EStateCell.Void;
        }

        if (GUI.Button(new Rect(Screen.width / 2 - 150 + (w + h - 10) * 1, Screen.height - w, w, h), "Move"))
        {
            _currentDrawStateCell = EStateCell.Move;
        }

        if (GUI.Button(new Rect(Screen.width / 2 - 150 + (w + h - 10) * 2, Screen.height - w, w, h), "Block"))
        {
            _currentDrawStateCell = EStateCell.Block;
        }

        if (GUI.Button(new Rect(Screen.width / 2 - 150 + (w + h - 10) * 3, Screen.height - w, w, h), "Save"))
        {
            var block = new List<Vector2>();
            var move = new List<Vector2>();

            // Only Move and Block tiles are saved; other states are skipped.
            foreach (var item in _cellInformations)
            {
                if (item.StateCell == EStateCell.Move)
                {
                    move.Add(item.CellPosition);
                }

                if (item.StateCell == EStateCell.Block)
                {
                    block.Add(item.CellPosition);
                }
            }

            // Nothing is saved when MapCellHelper has no map cell data.
            if (TheGame.GetComponent<MapCellHelper>().GetMapCellInformation() != null)
            {
                TheGame.GetComponent<MapCellHelper>().GetMapCellInformation().Save(move, block);
            }
        }

        if (GUI.Button(new Rect(Screen.width / 2 - 150 + (w + h - 10) * 4, Screen.height - w, 30, 30), "-"))
        {
            _sizeBrush--;

            // Kept at 1 or more.
            if (_sizeBrush < 1)
            {
                _sizeBrush = 1;
            }
        }

        if (GUI.Button(new Rect(Screen.width / 2 - 150 + (w + h - 10) * 4 + 120, Screen.height - w, 30, 30), "+"))
        {
            _sizeBrush++;
        }

        // Shows the size; edits in the box are not read back.
        GUI.TextArea(new Rect(Screen.width / 2 - 150 + (w + h - 10) * 4 + 45, Screen.height - w, 30, 30), string.Empty + _sizeBrush);
    }

    /// <summary>
    /// Recreates the saved tiles, Move positions first and then Block, so a position listed in both
    /// is given Block last.
    /// </summary>
    private void LoadSelectedCell()
    {
        var mapCellInformation = TheGame.GetComponent<MapCellHelper>().GetMapCellInformation();

        foreach (var item in mapCellInformation._mapCellInformation.vMoveCellInformations)
        {
            var move = GetCellInformation(item);
            move.SetClick(EStateCell.Move);
        }

        foreach (var item in mapCellInformation._mapCellInformation.vBlockCellInformations)
        {
            var block = GetCellInformation(item);
            block.SetClick(EStateCell.Block);
        }
    }

    private void ShowGrid(bool show)
    {
        // Calls SetActive only when Root's state differs from the requested one.
        if (Root.activeSelf != show)
        {
            Root.SetActive(show);
        }

        if (!show)
        {
            return;
        }

        if (!_initTileGrid)
        {
            _initTileGrid = true;
            LoadSelectedCell();
        }
    }

    /// <summary>
    /// Fills a rectangle of (to - from) cells starting at from. With the defaults -4 to 4 that is 8
    /// by 8 = 64 tiles, with indices -4 to 3 on each axis.
    /// </summary>
    private void CreateGrid(Vector2 tileSize, Vector2 from, Vector2 to)
    {
        int width = (int)(to.x - from.x);
        int height = (int)(to.y - from.y);

        var startPosition = transform.position + new Vector3(tileSize.x * from.y, 0, tileSize.y * from.y * 0.5f * _yCoef)
            + new Vector3(tileSize.x * from.x, 0, -tileSize.y * from.x * 0.5f * _yCoef);

        var diagonal = startPosition;
        var offsetTile = new Vector3(tileSize.x, 0, tileSize.y * 0.5f * _yCoef);

        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                var x = diagonal.x + (i + j) * tileSize.x + offsetTile.x;
                var z = diagonal.z - (i - j) * (tileSize.y * 0.5f * _yCoef) - offsetTile.z;

                CreateTile(new Vector3(x, 0, z), new Vector2(from.x + i, from.y + j));
            }
        }
    }

    /// <summary>
    /// Places a Cell clone at a given world position and records its grid index.
    /// </summary>
    private CellInformation CreateTile(Vector3 positionOnView, Vector2 posionOnGrid)
    {
        var go = Instantiate(Cell, Root.transform);
        go.transform.position = positionOnView;
        go.transform.localScale = new Vector3(1, 1, 1);

        var component = go.GetComponent<CellInformation>();
        component.CellPosition = posionOnGrid;
        _cellInformations.Add(component);
        return component;
    }

    /// <summary>
    /// Computes the position from a grid index by the same steps as CreateGrid. The _from terms
    /// cancel, leaving x = (i.x + i.y + 1) * tileSize.x and z = -(i.x - i.y + 1) * tileSize.y * 0.5
    /// * yCoef from the transform, so index (0, 0) with the defaults sits at (0.3, 0, -0.195).
    /// </summary>
    private CellInformation CreateTile(Vector2 posionOnGrid)
    {
        var startPosition = transform.position + new Vector3(_tileSize.x * _from.y, 0, _tileSize.y * _from.y * 0.5f * _yCoef)
             + new Vector3(_tileSize.x * _from.x, 0, -_tileSize.y * _from.x * 0.5f * _yCoef);

        var diagonal = startPosition;
        var offsetTile = new Vector3(_tileSize.x, 0, _tileSize.y * 0.5f * _yCoef);
        var _gridX = posionOnGrid.x - _from.x;
        var _gridY = posionOnGrid.y - _from.y;
        var x = diagonal.x + (_gridX + _gridY) * _tileSize.x + offsetTile.x;
        var z = diagonal.z - (_gridX - _gridY) * (_tileSize.y * 0.5f * _yCoef) - offsetTile.z;

        var go = Instantiate(Cell, Root.transform);
        go.transform.position = new Vector3(x, 0, z);
        go.transform.localScale = new Vector3(1, 1, 1);
        var component = go.GetComponent<CellInformation>();
        component.CellPosition = posionOnGrid;
        _cellInformations.Add(component);
        return component;
    }

    private void OnDrawGizmos()
    {
        if (_drawGrid)
        {
            DrawGizmo(_tileSize, _from, _to, new Color32(255, 255, 255, 128));
        }
    }

    /// <summary>
    /// Draws the outline as two families of parallel lines from the corner at startPosition. There
    /// are to.x - from.x + 1 lines running height tiles towards +x+z, stepped towards +x-z, and
    /// to.y - from.y + 1 lines running width tiles the other way. The defaults give 9 lines each,
    /// enclosing 8 by 8 diamonds.
    /// </summary>
    public void DrawGizmo(Vector2 tileSize, Vector2 from, Vector3 to, Color color)
    {
        Gizmos.color = color;
        int width = (int)(to.x - from.x);
        int height = (int)(to.y - from.y);

        var startPosition = transform.position + new Vector3(tileSize.x * from.y, 0, tileSize.y * from.y * 0.5f * _yCoef)
            + new Vector3(tileSize.x * from.x, 0, -tileSize.y * from.x * 0.5f * _yCoef);

        var first = startPosition;
        for (int x = (int)(from.x); x < to.x + 1; x++)
        {
            //vertical
            Gizmos.DrawLine(first, first + 1 * new Vector3(tileSize.x * height, 0, tileSize.y * height * 0.5f * _yCoef));
            first += 1 * new Vector3(tileSize.x, 0, -tileSize.y * 0.5f * _yCoef);
        }

        first = startPosition;
        for (int y = (int)from.y; y < to.y + 1; y++)
        {
            //horisontal
            Gizmos.DrawLine(first, first + 1 * new Vector3(tileSize.x * width, 0, -tileSize.y * width * 0.5f * _yCoef));
            first += 1 * new Vector3(tileSize.x, 0, tileSize.y * 0.5f * _yCoef);
        }
    }

    /// <summary>
    /// Sets only the single cell under the cursor to the chosen state on each frame the right
    /// button is held. In Void mode the tile is deleted after being marked.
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

                var cell = GetCellInformation(centerPositionCube);
                cell.SetClick(_currentDrawStateCell);

                if (_currentDrawStateCell == EStateCell.Void)
                {
                    _cellInformations.Remove(cell);
                    DestroyImmediate(cell.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Finds the tile at a grid index or creates it, then activates it, so repeated clicks reuse
    /// one tile per index.
    /// </summary>
    private CellInformation GetCellInformation(Vector2 position)
    {
        var tile = _cellInformations.Find(g => g.IsPosition(position));

        if (tile == null)
        {
            tile = CreateTile(new Vector2(position.x, position.y));
        }

        tile.gameObject.SetActive(true);
        return tile;
    }

    /// <summary>
    /// Picks the cell under a world point: half-tile x steps plus depth steps give the row, and
    /// their difference gives the column, each rounded up and then reduced by one. With the
    /// defaults, offset (0.45, 0, 0.195) gives 0.75 and 0.5, so (column, row) = (0, 1).
    /// </summary>
    private Vector2 GetPositionCell(Vector3 positionMouse)
    {
        var rootPosition = GetComponent<Transform>().position;
        var way = positionMouse - rootPosition;
        var row = Mathf.CeilToInt(way.z / _tileSize.y / 1 / _yCoef + way.x / _tileSize.x / 2) - 1;
        var column = Mathf.CeilToInt(way.x / _tileSize.x / 2 - way.z / _tileSize.y / 1 / _yCoef) - 1;

        var position = new Vector2(column, row);
        return position;
    }
}
