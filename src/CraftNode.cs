/*
 * Shows the craft panel of one building: five recipe buttons, a pool of queue slots and four
 * recipe popups. Setup binds the building and calls Refresh, which rebuilds the slots from
 * DataStorage.User.Crafts filtered by the building id. Every change to crafts, resources or slots
 * saves the game and calls Refresh again. A recipe is queued by pressing its button and releasing
 * it (RunCraft) or by dragging a clone onto an empty slot (DragRunCraft). Both paths end in
 * CreateNewCraft, which pays the recipe and starts the new timer after the building's last craft.
 * Update polls the mouse button, moves the drag clone and refreshes when the running craft
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using utils;
using Lang = utils.Lang;

internal class CraftNode : ExtMonoBeh
{
    /// <summary>
    /// Slot views in display order. Index 0 is always _curSlot because Refresh adds it first, then
    /// adds up to eight clones.
    /// </summary>
    private readonly List<CraftItem> _pool = new List<CraftItem>();
    /// <summary>
    /// Recipe buttons, bound by Refresh to the building's recipes in ascending order of required
    /// level.
    /// </summary>
    private readonly SeedItem[] _craftItems = new SeedItem[5];
    private GameObject _slotsPack0;
    private GameObject _slotsPack1;
    private CraftItem _curSlot;
    private CraftItem _sample0;
    private CraftItem _sample1;
    /// <summary>
    /// Clone that follows the cursor while a recipe is dragged. It is non-null only between the
    /// start of the drag and the mouse release.
    /// </summary>
    private SeedItem _drag;
    /// <summary>
    /// Recipe button being held down; when the mouse is released its recipe is queued through
    /// RunCraft.
    /// </summary>
    private SeedItem _press;
    [SerializeField]
    private RecipePopup _left;
    [SerializeField]
    private RecipePopup _right;
    [SerializeField]
    private RecipePopup _top;
    [SerializeField]
    private RecipePopup _down;
    private Text _name;
    private RectTransform _queue;
    private RectTransform _self;
    private int _recipeDir = -1;
    private DbMapObjAvatar _avatar;
    /// <summary>
    /// This building's crafts as ordered by Refresh, unfinished ones first. RunCraft compares its
    /// count against the slot limit.
    /// </summary>
    private List<UserCraft> _crafts;
    /// <summary>
    /// Cleared when a craft started by dragging cannot be paid, so no further slots are tried until
    /// the next drag.
    /// </summary>
    private bool _isDraged;
    private bool _isTutorial;

    /// <summary>
    /// Undoes the subscription that Setup makes to CameraZoom.OnDrag.
    /// </summary>
    private void OnDisable()
    {
        if (View != null)
        {
            View.StopCraftSound();
        }

        if (CameraZoom.Instance != null)
        {
            CameraZoom.Instance.OnDrag -= OnCameraDrag;
        }
    }

    private void Awake()
    {
        _self = GetComponent<RectTransform>();
        _slotsPack0 = GetChild<GridLayoutGroup>("grid0").gameObject;
        _slotsPack1 = GetChild<GridLayoutGroup>("grid1").gameObject;
        _name = GetChild<Text>("txt_building_name");
        for (var i = 0; i < _craftItems.Length; i++)
        {
            _craftItems[i] = GetChild<SeedItem>("btn_craft" + i);
            _craftItems[i].OnDrag += OnStartDragRes;
            _craftItems[i].OnPress += OnPressRes;
        }

        _curSlot = GetChild<CraftItem>("item_current");
        _sample0 = GetChild<CraftItem>("item0");
        _sample1 = GetChild<CraftItem>("item1");
        _curSlot.OnSpeedUp += OnSpeedUpCraft;
        _queue = GetChild<Image>("fon").rectTransform;
    }

    public Craft View { get; private set; }

    /// <summary>
    /// Finishes the current craft for diamonds. Timers hold absolute end timestamps, so subtracting
    /// the current craft's remaining time from every craft of this building moves the whole queue
    /// forward. Example: now is 1000, the current craft ends at 1100 and the next at 1160; both
    /// move by 100, to 1000 and 1060. Tutorial mode makes the cost zero. If the balance is too low,
    /// the bank screen opens instead.
    /// </summary>
    private void OnSpeedUpCraft()
    {
        if (_curSlot.Craft != null)
        {
            long startTime = _curSlot.Craft.Timer;
            long time = startTime - Helper.TimeStamp;
            var cost = _isTutorial ? 0 : DataStorage.Constants.TimerCost.GetVal((int)time);
            var res = DataStorage.User.GetRes("diamond");
            if (res.Val >= cost)
            {
                foreach (var craft in _crafts)
                {
                    craft.Timer -= time;
                }

                DataStorage.User.PayRes("diamond", cost);
                DataStorage.User.SaveGame();
                Refresh();
                theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelSpeedUpCraft.Get(startTime, cost, _curSlot.Craft.Model.Id));
            }
            else
            {
                ScreenManager.CurManager.SwitchScreen("bank real");
            }
        }
    }

    /// <summary>
    /// Hides the panel whenever the camera is dragged.
    /// </summary>
    private void OnCameraDrag()
    {
        Visible = false;
    }

    private void OnStartDragRes(SeedItem item)
    {
        if (item.Plant != null && _drag == null)
        {
            // The dragged object is a clone, so the recipe button stays in place in the grid.
            _drag = item.Clone();
            _drag.Setup(item.Plant);
            _recipeDir = 0;
            UpdateInformationRecipePopup(item.Plant);
            _isDraged = true;
        }
    }

    private void OnPressRes(SeedItem item)
    {
        if (item.Plant != null && _press == null)
        {
            _press = item;
            _recipeDir = 0;
            UpdateInformationRecipePopup(item.Plant, true);
        }
    }

    /// <summary>
    /// Calls LateUpdate directly so the panel sits over the building before its first frame.
    /// </summary>
    public void Setup(Craft view)
    {
        View = view;
        _avatar = View.Avatar;
        Refresh();
        LateUpdate();
        CameraZoom.Instance.OnDrag += OnCameraDrag;
    }

    public void UpdateInformationRecipePopup(DbResParam item, bool firstInitVisible = false)
    {
        _left.Setup(item);
        _right.Setup(item);
        _top.Setup(item);
        _down.Setup(item);
        if (firstInitVisible)
        {
            _left.Visible = true;
            _right.Visible = true;
            _top.Visible = true;
            _down.Visible = true;
        }
    }

    private void Refresh()
    {
        UpdateDrag();

        _name.text = Lang.Get(_avatar.Model.Localized.Name);
        // Fills the pool only once: _curSlot plus four clones of the sample makes five slots. The
        // sample is made visible so the clones are visible, then hidden again.
        if (_pool.Count < 5)
        {
            OnCreateSlot(_curSlot);

            _sample0.Visible = true;
            for (var i = 0; i < 4; i++)
            {
                OnCreateSlot(_sample0.Clone<CraftItem>());
            }

            _sample0.Visible = false;
        }

        var slotsCount = 5;
        // Buildings with fewer than four slots hide the second grid. Otherwise four clones of
        // _sample1 bring the pool to nine.
        if (_avatar.Slots < 4)
        {
            _slotsPack1.SetActive(false);
        }
        else
        {
            if (_pool.Count < 9)
            {
                _sample1.Visible = true;
                for (var i = 0; i < 4; i++)
                {
                    OnCreateSlot(_sample1.Clone<CraftItem>());
                }

                _sample1.Visible = false;
            }

            _slotsPack1.SetActive(true);
            slotsCount += 4;
        }

        var lstItems = new List<DbResParam>();
        foreach (var n in _avatar.Model.Craft.Items)
        {
            lstItems.Add(DataStorage.Resources[n]);
        }

        // Sorting by required level lets the loop lock the first recipe above the player's level
        // and hide all later ones. Example: levels 1, 3, 5 and 7 at player level 4 show two
        // recipes, lock the third and hide the fourth. The fifth button has no recipe, so it is
        // hidden.
        lstItems.Sort((f1, f2) => { return f1.Required.NeedLevel.CompareTo(f2.Required.NeedLevel); });
        var szOnLock = false;
        for (var i = 0; i < _craftItems.Length; i++)
        {
            var item = lstItems.Count > i ? lstItems[i] : null;
            _craftItems[i].Setup(item);
            if (item != null)
            {
                if (item.Required.NeedLevel > DataStorage.User.Level && !szOnLock)
                {
                    _craftItems[i].ShowLock();
                    szOnLock = true;
                }
                else if (szOnLock)
                {
                    _craftItems[i].HideItem();
                }
            }
            else
            {
                _craftItems[i].HideItem();
            }
        }

        // Moves unfinished crafts ahead of finished ones, and each group keeps its order. Slot 0
        // then shows the craft that is running, and finished results sit at the end.
        _crafts = DataStorage.User.Crafts.Where(x => x.Avatar == _avatar.Id).ToList();
        var luk = _crafts.FindAll(g => g.Timer <= Helper.TimeStamp);
        _crafts.RemoveAll(g => g.Timer <= Helper.TimeStamp);
        _crafts.AddRange(luk);

        for (var i = 0; i < _pool.Count; i++)
        {
            // Slots the building owns show a craft or stay empty. The rest show the price of the
            // next slot, indexed by the purchases made beyond the free slots.
            if (i < _avatar.Slots)
            {
                _pool[i].Setup(_crafts.Count > i ? _crafts[i] : null, DbRes.EmptyDbRes);
            }
            else
            {
                _pool[i].Setup(null, _avatar.Model.Craft.GetPriceFor(_avatar.Slots - _avatar.Model.Craft.FreeSlotsCount));
            }
        }
    }

    private void OnCreateSlot(CraftItem item)
    {
        _pool.Add(item);
        item.OnClick += OnClickSlot;
    }

    /// <summary>
    /// Collecting a finished craft grants one unit of its resource, removes the craft, saves, plays
    /// the fly-to-storage effect and refreshes. Nothing happens when StorageOverflowWnd.ShowForRes
    /// returns true. Clicking an empty slot that can be bought starts a purchase.
    /// </summary>
    private void OnClickSlot(CraftItem item)
    {
        if (item.Craft != null)
        {
            if (item.Craft.Timer < Helper.TimeStamp)
            {
                if (!StorageOverflowWnd.ShowForRes(item.Craft.Model))
                {
                    theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelCompleteCraft.Get(item.Craft.Model.Id));
                    DataStorage.User.GainReward(item.Craft.Model.Id, 1);
                    DataStorage.User.Crafts.Remove(item.Craft);
                    DataStorage.User.SaveGame();
                    SendObjectFly(item);
                    Refresh();
                }
            }
        }
        else if (item.CanBuy)
        {
            BuySlot();
        }
    }

    /// <summary>
    /// Flies the slot's icon to the storage popup. When the image arrives, the popup shows the
    /// resource icon and adds the item.
    /// </summary>
    private void SendObjectFly(CraftItem item)
    {
        var icon = item.Craft.Model.Graphics.Icon;
        var store = ExchangeManagerView.Get("StoragePopup");
        var storage = store != null ? store.GetComponent<StoragePopup>() : null;
        if (storage != null)
        {
            storage.ShowWindow();
        }

        theGame.TheGame.GetComponent<theGame.ManagerGameElementsForEffect>().Add(item.name, new theGame.GameElementInformation { ImagePtr = item.GetIcon() });
        EffectScene.Instance.CreateImage(item.name, "storage",
            delegate (GameObject GameObject)
            {
                if (storage != null)
                {
                    storage.SetIcon(ResStorage.GetSprite(icon));
                    storage.AddInStorage();
                }
            });
    }

    /// <summary>
    /// Purchases are capped at nine slots. If a non-diamond resource is short, NotEnoughWnd opens
    /// with BuySlot as its retry callback; if diamonds are short, nothing happens here. A
    /// successful purchase raises the building's slot count, saves and refreshes.
    /// </summary>
    private void BuySlot()
    {
        var price = _avatar.Model.Craft.GetPriceFor(_avatar.Slots - _avatar.Model.Craft.FreeSlotsCount);
        if (_avatar.Slots < 9)
        {
            var res = DataStorage.User.GetRes(price.Id);
            if (res.Val < price.Val)
            {
                if (res.Id != "diamond")
                {
                    NotEnoughWnd.ShowForPrice(price, BuySlot, null);
                }
            }
            else
            {
                DataStorage.User.PayRes(price);
                _avatar.Slots++;
                SFX.SoundManager.PlaySoundClip(string.Empty, "slot_buy");
                DataStorage.User.SaveGame();
                Refresh();
                theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelBuyCraftSlot.Get(_avatar.Model.Id, _avatar.Id, price.Id, price.Val));
            }
        }
    }

    /// <summary>
    /// Releasing the left button ends a drag or a press. A drag only destroys its clone and saves,
    /// because its crafts were already created while it hovered over slots. A press queues its
    /// recipe through RunCraft. In both cases all four popups are hidden.
    /// </summary>
    private void Update()
    {
        View.RefreshSounds();

        if (Input.GetMouseButtonUp(0))
        {
            if (_drag != null || _press != null)
            {
                var res = _drag != null ? _drag.Plant : _press.Plant;
                _recipeDir = -1;
                if (_drag != null)
                {
                    DestroyImmediate(_drag.gameObject);
                    _drag = null;
                    _press = null;
                    _isDraged = false;
                    UpdateInformation();
                }
                else if (_press != null)
                {
                    _press = null;
                    RunCraft(res);
                }

                _left.Visible = false;
                _right.Visible = false;
                _top.Visible = false;
                _down.Visible = false;
            }
        }

        UpdateDrag();
        if (_drag != null)
        {
            UpdateDrawCraftItem();
        }

        // When the running craft's timer expires, Refresh reorders the list so the next craft
        // moves into slot 0.
        if (_curSlot.Craft != null)
        {
            if (_curSlot.Craft.Timer <= Helper.TimeStamp)
            {
                Refresh();
            }
        }
    }

    /// <summary>
    /// While dragging, the first empty, non-buyable slot under the cursor gets a new craft and
    /// shows it at once, without a Refresh. That slot is skipped after that, so moving onto another
    /// empty slot queues another craft. A failed payment clears _isDraged.
    /// </summary>
    private void UpdateDrawCraftItem()
    {
        if (!_isDraged)
        {
            return;
        }

        var res = _drag.Plant;
        for (var i = 0; i < _pool.Count; i++)
        {
            var craftItem = _pool[i];
            if (craftItem.Craft != null || craftItem.CanBuy)
            {
                continue;
            }

            if (RectTransformUtility.RectangleContainsScreenPoint(_pool[i].GetComponent<RectTransform>(), Input.mousePosition, Camera.main))
            {
                var craft = DragRunCraft(res);
                if (craft != null)
                {
                    _pool[i].Setup(craft, DbRes.EmptyDbRes);
                    UpdateInformationRecipePopup(res);
                }
                else
                {
                    _isDraged = false;
                }

                return;
            }
        }
    }

    /// <summary>
    /// Saves, then refreshes this panel and the building view.
    /// </summary>
    private void UpdateInformation()
    {
        DataStorage.User.SaveGame();
        Refresh();
        View.Refresh();
    }

    /// <summary>
    /// Returns silently when every owned slot is busy. If any ingredient is short, NotEnoughWnd
    /// gets a callback that calls RunCraft again.
    /// </summary>
    private void RunCraft(DbResParam res)
    {
        if (_crafts.Count >= _avatar.Slots)
        {
            return;
        }

        _recipeDir = -1;

        var flag = true;
        var count = res.Craft.Recipe.Count;
        for (var i = 0; i < count; i++)
        {
            var localItem = DataStorage.User.GetRes(res.Craft.Recipe[i].Id).Val;
            if (localItem < res.Craft.Recipe[i].Val)
            {
                flag = false;
                break;
            }
        }

        if (!flag)
        {
            NotEnoughWnd.ShowForPrice(res.Craft.Recipe, delegate { RunCraft(res); }, null);
        }
        else
        {
            if (_crafts.Count < _avatar.Slots)
            {
                CreateNewCraft(res);
                UpdateInformation();
            }
        }
    }

    /// <summary>
    /// Pays every ingredient, then sets the timer to run after the latest end time among this
    /// building's crafts, or after now if no craft ends later. Example: now is 1000, the latest
    /// craft ends at 1300 and the recipe time after the VIP adjustment is 60, so Timer is 1360.
    /// </summary>
    private UserCraft CreateNewCraft(DbResParam res)
    {
        foreach (var item in res.Craft.Recipe)
        {
            DataStorage.User.PayRes(item);
        }

        theGame.TheGame.GetComponent<GuiScene>().Refresh();
        var min = Helper.TimeStamp;
        foreach (var craft in DataStorage.User.Crafts)
        {
            if (craft.Avatar == _avatar.Id && min < craft.Timer)
            {
                min = craft.Timer;
            }
        }

        var uc = new UserCraft
        {
            Model = res,
            Avatar = _avatar.Id,
            Timer = min + DataStorage.User.AddVipToTime(res.Craft.Time, true)
        };
        theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelAddCraft.Get(res.Id));
        DataStorage.User.Crafts.Add(uc);
        return uc;
    }

    /// <summary>
    /// Uses the same ingredient check as RunCraft but returns the new craft, or null after showing
    /// NotEnoughWnd. It does not compare against the slot count itself.
    /// </summary>
    public UserCraft DragRunCraft(DbResParam res)
    {
        var flag = true;
        var count = res.Craft.Recipe.Count;
        for (var i = 0; i < count; i++)
        {
            var localItem = DataStorage.User.GetRes(res.Craft.Recipe[i].Id).Val;
            if (localItem < res.Craft.Recipe[i].Val)
            {
                flag = false;
                break;
            }
        }

        if (!flag)
        {
            NotEnoughWnd.ShowForPrice(res.Craft.Recipe, delegate { RunCraft(res); }, null);
            return null;
        }

        return CreateNewCraft(res);
    }

    /// <summary>
    /// Keeps the panel over the building's world position. When the panel is on screen, the farm
    /// screen adjusts the "bounds" rect.
    /// </summary>
    private void LateUpdate()
    {
        var isinside = Helper.MoveGuiToWorld(_self, View.Position);
        if (isinside)
        {
            RectTransform bounds = GetChild<Image>("bounds").rectTransform;
            ((FarmContext)ScreenManager.CurManager).AdjustRect(bounds);
        }
    }

    /// <summary>
    /// Moves the drag clone to the mouse and shows only the left popup, placed at the dragged or
    /// pressed item. Vector3.zero means "no item", so the press position is used only when there is
    /// no drag.
    /// </summary>
    private void UpdateDrag()
    {
        if (_drag != null || _press != null)
        {
            if (_drag != null)
            {
                Helper.MoveGuiToMouse(_drag.GetComponent<RectTransform>());
            }

            var dragPos = _drag != null ? _drag.transform.position : Vector3.zero;
            var pressPos = _press != null ? _press.transform.position : Vector3.zero;
            var pos = dragPos != Vector3.zero ? dragPos : pressPos;
            var dir = Camera.main.WorldToViewportPoint(pos);
            _left.Visible = true;
            _right.Visible = false;
            _down.Visible = false;
            _top.Visible = false; 
            _left.Pos = pos;
        }
    }

    /// <summary>
    /// With dragging off, recipe buttons answer clicks by showing the popups as a press does. With
    /// it on, the drag and press handlers are restored and the click handler is cleared.
    /// </summary>
    public void SetDragEnable(bool val)
    {
        for (var i = 0; i < _craftItems.Length; i++)
        {
            if (_craftItems[i] == null)
            {
                continue;
            }

            if (!val)
            {
                _craftItems[i].OnDrag = null;
                _craftItems[i].OnPress = null;
                _craftItems[i].OnClick += OnPressRes;
            }
            else
            {
                _craftItems[i].OnDrag = OnStartDragRes;
                _craftItems[i].OnPress += OnPressRes;
                _craftItems[i].OnClick = null;
            }
        }
    }

    /// <summary>
    /// Also passes the mode to the current slot. OnSpeedUpCraft reads the flag and makes speed-ups
    /// free in tutorial mode.
    /// </summary>
    public void SetTutorialMode(bool val)
    {
        _isTutorial = val;
        if (_curSlot != null)
        {
            _curSlot.SetTutorialMode(val);
        }
    }

    public bool IsTutorial
    {
        get { return _isTutorial; }
    }
}
