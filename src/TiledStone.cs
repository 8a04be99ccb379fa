/*
 * Builds the nine-image border of a match-three background cell from its neighbours, and plays
 * honey grow and destroy animations on the same images. Each Setup method enables all tiles and
 * puts the fill sprite on tile 4. It then gives tiles 0 to 3 and 5 to 8 a fill, edge or corner
 * sprite, depending on which of the cell's eight neighbours share its kind: space, water, honey or
 * dirt. SetupStash instead shows up to four images picked by a bit mask. The honey animations
 * scale tile 4 and can hide the object; SetupDirth stops a pending destroy animation before
 * redrawing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;
class TiledStone : ExtMonoBeh
{
    /// <summary>
    /// Every Image found in the children, in hierarchy order; indices 0 to 8 are used, so at least
    /// nine images are required, with tile 4 as the central one.
    /// </summary>
    private Image[] _tiles;
    /// <summary>
    /// Holds only the sequence started by ShowDestroyHoney; it is cleared when that sequence
    /// finishes or when SetupDirth stops it.
    /// </summary>
    private TweenSequence _honeyTween;
    void Awake()
    {
        _tiles = GetComponentsInChildren<Image>();
    }

    /// <summary>
    /// Turns every tile off; SetupStash and both honey animations start from this blank state.
    /// </summary>
    public void Setup()
    {
        for (int i = 0; i < _tiles.Length; i++)
        {
            _tiles[i].enabled = false;
        }
    }

    /// <summary>
    /// All eight neighbours are read, so stone.Neighbours must hold non-null cells at indices 0 to
    /// 7.
    /// </summary>
    public void SetupSpace(M3BkgCell stone)
    {
        for (int i = 0; i < _tiles.Length; i++)
        {
            _tiles[i].enabled = true;
        }

        var spaceSprites = M3Storage.Storage.Space;
        _tiles[4].sprite = spaceSprites[4];
        _tiles[4].SetNativeSize();
        // Resetting the scale undoes the 0.1 or 0.9 scale that the honey animations leave on tile
        // 4.
        _tiles[4].transform.localScale= Vector3.one;
        var nLeft = stone.Neighbours[6];
        var nRight = stone.Neighbours[4];
        var nTop = stone.Neighbours[0];
        var nBottom = stone.Neighbours[2];
        var nLeftTop = stone.Neighbours[7];
        var nRightTop = stone.Neighbours[5];
        var nLeftBottom = stone.Neighbours[3];
        var nRightBottom = stone.Neighbours[1];

        var isLeft = nLeft.IsSpace;
        var isRight = nRight.IsSpace;
        var isTop = nTop.IsSpace;
        var isBottom = nBottom.IsSpace;
        var isLeftTop = nLeftTop.IsSpace;
        var isLeftBottom = nLeftBottom.IsSpace;
        var isRightTop = nRightTop.IsSpace;
        var isRightBottom = nRightBottom.IsSpace;

        // Each corner tile tests two side neighbours and then a diagonal one. If both sides differ
        // it gets its own corner sprite (0), if only one side differs it gets that side's edge
        // sprite (1 or 3), and if both sides match but the diagonal differs it gets sprite 12;
        // otherwise it gets the fill. Example: left and right are space, right-top is not, so the
        // result is sprite 12.
        _tiles[0].sprite = !isLeft && !isRight ? spaceSprites[0] : !isLeft ? spaceSprites[1] : !isRight ? spaceSprites[3] : !isRightTop ? spaceSprites[12] : spaceSprites[4];
        // Edge tiles are simpler: the fill sprite when the matching side neighbour is the same
        // kind, else that side's edge sprite.
        _tiles[1].sprite = isLeft ? spaceSprites[4] : spaceSprites[1];
        _tiles[2].sprite = !isLeft && !isTop ? spaceSprites[2] : !isLeft ? spaceSprites[1] : !isTop ? spaceSprites[5] : !isLeftTop ? spaceSprites[11] : spaceSprites[4];
        _tiles[3].sprite = isRight ? spaceSprites[4] : spaceSprites[3];
        _tiles[5].sprite = isTop ? spaceSprites[4] : spaceSprites[5];
        _tiles[6].sprite = !isBottom && !isRight ? spaceSprites[6] : !isBottom ? spaceSprites[7] : !isRight ? spaceSprites[3] : !isLeftBottom ? spaceSprites[10] : spaceSprites[4];
        _tiles[7].sprite = isBottom ? spaceSprites[4] : spaceSprites[7];
        _tiles[8].sprite = !isBottom && !isTop ? spaceSprites[8] : !isBottom ? spaceSprites[7] : !isTop ? spaceSprites[5] : !isRightBottom ? spaceSprites[9] : spaceSprites[4];
    }

    /// <summary>
    /// Same layout rules as SetupSpace and the same Space sprite set; only the neighbour test is
    /// IsWater.
    /// </summary>
    public void SetupWater(M3BkgCell stone)
    {
        for (int i = 0; i < _tiles.Length; i++)
        {
            _tiles[i].enabled = true;
        }

        // Water cells are drawn with the Space sprites; only the matching rule differs.
        var spaceSprites = M3Storage.Storage.Space;
        _tiles[4].sprite = spaceSprites[4];
        _tiles[4].SetNativeSize();
        _tiles[4].transform.localScale= Vector3.one;
        var nLeft = stone.Neighbours[6];
        var nRight = stone.Neighbours[4];
        var nTop = stone.Neighbours[0];
        var nBottom = stone.Neighbours[2];
        var nLeftTop = stone.Neighbours[7];
        var nRightTop = stone.Neighbours[5];
        var nLeftBottom = stone.Neighbours[3];
        var nRightBottom = stone.Neighbours[1];

        var isLeft = nLeft.IsWater;
        var isRight = nRight.IsWater;
        var isTop = nTop.IsWater;
        var isBottom = nBottom.IsWater;
        var isLeftTop = nLeftTop.IsWater;
        var isLeftBottom = nLeftBottom.IsWater;
        var isRightTop = nRightTop.IsWater;
        var isRightBottom = nRightBottom.IsWater;

        _tiles[0].sprite = !isLeft && !isRight ? spaceSprites[0] : !isLeft ? spaceSprites[1] : !isRight ? spaceSprites[3] : !isRightTop ? spaceSprites[12] : spaceSprites[4];
        _tiles[1].sprite = isLeft ? spaceSprites[4] : spaceSprites[1];
        _tiles[2].sprite = !isLeft && !isTop ? spaceSprites[2] : !isLeft ? spaceSprites[1] : !isTop ? spaceSprites[5] : !isLeftTop ? spaceSprites[11] : spaceSprites[4];
        _tiles[3].sprite = isRight ? spaceSprites[4] : spaceSprites[3];
        _tiles[5].sprite = isTop ? spaceSprites[4] : spaceSprites[5];
        _tiles[6].sprite = !isBottom && !isRight ? spaceSprites[6] : !isBottom ? spaceSprites[7] : !isRight ? spaceSprites[3] : !isLeftBottom ? spaceSprites[10] : spaceSprites[4];
        _tiles[7].sprite = isBottom ? spaceSprites[4] : spaceSprites[7];
        _tiles[8].sprite = !isBottom && !isTop ? spaceSprites[8] : !isBottom ? spaceSprites[7] : !isTop ? spaceSprites[5] : !isRightBottom ? spaceSprites[9] : spaceSprites[4];
    }

    /// <summary>
    /// Same layout rules, with the Honey sprite set and the IsHoney neighbour test.
    /// </summary>
    public void SetupHoney(M3BkgCell stone)
    {
          for (int i = 0; i < _tiles.Length; i++)
        {
            _tiles[i].enabled = true;
        }

        var spaceSprites = M3Storage.Storage.Honey;
        _tiles[4].sprite = spaceSprites[4];
        _tiles[4].SetNativeSize();
        _tiles[4].transform.localScale= Vector3.one;
        var nLeft = stone.Neighbours[6];
        var nRight = stone.Neighbours[4];
        var nTop = stone.Neighbours[0];
        var nBottom = stone.Neighbours[2];
        var nLeftTop = stone.Neighbours[7];
        var nRightTop = stone.Neighbours[5];
        var nLeftBottom = stone.Neighbours[3];
        var nRightBottom = stone.Neighbours[1];

        var isLeft = nLeft.IsHoney;
        var isRight = nRight.IsHoney;
        var isTop = nTop.IsHoney;
        var isBottom = nBottom.IsHoney;
        var isLeftTop = nLeftTop.IsHoney;
        var isLeftBottom = nLeftBottom.IsHoney;
        var isRightTop = nRightTop.IsHoney;
        var isRightBottom = nRightBottom.IsHoney;

        _tiles[0].sprite = !isLeft && !isRight ? spaceSprites[0] : !isLeft ? spaceSprites[1] : !isRight ? spaceSprites[3] : !isRightTop ? spaceSprites[12] : spaceSprites[4];
        _tiles[1].sprite = isLeft ? spaceSprites[4] : spaceSprites[1];
        _tiles[2].sprite = !isLeft && !isTop ? spaceSprites[2] : !isLeft ? spaceSprites[1] : !isTop ? spaceSprites[5] : !isLeftTop ? spaceSprites[11] : spaceSprites[4];
        _tiles[3].sprite = isRight ? spaceSprites[4] : spaceSprites[3];
        _tiles[5].sprite = isTop ? spaceSprites[4] : spaceSprites[5];
        _tiles[6].sprite = !isBottom && !isRight ? spaceSprites[6] : !isBottom ? spaceSprites[7] : !isRight ? spaceSprites[3] : !isLeftBottom ? spaceSprites[10] : spaceSprites[4];
        _tiles[7].sprite = isBottom ? spaceSprites[4] : spaceSprites[7];
        _tiles[8].sprite = !isBottom && !isTop ? spaceSprites[8] : !isBottom ? spaceSprites[7] : !isTop ? spaceSprites[5] : !isRightBottom ? spaceSprites[9] : spaceSprites[4];
    }

    public void SetupDirth(M3BkgCell stone)
    {
        // A destroy animation still running would later hide this object and reset tile 4, so it
        // is stopped before the dirt tiles are drawn.
        if (_honeyTween != null)
        {
            _honeyTween.Stop();
            _honeyTween = null;
        }
        for (int i = 0; i < _tiles.Length; i++)
        {
            _tiles[i].enabled = true;
        }
        // Random.Range with int arguments excludes the maximum, so this gives 12 to 19. Replacing
        // 12 with 4 leaves eight fill variants, 4 and 13 to 19, each with chance one in eight, and
        // keeps 12 free for the corner sprite. The Dirth set therefore needs at least 20 sprites.
        var sprNum = UnityEngine.Random.Range(12,20);
        
        if (sprNum == 12)
        {
            sprNum = 4;
        }

        var spaceSprites = M3Storage.Storage.Dirth;
        _tiles[4].sprite = spaceSprites[sprNum];
        _tiles[4].SetNativeSize();   
        _tiles[4].transform.localScale= Vector3.one;
        var nLeft = stone.Neighbours[6];
        var nRight = stone.Neighbours[4];
        var nTop = stone.Neighbours[0];
        var nBottom = stone.Neighbours[2];
        var nLeftTop = stone.Neighbours[7];
        var nRightTop = stone.Neighbours[5];
        var nLeftBottom = stone.Neighbours[3];
        var nRightBottom = stone.Neighbours[1];

        var isLeft = nLeft.IsDirth;
        var isRight = nRight.IsDirth;
        var isTop = nTop.IsDirth;
        var isBottom = nBottom.IsDirth;
        var isLeftTop = nLeftTop.IsDirth;
        var isLeftBottom = nLeftBottom.IsDirth;
        var isRightTop = nRightTop.IsDirth;
        var isRightBottom = nRightBottom.IsDirth;
        
        // A fresh variant is drawn before most tiles so that neighbouring fill tiles differ; it
        // only shows when that tile resolves to the fill case.
        sprNum = UnityEngine.Random.Range(12,20);
        if (sprNum == 12)
        {
            sprNum = 4;
        }
        _tiles[0].sprite = !isLeft && !isRight ? spaceSprites[0] : !isLeft ? spaceSprites[1] : !isRight ? spaceSprites[3] : !isRightTop ? spaceSprites[12] : spaceSprites[sprNum];
        
        sprNum = UnityEngine.Random.Range(12,20);
        if (sprNum == 12)
        {
            sprNum = 4;
        }
        _tiles[1].sprite = isLeft ? spaceSprites[sprNum] : spaceSprites[1];
        
        sprNum = UnityEngine.Random.Range(12,20);
        if (sprNum == 12)
        {
            sprNum = 4;
        }
        _tiles[2].sprite = !isLeft && !isTop ? spaceSprites[2] : !isLeft ? spaceSprites[1] : !isTop ? spaceSprites[5] : !isLeftTop ? spaceSprites[11] : spaceSprites[sprNum];
        
        sprNum = UnityEngine.Random.Range(12,20);
        if (sprNum == 12)
        {
            sprNum = 4;
        }
        // Tiles 3 and 5 share the variant drawn just above, so when both are fill they show the
        // same sprite.
        _tiles[3].sprite = isRight ? spaceSprites[sprNum] : spaceSprites[3];
        _tiles[5].sprite = isTop ? spaceSprites[sprNum] : spaceSprites[5];
        
        sprNum = UnityEngine.Random.Range(12,20);
        if (sprNum == 12)
        {
            sprNum = 4;
        }
        _tiles[6].sprite = !isBottom && !isRight ? spaceSprites[6] : !isBottom ? spaceSprites[7] : !isRight ? spaceSprites[3] : !isLeftBottom ? spaceSprites[10] : spaceSprites[sprNum];
        
        sprNum = UnityEngine.Random.Range(12,20);
        if (sprNum == 12)
        {
            sprNum = 4;
        }
        _tiles[7].sprite = isBottom ? spaceSprites[sprNum] : spaceSprites[7];
        
        sprNum = UnityEngine.Random.Range(12,20);
        if (sprNum == 12)
        {
            sprNum = 4;
        }
        _tiles[8].sprite = !isBottom && !isTop ? spaceSprites[8] : !isBottom ? spaceSprites[7] : !isTop ? spaceSprites[5] : !isRightBottom ? spaceSprites[9] : spaceSprites[sprNum];
    }

    /// <summary>
    /// Bit 1 enables tile 1, bit 2 tile 5, bit 4 tile 7 and bit 8 tile 3, each with its own
    /// Elements sprite. Example: stash 5 shows tiles 1 and 7. Stash 0 leaves every tile off, and
    /// bits above 8 are ignored.
    /// </summary>
    public void SetupStash(int stash)
    {
        Setup();
        if (stash == 0)
            return;
        if ((stash & 1) != 0)
        {
            _tiles[1].enabled = true;
            _tiles[1].sprite = M3Storage.Storage.Elements[26];
            _tiles[1].SetNativeSize();
        }
        if ((stash & 2) != 0)
        {
            _tiles[5].enabled = true;
            _tiles[5].sprite = M3Storage.Storage.Elements[28];
            _tiles[5].SetNativeSize();
        }
        if ((stash & 4) != 0)
        {
            _tiles[7].enabled = true;
            _tiles[7].sprite = M3Storage.Storage.Elements[27];
            _tiles[7].SetNativeSize();
        }
        if ((stash & 8) != 0)
        {
            _tiles[3].enabled = true;
            _tiles[3].sprite = M3Storage.Storage.Elements[29];
            _tiles[3].SetNativeSize();
        }
    }

    /// <summary>
    /// Tile 4 starts at scale 0.1 and is tweened toward 0.9; the zero wait step then switches the
    /// cell's content to honey and resets the native size.
    /// </summary>
    public void ShowGrowHoney(M3BkgCell cell)
    {
        Setup();
        _tiles[4].enabled = true;
        _tiles[4].sprite = M3Storage.Storage.Elements[41];
        _tiles[4].SetNativeSize();
        _tiles[4].transform.localScale = new Vector3(0.1f,0.1f,0.1f);
        // This sequence is not stored in _honeyTween, so SetupDirth cannot stop it.
        new TweenSequence().Add(new TweenScale(0.25f,_tiles[4].transform,0.9f))
            .Add(new TweenWait(0, x =>
            {
                cell.UpdateContent(Elements.Honey);
                _tiles[4].SetNativeSize();
            }));
    }

    /// <summary>
    /// Tile 4 starts at scale 0.9 and is tweened toward 0.1; the sequence is kept in _honeyTween so
    /// that SetupDirth can stop it before its callback runs.
    /// </summary>
    public void ShowDestroyHoney()
    {
        Setup();
        _tiles[4].enabled = true;
        _tiles[4].sprite = M3Storage.Storage.Elements[41];
        _tiles[4].SetNativeSize();
        _tiles[4].transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        _honeyTween = new TweenSequence().Add(new TweenScale(0.25f, _tiles[4].transform, 0.1f))
            .Add(new TweenWait(0, x =>
            {
                // The callback hides the whole object and clears the field, so a later SetupDirth
                // does not try to stop a finished sequence.
                _tiles[4].SetNativeSize();
                Visible = false;
                _honeyTween = null;
            }));
    }
}
