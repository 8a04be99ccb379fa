/*
 * Seed picker shown over a soil plot. Setup lists cultivated resources sorted by required level
 * and fills six seed buttons. The first plant above the user's level shows a lock, and every later
 * button is hidden. Dragging a seed button raises OnStartSeed with its plant. Each physics tick
 * the node follows the soil's world position, and while it is on screen it asks FarmContext to
 * adjust its bounds rect. Drag and tap can be switched on and off separately.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

  
    internal class SoilNode : ExtMonoBeh
    {
        private RectTransform _self;
        private RectTransform _rectBounds;
        /// <summary>
        /// Six slots, matched to children btn_seed0 to btn_seed5.
        /// </summary>
        private readonly SeedItem[] _btns = new SeedItem[6];
        public UnityEngine.Events.UnityAction<DbResParam> OnStartSeed;

        public Soil View { get; private set; }

        private void Awake()
        {
            _self = GetComponent<RectTransform>();
            _rectBounds = GetChild<Image>("bounds").rectTransform;

            for (int i = 0; i < _btns.Length; i++)
            {
                _btns[i] = GetChild<SeedItem>("btn_seed" + i);
                SeedItem itemBtn = _btns[i];
                itemBtn.OnDrag += OnDragSeed;
            }
        }
        
        private void OnDragSeed(SeedItem item)
        {
            Debug.Log("drag := " + (item.Plant != null ? item.Plant.Id : "null"));
            if (item.Plant != null)
            {
                // OnStartSeed is invoked directly, so a subscriber must be attached before a drag
                // starts.
                OnStartSeed(item.Plant);
            }
        }

        public void Setup(Soil view)
        {
            View = view;
            var plants = DataStorage.Resources.Values.Where(x => x.Options.Cultivated).ToList();
            // Ascending by NeedLevel, so lower-level plants fill the first slots. List.Sort is
            // unstable, so plants with equal levels may come in any order.
            plants.Sort((f1, f2) =>
            {
                return f1.Required.NeedLevel.CompareTo(f2.Required.NeedLevel);
            });

            var column = 0;
            var gotLockRes = false;
            for (int i = column; i < _btns.Length; i++)
            {
                _btns[i].Setup(plants.Count > i ? plants[i] : null);
                // Example: levels {1,3,5,8} with user level 4. Slots 0 and 1 stay normal, slot 2
                // (level 5) is locked, and slots 3–5 are hidden. Slots 4 and 5 also got null
                // plants.
                if (plants.Count > i && plants[i].Required.NeedLevel > DataStorage.User.Level && !gotLockRes)
                {
                    _btns[i].ShowLock();
                    gotLockRes = true;
                }
                else if (gotLockRes)
                {
                    _btns[i].HideItem();
                }
            }
            // Positions the node at once rather than waiting for the next tick.
            FixedUpdate();
        }

        public DbResParam GetPlant(int idx)
        {
            return _btns[idx].Plant;
        }

        private void FixedUpdate()
        {
            var visible = Helper.MoveGuiToWorld(_self, View.Position);
            if (visible)
            {
                ((FarmContext)ScreenManager.CurManager).AdjustRect(_rectBounds);
            }
        }

        public void SetDragEnable(bool val)
        {
            // The slots are filled in Awake; before that, the toggles do nothing.
            if (_btns[0] == null)
                return;
            
            for (var i = 0; i < _btns.Length; i++)
            {
                if (!val)
                {
                    // Assignment replaces any handler with OnDragSeed or with nothing. DragEnable
                    // checks slot 0 only.
                    _btns[i].OnDrag = null;
                }
                else
                {
                    _btns[i].OnDrag = OnDragSeed;
                }
            }
        }

        public bool DragEnable
        {
            get
            {
                return _btns[0] != null && _btns[0].OnDrag != null;
            }
        }

        public void SetTapEnable(bool val)
        {
            if (_btns[0] == null)
                return;

            for (var i = 0; i < _btns.Length; i++)
            {
                _btns[i].GetComponent<Button>().interactable = val;
            }
        }

        public bool TapEnable
        {
            get
            {
                // Like DragEnable, this reflects slot 0 only.
                return _btns[0] != null && _btns[0].GetComponent<Button>().interactable;
            }
        }
    }
