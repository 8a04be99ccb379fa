/*
 * Draws one background cell of the board and its border. Setup reads the cell's layers from level
 * JSON. It shows the background when any layer is above zero, and it sets the space, water, honey
 * or dirth flag from the l2 value. A cell with a flag redraws the neighbours that share the flag
 * and then itself, so joined areas get matching borders. UpdateContent, GrowHoney and DestroyHoney
 * change the honey and dirth state during play. GenerateBorders picks border pieces from the solid
 * or hole state of the eight neighbours. All eight Neighbours entries must be set before Setup,
 * UpdateContent or GenerateBorders runs, because they are read without null checks.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;

internal class M3BkgCell : ExtMonoBeh
{
    private Image _fon;
    private TiledStone _border;
    private Image[] _borders;
    /// <summary>
    /// From the names in GenerateBorders: 0 down-right, 1 down-left, 2 down, 3 left, 4 up-left, 5
    /// right, 6 up, 7 up-right.
    /// </summary>
    public readonly M3BkgCell[] Neighbours = new M3BkgCell[8];
    /// <summary>
    /// Expects child objects named "cell" and "border". Every Image under the border becomes one
    /// slot of _borders.
    /// </summary>
    private void Awake()
    {
        _fon = this.GetChild<Image>("cell");
        _fon.enabled = false;
        _border = this.GetChild<TiledStone>("border");
        _borders = _border.GetComponentsInChildren<Image>();
    }
    /// <summary>
    /// Clears the flags and the background but leaves the border as it is.
    /// </summary>
    public void Clean()
    {
        _fon.enabled = false;
        IsSpace = false;
        IsWater = false;
        IsHoney = false;
        IsDirth = false;
    }
    private void UpdateSpaceState()
    {
        _border.Visible = true;
        _border.SetupSpace(this);
    }
    private void UpdateWaterState()
    {
        _border.Visible = true;
        _border.SetupWater(this);
    }
    /// <summary>
    /// Space and water always show the border. Honey and dirth show it only while the flag holds,
    /// so clearing the flag also hides the border.
    /// </summary>
    private void UpdateHoneyState()
    {
        _border.Visible = IsHoney;
        if (_border.Visible) _border.SetupHoney(this);
    }
    private void UpdateDirthState()
    {
        _border.Visible = IsDirth;
        if (_border.Visible) _border.SetupDirth(this);
    }
    public void Setup(JSONNode data, Sprite s)
    {
        _border.Visible = false;
        int l0 = data.GetInt("l0");
        int l1 = data.GetInt("l1");
        int l2 = data.GetInt("l2");
        // A cell with all three layers at 0 has no background and counts as a hole in IsHole.
        _fon.enabled = (l0 > 0 || l1 > 0 || l2 > 0);
        _fon.sprite = s;
        int x = data.GetInt("x");
        int y = data.GetInt("y");
        name = "cell[" + x + "," + y + "]";
        // Because l2 holds a single value, at most one of the four flags is set, and only that
        // block changes the border.
        IsSpace = l2 == 24;
        if (IsSpace)
        {
            // Neighbours are redrawn before this cell, so cells set up earlier update their edges
            // to join this one.
            for (int i = 0; i < Neighbours.Length; i++)
            {
                if (Neighbours[i].IsSpace) Neighbours[i].UpdateSpaceState();
            }
            UpdateSpaceState();
        }
        IsWater = l2 == 31 || l2 == 30 || l2 == 33 || l2 == 32;
        if (IsWater)
        {
            for (int i = 0; i < Neighbours.Length; i++)
            {
                if (Neighbours[i].IsWater) Neighbours[i].UpdateWaterState();
            }
            UpdateWaterState();
        }
        IsHoney = l2 == 41;
        if (IsHoney)
        {
            for (int i = 0; i < Neighbours.Length; i++)
            {
                if (Neighbours[i].IsHoney) Neighbours[i].UpdateHoneyState();
            }
            UpdateHoneyState();
        }
        IsDirth = l2 == 55;
        if (IsDirth)
        {
            for (int i = 0; i < Neighbours.Length; i++)
            {
                if (Neighbours[i].IsDirth) Neighbours[i].UpdateDirthState();
            }
            UpdateDirthState();
        }
    }
    /// <summary>
    /// Honey follows Elements.Honey and dirth follows Elements.LastColorBox. Neighbours with the
    /// flag are always redrawn; this cell is redrawn only if the flag was set before or is set now,
    /// so a cell without the flag keeps its other border.
    /// </summary>
    public void UpdateContent(Elements content)
    {
        bool hadHoney = IsHoney;
        IsHoney = content == Elements.Honey;
        for (int i = 0; i < Neighbours.Length; i++)
        {
            if (Neighbours[i].IsHoney) Neighbours[i].UpdateHoneyState();
        }
        if (hadHoney || IsHoney) UpdateHoneyState();

        bool hadDirth = IsDirth;
        IsDirth = content == Elements.LastColorBox;
        for (int i = 0; i < Neighbours.Length; i++)
        {
            if (Neighbours[i].IsDirth) Neighbours[i].UpdateDirthState();
        }
        if (hadDirth || IsDirth) UpdateDirthState();
    }
    public void GrowHoney()
    {
        _border.Visible = true;
        _border.ShowGrowHoney(this);
    }
    /// <summary>
    /// Passing None clears both honey and dirth. The border is then forced visible so the destroy
    /// effect can play even though IsHoney is now false.
    /// </summary>
    public void DestroyHoney()
    {
        UpdateContent(Elements.None);
        _border.Visible = true;
        _border.ShowDestroyHoney();
    }
    /// <summary>
    /// Follows the background Image, which Setup turns on and Clean turns off.
    /// </summary>
    public bool IsHole { get { return !_fon.enabled; } }
    public bool IsSpace { get; private set; }
    public bool IsWater { get; private set; }
    public bool IsHoney { get; private set; }
    public bool IsDirth { get; private set; }
    /// <summary>
    /// If all eight neighbours are holes, the border is hidden. Otherwise, slots 1, 3, 5 and 7 show
    /// straight edges and slots 0, 2, 6 and 8 show corners, while slot 4 is never enabled. The
    /// atlas needs at least 20 sprites and the border at least 9 Images.
    /// </summary>
    public void GenerateBorders(Sprite[] atlas)
    {
        bool hasNeighbour = false;
        for (int i = 0; i < Neighbours.Length; i++)
        {
            if (!Neighbours[i].IsHole) hasNeighbour = true;
        }
        if (!hasNeighbour)
        {
            _border.Visible = false;
            return;
        }

        bool nUp = !Neighbours[6].IsHole;
        bool nUpRight = !Neighbours[7].IsHole;
        bool nRight = !Neighbours[5].IsHole;
        bool nDown = !Neighbours[2].IsHole;
        bool nDownLeft = !Neighbours[1].IsHole;
        bool nLeft = !Neighbours[3].IsHole;
        bool nUpLeft = !Neighbours[4].IsHole;
        bool nDownRight = !Neighbours[0].IsHole;

        _border.Visible = true;
        // All slots are cleared first so pieces from an earlier call do not remain.
        for (int i = 0; i < _borders.Length; i++)
        {
            _borders[i].enabled = false;
        }
        if (nUp)
        {
            _borders[1].enabled = true;
            _borders[1].sprite = atlas[6];
        }
        if (nUpLeft)
        {
            _borders[3].enabled = true;
            _borders[3].sprite = atlas[10];
        }
        if (nDownRight)
        {
            _borders[5].enabled = true;
            _borders[5].sprite = atlas[9];
        }
        if (nDown)
        {
            _borders[7].enabled = true;
            _borders[7].sprite = atlas[15];
        }
        // Worked example: if only the up neighbour is solid, slot 1 gets atlas[6], slot 0 gets
        // atlas[4] and slot 2 gets atlas[5], while slots 6 and 8 stay off.
        if (nUp || nUpLeft)
        {
            _borders[0].enabled = true;
            if (!nUp)
            {
                _borders[0].sprite = nRight ? atlas[10] : atlas[12];
            }
            else if (nUpLeft)
            {
                _borders[0].sprite = atlas[18];
            }
            else
            {
                _borders[0].sprite = nRight ? atlas[6] : atlas[4];
            }
        }
        if (nUp || nDownRight)
        {
            _borders[2].enabled = true;
            if (!nUp)
            {
                _borders[2].sprite = nUpRight ? atlas[9] : atlas[11];
            }
            else if (nDownRight)
            {
                _borders[2].sprite = atlas[19];
            }
            else
            {
                _borders[2].sprite = nUpRight ? atlas[6] : atlas[5];
            }
        }
        if (nDown || nUpLeft)
        {
            _borders[6].enabled = true;
            if (!nDown)
            {
                _borders[6].sprite = nLeft ? atlas[10] : atlas[8];
            }
            else if (nUpLeft)
            {
                _borders[6].sprite = atlas[16];
            }
            else
            {
                _borders[6].sprite = nLeft ? atlas[15] : atlas[13];
            }
        }
        if (nDown || nDownRight)
        {
            _borders[8].enabled = true;
            if (!nDown)
            {
                _borders[8].sprite = nDownLeft ? atlas[9] : atlas[7];
            }
            else if (nDownRight)
            {
                _borders[8].sprite = atlas[17];
            }
            else
            {
                _borders[8].sprite = nDownLeft ? atlas[15] : atlas[14];
            }
        }
        // These last four checks run after the corner blocks. They override a slot when only a
        // diagonal or side neighbour is solid, without its adjoining edge neighbours.
        if (nDownLeft && !nDown && !nDownRight)
        {
            _borders[8].enabled = true;
            _borders[8].sprite = atlas[2];
        }
        if (nLeft && !nDown && !nUpLeft)
        {
            _borders[6].enabled = true;
            _borders[6].sprite = atlas[3];
        }
        if (nUpRight && !nUp && !nDownRight)
        {
            _borders[2].enabled = true;
            _borders[2].sprite = atlas[0];
        }
        if (nRight && !nUp && !nUpLeft)
        {
            _borders[0].enabled = true;
            _borders[0].sprite = atlas[1];
        }
    }
}
