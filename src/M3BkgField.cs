/*
 * Builds a match-3 background grid with a one-cell border on every side. A W by H map is therefore
 * held as (W+2) by (H+2) cells in _pool, indexed x + _width*y. Setup sizes and cleans the pool,
 * then links every cell to its eight neighbours; the hidden _sample stands in for any neighbour
 * outside the grid. It then fills map cells from the level JSON with a checkered sprite, and
 * finally lets hole cells build borders. ChangeContent, GrowHoney and DestroyHoney take an index
 * into the inner map and shift it into the padded grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class M3BkgField : ExtMonoBeh
{
    [SerializeField]
    private Sprite[] _atlas;

    private readonly List<M3BkgCell> _pool = new List<M3BkgCell>();
    private GridLayoutGroup _grid;
    private M3BkgCell _sample;
    private int _width, _height;

    private bool _editorMode = false;

    void Awake()
    {
        _grid = GetComponent<GridLayoutGroup>();
        _sample = GetChild<M3BkgCell>("item");
    }

    public void Setup(utils.JSONNode level)
    {
        // The +2 adds the border column and row on both sides.
        _width = level.GetInt("mapWidth") + 2;
        _height = level.GetInt("mapHeight") + 2;
        _grid.constraintCount = _width;

        int count = _height * _width;
        Helper.ResizePool(_pool, _sample, count);
        for (int i = 0; i < count; ++i)
            _pool[i].Clean();

        // The sample points to itself, so following a neighbour link out of the grid keeps landing
        // on the placeholder.
        for (int i = 0; i < _sample.Neighbours.Length; ++i)
            _sample.Neighbours[i] = _sample;

        for (int i = 0; i < count; ++i)
            InitNeighbours(i);

        var cells = level.GetArray("cells");
        for (int i = 0; i < cells.Count; ++i)
        {
            int x = cells[i].GetInt("x") + 1;
            // Map cells that fall in the right or bottom border, or beyond it, are skipped.
            if (x >= _width - 1) continue;

            int y = cells[i].GetInt("y") + 1;
            if (y >= _height - 1) continue;

            int idx = x + _width * y;
            // Checkerboard: when x and y have the same parity the cell gets atlas sprite 20,
            // otherwise 21. So (1,1) gets 20 and (2,1) gets 21.
            _pool[idx].Setup(cells[i], (y % 2 == 1) ? ((x % 2 == 1) ? _atlas[20] : _atlas[21]) : ((x % 2 == 1) ? _atlas[21] : _atlas[20]));
        }

        // Borders are built only after every cell has been set up and linked.
        for (int i = 0; i < count; ++i)
        {
            if (_pool[i].IsHole)
                _pool[i].GenerateBorders(_atlas);
        }
    }

    /// <summary>
    /// Neighbour slots go round the cell in index terms: 0 is x+1; 1 is x+1,y+1; 2 is y+1; 3 is
    /// x-1,y+1; 4 is x-1; 5 is x-1,y-1; 6 is y-1; 7 is x+1,y-1. Slots that fall off the grid keep
    /// _sample.
    /// </summary>
    public void InitNeighbours(int idx)
    {
        var item = _pool[idx];
        for (int i = 0; i < item.Neighbours.Length; ++i)
            item.Neighbours[i] = _sample;

        int x = idx % _width;
        int y = idx / _width;

        if (x < _width - 1)
            item.Neighbours[0] = _pool[idx + 1];
        if (x > 0)
            item.Neighbours[4] = _pool[idx - 1];

        if (y < _height - 1)
        {
            item.Neighbours[2] = _pool[idx + _width];
            if (x < _width - 1)
                item.Neighbours[1] = _pool[idx + 1 + _width];

            if (x > 0)
                item.Neighbours[3] = _pool[idx - 1 + _width];
        }

        if (y > 0)
        {
            item.Neighbours[6] = _pool[idx - _width];
            if (x < _width - 1)
                item.Neighbours[7] = _pool[idx + 1 - _width];
            if (x > 0)
                item.Neighbours[5] = _pool[idx - 1 - _width];
        }
    }

    public void SetEditorMode(bool val)
    {
        _editorMode = val;
    }

    public void ChangeContent(int idx, Elements content)
    {
        // Inner width is _width-2. With _width 7 and idx 7, x = 2+1 = 3 and y = 1+1 = 2, which
        // gives pool index 3 + 7*2 = 17.
        int x = idx % (_width - 2) + 1;
        int y = idx / (_width - 2) + 1;
        _pool[x + _width * y].UpdateContent(content);
    }

    public M3BkgCell GrowHoney(int idx)
    {
        int x = idx % (_width - 2) + 1;
        int y = idx / (_width - 2) + 1;
        _pool[x + _width * y].GrowHoney();
        return _pool[x + _width * y];
    }

    public void DestroyHoney(int idx)
    {
        int x = idx % (_width - 2) + 1;
        int y = idx / (_width - 2) + 1;
        _pool[x + _width * y].DestroyHoney();
    }
}
