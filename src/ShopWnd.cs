/*
 * Shop carousel for map objects. SetCategory selects the map objects whose store category matches
 * the chosen tab and sorts them. It places pooled items in a row spaced by the offset between the
 * two sample items, with the first item at the centre sample's position. Update lets the user drag
 * the row sideways and otherwise eases the nearest item back to that centre, setting each item's
 * ScrollPos from its distance to it. Buying closes the shop to the farm screen and puts the new
 * object on the farm grid as the object being moved.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

internal class ShopWnd : GuiScreen
{
    private readonly Image[] _tabs = new Image[2];
    private readonly List<ShopItem> _pool = new List<ShopItem>();
    private ShopItem _sample;
    private ShopItem _sample2;
    private TouchCatcher _touch;
    private ShopCategory _curCategory;
    private bool _drag;
    private Vector3 _lastMousePos;

    protected override void OnStart()
    {
        base.OnStart();
        _tabs[0] = GetChild<Image>("tab_pic0");
        _tabs[1] = GetChild<Image>("tab_pic1");
        _sample = GetChild<ShopItem>("item");
        _sample2 = GetChild<ShopItem>("item_small");
        _touch = GetChild<TouchCatcher>("mask");
    }

    public override void OnShow()
    {
        base.OnShow();
        SetCategory(ShopCategory.Factories);
        _sample2.Visible = false;
    }

    private void SetCategory(ShopCategory cat)
    {
        _curCategory = cat;
        // Tab images are shown by index, so ShopCategory values serve as indexes into _tabs.
        for (var i = 0; i < _tabs.Length; i++)
        {
            if (_tabs[i] != null)
                _tabs[i].gameObject.SetActive(i == (int) _curCategory);
        }

        var add = _sample2.transform.localPosition - _sample.transform.localPosition;
        var mapObjs = DataStorage.MapObjs.Values.Where(x => x.Store != null && x.Store.Category == _curCategory).ToList();
        Helper.ResizePool(_pool, _sample, mapObjs.Count, OnCreateLot);


        mapObjs.Sort(CompareParams);

        for (var i = 0; i < mapObjs.Count; i++)
        {
            _pool[i].Setup(mapObjs[i]);
            _pool[i].Pos = _sample.Pos + add*i;
            // Only the first item starts centred with ScrollPos 1; the rest start at 0.
            _pool[i].ScrollPos = (i > 0 ? 0 : 1);
        }
    }

    int CompareParams(DbMapObj mapObj0, DbMapObj mapObj1)
    {
        // Items above the player's level, or whose store limit at that level is already reached, sort
        // after the others.
        var com0 = (mapObj0.Required.NeedLevel > DataStorage.User.Level || mapObj0.Store.GetLimit(DataStorage.User.Level) <= DataStorage.User.CountMapObjects(mapObj0));
        var com1 = (mapObj1.Required.NeedLevel > DataStorage.User.Level || mapObj1.Store.GetLimit(DataStorage.User.Level) <= DataStorage.User.CountMapObjects(mapObj1));

        // Unavailable items go last. Next, higher Priority comes first: 5 against 3 returns -2, so
        // 5 leads. Last, a lower required level comes first.
        if (com0 != com1) return com0 ? 1 : -1;
        if (mapObj0.Store.Priority != mapObj1.Store.Priority) return mapObj1.Store.Priority - mapObj0.Store.Priority;
        return mapObj0.Required.NeedLevel - mapObj1.Required.NeedLevel;
	}

    private void OnCreateLot(ShopItem item)
    {
        item.OnBuy += OnBuy;
    }

    private void OnBuy(ShopItem item)
    {
        Manager.MoveScreenBack("farm");
        BuyThing(item.Model);
    }

    public static void BuyThing(DbMapObj thing)
    {
        // Nothing happens once the player owns as many of this object as the store limit for their
        // level allows.
        if (DataStorage.User.CountMapObjects(thing) < thing.Store.GetLimit(DataStorage.User.Level))
        {
            var farmWnd = ScreenManager.CurManager.GetScreen<FarmWnd>();
            if (farmWnd != null)
                farmWnd.CancelObjectMove();
            else
                Debug.Log("ShopWnd > cant get reference to _farmwnd for propper position reset!");

            // The new object becomes the farm's moved object under the id "__shop_buy", placed at
            // the location the grid finds for it. Crafting objects start with their model's free
            // slot count.
            FarmContext.MoveObj = new DbMapObjAvatar {Id = "__shop_buy", Model = thing, Pos = FarmContext.Grid.FoundLocForMapObj(thing)};
            if (FarmContext.MoveObj.Model.Craft != null)
                FarmContext.MoveObj.Slots = FarmContext.MoveObj.Model.Craft.FreeSlotsCount;

			FarmContext.Grid.AddMapObj(FarmContext.MoveObj);
		}
    }
    

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn.StartsWith("btn_tab"))
        {
            // The button name is run through Parse with -1 and cast to ShopCategory to pick the
            // tab.
            SetCategory((ShopCategory)btn.Parse(-1));
            gameObject.PlaySound(string.Empty, "popup_select");
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }

    private void Update()
    {
        // A drag starts only on the frame the button goes down over the touch catcher, and it ends
        // whenever the button is not held.
        if (Input.GetMouseButtonDown(0) && _touch.IsDown())
        {
            _drag = true;
            _lastMousePos = Input.mousePosition;
        }

        if (!Input.GetMouseButton(0))
        {
            _drag = false;
        }

        if (_drag)
        {
            // The row moves horizontally only, at twice the pointer movement.
            var delta = 2 * (Input.mousePosition - _lastMousePos);
            delta.y = delta.z = 0;
            var len = _sample2.Pos.x - _sample.Pos.x;
            var bf = true;

            for (var i = 0; i < _pool.Count; i++)
            {
                _pool[i].Pos += delta;
                var d = Mathf.Abs(_pool[i].Pos.x - _sample.Pos.x) / len;
                // ScrollPos falls linearly from 1 at the centre to 0 one item spacing away. For
                // example, a spacing of 200 and an item 50 off centre give 0.75.
                _pool[i].ScrollPos = d < 1 ? 1 - d : 0;
                bf = bf && Helper.IsEqual(_pool[i].ScrollPos, 0, 0.001f);
            }

            // If the step would leave every item at least one spacing from the centre, it is
            // undone, so a step that leaves no item near the centre is rejected.
            if (bf)
            {
                for (var i = 0; i < _pool.Count; i++)
                {
                    _pool[i].Pos -= delta;
                    var d = Mathf.Abs(_pool[i].Pos.x - _sample.Pos.x) / len;
                    _pool[i].ScrollPos = d < 1 ? 1 - d : 0;
                }
            }

            _lastMousePos = Input.mousePosition;
        }
        else
        {
            var closer = _pool[0].Pos - _sample.Pos;
            for (var i = 0; i < _pool.Count; i++)
            {
                var dist = _pool[i].Pos.x - _sample.Pos.x;
                if (Mathf.Abs(dist) < Mathf.Abs(closer.x))
                    closer.x = dist;
            }

            // Moves toward the nearest item by a frame-rate-scaled share of the remaining gap,
            // about 12% per frame at 60 fps.
            closer.x = Mathf.Lerp(0, closer.x, 7*Time.deltaTime);
            var pos = new Vector3(closer.x, 0, 0);
            var len = _sample2.Pos.x - _sample.Pos.x;
            for (var i = 0; i < _pool.Count; i++)
            {
                _pool[i].Pos -= pos;
                var d = Mathf.Abs(_pool[i].Pos.x - _sample.Pos.x) / len;
                _pool[i].ScrollPos = d < 1 ? 1 - d : 0;
            }
        }

    }

    public ShopItem GetCurItem()
    {
        // No item counts as current while dragging. Otherwise it is the item at ScrollPos 1 within
        // 0.001, falling back to the first item.
        if (_drag)
            return null;

        for (var i = 0; i < _pool.Count; i++)
        {
            if (Helper.IsEqual(_pool[i].ScrollPos, 1f, 0.001f))
                return _pool[i];
        }

        return _pool[0];
    }

    public Transform GetItem(int idx)
    {
        return _pool[idx].transform;
    }
}
