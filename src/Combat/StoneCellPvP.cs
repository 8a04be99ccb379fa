/*
 * Drives one cell of a match-3 board in a networked PvP match. It stores the cell's content in
 * layers: _l0 for chain or ice, _l1 for the stone, _l2 for bush, space or water, _l5 for editor
 * markers, plus a stash bit mask. It also draws that content and animates drops, swaps, explosions
 * and destruction. DoDestroy, Collect, DropTo, Spawn and ChangeColor look up the combat component:
 * a host sends the action and applies it, a game without a combat component applies it alone, and
 * any other role applies nothing until ApplySyncActions replays the received model through the
 * matching private *PvP method. Swap and DoDestroyBomb instead send whenever a combat component
 * exists and always apply locally. FixedUpdate advances the destroy iterator, ages bomb selection
 * and walks the stone along its waypoints, and cells act on each other through the eight-entry
 * Neighbours array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Spine.Unity;
using utils;
using CmdNet;

namespace Combat
{
    /// <summary>
    /// Awake finds its images by child name, so the prefab needs children named hidden, ground,
    /// ext_ground, stone, top, special and editor, and _chain must be assigned before Setup runs.
    /// </summary>
    public class StoneCellPvP : ExtMonoBeh
    {
        public int PositionIndex { get; set; }

        /// <summary>
        /// Both events are invoked without a null check, so they must be assigned before any
        /// destroy, collect or bush removal. In ProcessDestroy, OnPreDestroy fires before the
        /// shrink tween and OnDestroy after it, while chain, ice and bush removal fire both at
        /// once.
        /// </summary>
        public UnityAction<StoneCellPvP, Elements> OnDestroy;
        public UnityAction<StoneCellPvP, Elements> OnPreDestroy;
        /// <summary>
        /// Called once for each cell at the end of SwapPvP's 0.2 s return tween, after that cell's
        /// Color has been restored from _l1.
        /// </summary>
        public UnityAction<StoneCellPvP> OnSwap;

        /// <summary>
        /// Supplies the effect object that PlayChipFx and FlyToBomb place at the cell, show, and
        /// hide again on a timer.
        /// </summary>
        public Func<JemEffects> GetEffect;

        /// <summary>
        /// SetupFly lifts the cell by half of this offset before the fly starts.
        /// </summary>
        public static Vector3 Up = new Vector3(0.0f, 0.25f, -1.0f);
        public static Vector3 Right = new Vector3(0.5f, 0.0f, 0.0f);

        /// <summary>
        /// Index 0 is east, 2 south, 4 west and 6 north, as GetWaterNeighbor maps them, and the odd
        /// indices are the diagonals between them. Many methods index every slot without checks, so
        /// all eight entries must be filled.
        /// </summary>
        public StoneCellPvP[] Neighbours = new StoneCellPvP[8];

        /// <summary>
        /// Reused for the statue sprite, both when PlaceStatue pairs two bushes and when SetupFly
        /// shows a flying statue.
        /// </summary>
        private Image _hidden;

        private Image _ground;
        private TiledStone _extGround;
        private Image _stone;
        private Image _top;
        private Image _special;
        private Image _editor;

        private GameObject _usin;
        private SkeletonAnimation _spine;
        private Animation _anims;

        [SerializeField] private Elements _l0;
        [SerializeField] private Elements _l1;
        [SerializeField] private Elements _l2;
        [SerializeField] private Elements _l5;
        /// <summary>
        /// Bit mask read by HaveStash. _color keeps _l1 only while that value is between 1 and 5
        /// (see Color).
        /// </summary>
        [SerializeField] private int _stash;
        [SerializeField] private int _color;
        [SerializeField] private GameObject _chain;

        /// <summary>
        /// Set by DropToPvP on the source cell while its stone leaves, so CanMove and
        /// ApplyExplosion ignore the cell until the delayed clear runs.
        /// </summary>
        private bool _markedEmpty;
        /// <summary>
        /// True while the stone is displaced by a drop, swap, teleport or fly. IsMoved also counts
        /// pending waypoints.
        /// </summary>
        private bool _moved;
        /// <summary>
        /// Set for stones that arrive by a river drop or DropFrom. It keeps CanMove false until
        /// FixedUpdate reaches the last waypoint.
        /// </summary>
        private bool _river;
        /// <summary>
        /// ProcessDestroy writes this content into _l1 when it finishes. DoDestroyPvP resets it to
        /// None, and CollectPvP then overrides it.
        /// </summary>
        private int _newL1;
        /// <summary>
        /// Marks a destroy that a collect started, so that ProcessDestroy notifies the four side
        /// neighbours.
        /// </summary>
        private bool _isCollect;
        private bool _isDestroy;
        /// <summary>
        /// True when the stone came from a random spawn or a StoneRandom cell. ChangeColor recolors
        /// only such stones.
        /// </summary>
        private bool _isRandom;

        private Transform _self;
        private Transform _selfStone;
        private JSONNode _data;
        private FlyRewardItem _fly;

        /// <summary>
        /// World-space waypoints that FixedUpdate walks through, front first. An empty list means
        /// the stone is at rest.
        /// </summary>
        private readonly List<Vector3> _path = new List<Vector3>();

        /// <summary>
        /// The bomb whose wave is pushing this stone now, with the coroutine and tween that carry
        /// the push. StopApplyExplosion clears all three.
        /// </summary>
        private StoneCellPvP _explosion;
        private Coroutine _explosionApply;
        private TweenMoveTo _explosionMove;

        /// <summary>
        /// FixedUpdate steps this iterator by hand while _isDestroy is set. It reads the cleanup
        /// flag and start delay stored next to it.
        /// </summary>
        private IEnumerator _destroyIt;
        private bool _destroyCleanUp;
        private float _destroyDelay;

        private bool _teleporting;

        /// <summary>
        /// World units per second for path movement. At a 0.02 s fixed step a stone moves 0.3 units
        /// per FixedUpdate.
        /// </summary>
        const float StoneSpeed = 15.0f;

        private void Awake()
        {
            _hidden = GetChild<Image>("hidden");

            _ground = GetChild<Image>("ground");
            _extGround = GetChild<TiledStone>("ext_ground");
            _stone = GetChild<Image>("stone");
            _top = GetChild<Image>("top");
            _special = GetChild<Image>("special");
            _editor = GetChild<Image>("editor");

            // The cell counts as a hole until Setup has read its data.
            IsHole = true;

            _self = transform;
            _selfStone = _stone.transform;
            _anims = _stone.GetComponent<Animation>();
        }

        public void Clean()
        {
            // An empty node makes every layer None, so the cell becomes a hole named cell[0,0].
            Setup(new JSONNode(), false);
        }

        public JSONNode Data
        {
            get
            {
                return _data;
            }
        }

        public void SetColor(int color)
        {
            // The raw value goes into _l1. Color keeps it only when it is between 1 and 5 and
            // becomes 0 otherwise.
            _l1 = (Elements)color;
            Color = color;
            UpdateState();
            _stone.SetNativeSize();
        }

        /// <summary>
        /// Returns true only when all four layers, the color and the stone's local position match
        /// the model. PositionIndex and the path are not compared.
        /// </summary>
        public bool Check(pStoneModel model)
        {
            if (model.L0 != (int)_l0 ||
                model.L1 != (int)_l1 ||
                model.L2 != (int)_l2 ||
                model.L5 != (int)_l5 ||
                model.Color != Color ||
                model.Position.Get() != StonePos
            ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Snapshot for the network. The waypoint list is copied entry by entry into the model's
        /// Positions.
        /// </summary>
        public UnetStoneModel GetModel()
        {
            var tmp = new UnetStoneModel();
            tmp.L0 = (int)_l0;
            tmp.L1 = (int)_l1;
            tmp.L2 = (int)_l2;
            tmp.L5 = (int)_l5;
            tmp.Color = Color;
            tmp.Position = StonePos;
            tmp.PositionIndex = PositionIndex;
            foreach(var path in _path) {
                tmp.Positions.Add(path);
            }
            return tmp;
        }

        /// <summary>
        /// The received Color lasts only until UpdateColor derives it again from _l1, so a
        /// non-stone _l1 always ends with Color 0.
        /// </summary>
        public void SetModel(UnetStoneModel stone, bool first = true)
        {
            _l0 = (Elements)stone.L0;
            _l1 = (Elements)stone.L1;
            _l2 = (Elements)stone.L2;
            _l5 = (Elements)stone.L5;
            Color = stone.Color;
            PositionIndex = stone.PositionIndex;
            StonePos = stone.Position;
            _path.Clear();
            foreach(var path in stone.Positions) {
                _path.Add(path);
            }
            UpdateColor();
            UpdateState();
        }

        public List<Vector3> GetPath() {
            return _path;
        }

        /// <summary>
        /// Rebuilds the cell from level data. It resets the stone transform, drops statue links,
        /// reads each layer with None as default, and renames the GameObject from x and y.
        /// </summary>
        public void Setup(JSONNode data, bool edt)
        {
            _selfStone.localPosition = Vector3.zero;
            _selfStone.localRotation = Quaternion.identity;
            _selfStone.localScale = Vector3.one;

            _data = data;

            _hidden.enabled = false;
            _statueHead = null;
            _statueTail = null;
            _chain.SetActive(false);

            _l0 = (Elements)data.GetInt("l0", (int)Elements.None);
            _l1 = (Elements)data.GetInt("l1", (int)Elements.None);
            _l2 = (Elements)data.GetInt("l2", (int)Elements.None);
            _stash = data.GetInt("stash", 0);
            _l5 = (Elements)data.GetInt("l5", (int)Elements.None);

            // Space wipes the top and stone layers, so a space cell never holds content. It is
            // still not a hole, because _l2 stays Space.
            if (_l2 == Elements.Space) {
                _l0 = Elements.None;
                _l1 = Elements.None;
            }

            // A hole has no content in _l0, _l1 or _l2. _l5 and _stash do not count.
            IsHole = (_l0 == Elements.None && _l1 == Elements.None && _l2 == Elements.None);

            // Outside the editor a StoneRandom becomes a stone in First..Fifth at once, while the
            // editor keeps the marker. Either way _isRandom records the origin for ChangeColor.
            if (_l1 == Elements.StoneRandom)
            {
                if (!edt) {
                    _l1 = (Elements)Helper.SyncRand((int)Elements.First, (int)Elements.Fifth + 1);
                }
                _isRandom = true;
            }
            else
            {
                _isRandom = false;
            }

            // For anything other than a plain stone the Color setter stores 0.
            Color = (int)_l1;

            UpdateState(edt);

            int x = data.GetInt("x", 0);
            int y = data.GetInt("y", 0);
            name = "cell[" + x + "," + y + "]";

            StopAnims();
        }

        /// <summary>
        /// Turns this cell into a display copy of content flying from one cell to a target. It pops
        /// in over 0.1 s and rises by half of Up over 0.3 s, then FlyRewardItem takes over. Bushes
        /// go to _l2, chain and ice to _l0, a statue uses the hidden image, and anything else
        /// becomes the stone.
        /// </summary>
        public void SetupFly(Elements content, StoneCellPvP from, Transform to)
        {
            _hidden.enabled = false;
            _statueHead = null;
            _statueTail = null;
            _chain.SetActive(false);

            _l0 = Elements.None;
            _l1 = Elements.None;
            _l2 = Elements.None;
            _stash = 0;

            if (content == Elements.Bush1Hp || content == Elements.Bush2Hp) {
                _l2 = content;
            }else if (content == Elements.Chain1Hp) {
                _l0 = content;
            }else if (content == Elements.Ice1Hp) {
                _l0 = content;
            }else if (content == Elements.Statue) {
                _hidden.sprite = M3Storage.Storage.Elements[19];
                _hidden.SetNativeSize();
                _hidden.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                _hidden.rectTransform.anchoredPosition = Vector3.zero;
                _hidden.rectTransform.localEulerAngles = new Vector3(0, 0, 0);
                _hidden.enabled = true;
                var c = _hidden.GetComponent<Canvas>();
                c.overrideSorting = true;
                c.sortingOrder = 5;
                _hidden.GetComponent<Animation>().Play("Dragon_2");
            }else {
                _l1 = content;
            }

            UpdateState();
            _stone.SetNativeSize();
            StopAnims();

            // The FlyRewardItem is added once and reused, so OnFlyAction is subscribed only one
            // time.
            if (_fly == null) {
                _fly = gameObject.AddComponent<FlyRewardItem>();
                _fly.OnAction += OnFlyAction;
            }

            // Board stones draw their spine at sorting order 1 (see UpdateState), so order 5 draws
            // the flying stone above them.
            if (_spine != null) {
                _spine.GetComponent<MeshRenderer>().sortingOrder = 5;
            }

            _selfStone.localScale = Vector3.zero;
            new TweenScale(0.1f, _selfStone, 1.0f).DoAlive();
            new TweenSequence()
            .Add(new TweenMoveTo(0.3f, _self, Pos + Up * 0.5f))
            .Add(new TweenWait(0.0f, delegate(GameObject arg) {
                _fly.Setup(from._self, to, 0, 1.0f);
            }));
        }

        /// <summary>
        /// When the fly finishes, all content is cleared and the cell is hidden 0.2 s later.
        /// </summary>
        private void OnFlyAction(int arg0, GameObject arg1)
        {
            _l0 = Elements.None;
            _l1 = Elements.None;
            _l2 = Elements.None;
            _stash = 0;
            _hidden.enabled = false;
            UpdateState();
            new TweenWait(0.2f, delegate(GameObject arg) {
                Visible = false;
            }).DoAlive();
        }

        /// <summary>
        /// A playable cell waiting for a stone. Holes and space cells are never empty, so Spawn
        /// fills neither and the drop and collect paths skip them.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return _l1 == Elements.None && !IsHole && !IsSpace;
            }
        }

        public bool IsMarkedEmpty
        {
            get
            {
                return _markedEmpty;
            }
        }

        public bool IsHole
        {
            get;
            private set;
        }

        public bool IsMoved
        {
            // Stays true while waypoints remain, even after _moved was cleared.
            get
            {
                return _moved || _path.Count > 0;
            }
        }

        public bool IsDestroyed
        {
            get
            {
                return _isDestroy;
            }
        }

        public bool IsCollect
        {
            get
            {
                return _isCollect;
            }
        }

        public Elements Stone
        {
            get
            {
                return _l1;
            }
        }

        public Elements Top
        {
            get
            {
                return _l0;
            }
        }

        public bool IsChain
        {
            get
            {
                return _l0 == Elements.Chain1Hp;
            }
        }

        public bool IsIce
        {
            get
            {
                return _l0 == Elements.Ice1Hp || _l0 == Elements.Ice2Hp;
            }
        }

        public bool IsRandom {
            get
            {
                return _isRandom;
            }
        }

        public bool IsBomb
        {
            get
            {
                return _l1 == Elements.SmallBomb || _l1 == Elements.BigBomb;
            }
        }

        public bool IsBush
        {
            get
            {
                return _l2 == Elements.Bush1Hp || _l2 == Elements.Bush2Hp;
            }
        }

        public bool IsBox
        {
            get
            {
                return _l1 == Elements.Box1Hp || _l1 == Elements.Box2Hp;
            }
        }

        public bool IsSpawnPoint
        {
            get
            {
                return _l5 == Elements.SpawnPoint;
            }
        }

        public bool IsSpace
        {
            get
            {
                return _l2 == Elements.Space;
            }
        }

        public bool IsWater
        {
            get
            {
                return _l2 == Elements.WaterE || _l2 == Elements.WaterW || _l2 == Elements.WaterN || _l2 == Elements.WaterS;
            }
        }

        /// <summary>
        /// Bits of _stash: 1 north, 2 east, 4 south, 8 west. For example, _stash 5 has a stash on
        /// the north and south sides.
        /// </summary>
        public bool HaveStash(Dir dir)
        {
            switch (dir)
            {
            case Dir.N: return ((_stash & 1) != 0);
            case Dir.E: return ((_stash & 2) != 0);
            case Dir.S: return ((_stash & 4) != 0);
            case Dir.W: return ((_stash & 8) != 0);
            }
            return false;
        }

        public bool IsWaterDir(Dir dir) {
            switch (dir)
            {
            case Dir.N:  return _l2 == Elements.WaterN;
            case Dir.E:  return _l2 == Elements.WaterE;
            case Dir.W:  return _l2 == Elements.WaterW;
            case Dir.S:  return _l2 == Elements.WaterS;
            }
            return false;
        }

        public int Color
        {
            get
            {
                return _color;
            }

            // Keeps only 1 to 5. Any other value, such as a bomb or box element, stores 0, which
            // the code treats as no color.
            private set
            {
                if (value >= 1 && value <= 5) {
                    _color = value;
                }else {
                    _color = 0;
                }
            }
        }

        /// <summary>
        /// Pushes the layer values to the images, indexing M3Storage.Storage.Elements by element
        /// value, so every element in use needs an entry there. Stones First..Fifth hide the static
        /// image and use a spine object from GetUsin(value - 1) under the stone transform. The
        /// previous spine object is deactivated first so only one shows.
        /// </summary>
        private void UpdateState(bool edt = false)
        {
            // Returns before Awake has found the child images.
            if (_ground == null) {
                return;
            }
            _ground.enabled = _l2 != Elements.None && _l2 != Elements.Space;
            _ground.sprite = M3Storage.Storage.Elements[(int)_l2];

            _extGround.SetupStash(_stash);

            _stone.enabled = _l1 != Elements.None;
            _stone.sprite = M3Storage.Storage.Elements[(int)_l1];

            if (_usin != null) {
                _usin.SetActive(false);
                _usin = null;
            }

            if ((int)_l1 >= (int)Elements.First &&
                (int)_l1 <= (int)Elements.Fifth) {
                _usin = M3Storage.Storage.GetUsin((int)_l1 - 1, _selfStone);
                _spine = _usin.GetComponentInChildren<SkeletonAnimation>();
                _stone.enabled = false;
                _spine.GetComponent<MeshRenderer>().sortingOrder = 1;
            }

            // The grow animation plays only when the chain turns from inactive to active. Repeated
            // updates leave a shown chain in its idle loop.
            if (_l0 == Elements.Chain1Hp) {
                if (!_chain.activeSelf) {
                    _chain.SetActive(true);
                    var usin = _chain.GetComponentInChildren<SkeletonAnimation>();
                    usin.state.SetAnimation(0, "grow", false);
                    usin.state.AddAnimation(0, "idle", true, 0);
                }
            }
            else {
                _chain.SetActive(false);
            }

            // The chain has its own object, so the top image shows only non-chain top content such
            // as ice.
            _top.enabled = _l0 != Elements.None && _l0 != Elements.Chain1Hp;
            _top.sprite = M3Storage.Storage.Elements[(int)_l0];

            // Markers from _l5 show only when Setup runs in editor mode.
            _editor.sprite = edt ? M3Storage.Storage.Elements[(int)_l5] : null;
            _editor.enabled = edt && _l5 != Elements.None;
        }

        /// <summary>
        /// Shows the effect for the element at the cell centre for the given time. The timer hides
        /// it unless it was destroyed first.
        /// </summary>
        private void PlayChipFx(Elements element, float duration = 1.0f)
        {
            var chip = GetEffect();
            chip.transform.position = Pos;
            chip.Visible = true;
            chip.Setup(element);
            new TweenWait(duration, delegate(GameObject x) {
                if (chip != null) {
                    chip.Visible = false;
                }
            }).DoAlive();
        }

        /// <summary>
        /// The delay grows with distance at 30 units per second, the rate ProcessApplyExplosion
        /// waits, so cells break as the wave reaches them. A cell 6 units away waits 0.2 s.
        /// </summary>
        public void DoBombDestroy(Vector3 bombPos)
        {
            float dist = (Pos - bombPos).magnitude;
            DoDestroy(false, dist / 30.0f);
        }

        /// <summary>
        /// Spreads the push outward: each reached cell records the bomb and forwards the call to
        /// all eight neighbours. A cell that already has _explosion returns at once, so the
        /// recursion stops at cells already hit and at cells farther than force. Immovable, moving,
        /// destroying or vacating cells neither move nor pass the wave on.
        /// </summary>
        public void ApplyExplosion(StoneCellPvP bomb, float force)
        {
            if (!CanMove || _explosion != null || _moved || _isDestroy || _markedEmpty) {
                return;
            }
            float distance = (Pos - bomb.Pos).magnitude;
            if (distance > force) {
                return;
            }
            _explosion = bomb;
            _explosionApply = StartCoroutine(ProcessApplyExplosion(distance, force));
            for(int i=0; i<Neighbours.Length; ++i) {
                Neighbours[i].ApplyExplosion(bomb, force);
            }
        }

        /// <summary>
        /// Strength is 1 - dist / force. With force 7 and dist 3.5 the wait is about 0.117 s and
        /// power is 0.5, so usin_expl_2 plays. The stone is then pushed 0.5 units away from the
        /// bomb over 0.15 s and tweened back over 0.15 s.
        /// </summary>
        private IEnumerator ProcessApplyExplosion(float dist, float force)
        {
            yield return new WaitForSeconds(dist / 30.0f);
            float power = 1.0f - dist / force;
            if (_anims != null) {
                if (power < 0.33f) {
                    _anims.Play("usin_expl_3");
                }else if (power < 0.66f) {
                    _anims.Play("usin_expl_2");
                }else {
                    _anims.Play("usin_expl_1");
                }
            }
            PlayAwake();
            if (_explosion != null) {
                _explosionMove = new TweenMoveTo(0.15f, _selfStone, Pos + (Pos - _explosion.Pos).normalized * 1.0f * (1.0f - dist / force));
                _explosionMove.DoAlive();
                while (!_explosionMove.IsDone) {
                    yield return null;
                }
            }
            _explosionMove = new TweenMoveTo(0.15f, _selfStone, Pos);
            _explosionMove.DoAlive();
            while (!_explosionMove.IsDone) {
                yield return null;
            }
            StopAnims();
            PlaySleep();
            // Clearing _explosion lets a later bomb push this cell again.
            StopApplyExplosion();
        }

        /// <summary>
        /// Cancels a running push and forgets the bomb. Moves, swaps, spawns and destroys call it
        /// first, so the explosion tween does not fight the new motion.
        /// </summary>
        private void StopApplyExplosion()
        {
            _explosion = null;
            if (_explosionApply != null) {
                StopCoroutine(_explosionApply);
                _explosionApply = null;
            }
            if (_explosionMove != null) {
                _explosionMove.Stop();
                _explosionMove = null;
            }
        }

        /// <summary>
        /// One hit on a bush: Bush2Hp becomes Bush1Hp, and Bush1Hp becomes None. Once a bush of a
        /// statue pair is down to one hit or gone, the head's statue image is shown. A removed bush
        /// fires both events with Bush1Hp.
        /// </summary>
        public void DestroyBush()
        {
            PlayChipFx(_l2);
            _l2 = _l2 == Elements.Bush2Hp ? Elements.Bush1Hp : Elements.None;
            if (IsBush == false || _l2 == Elements.Bush1Hp) {
                if (_statueHead != null) {
                    _statueHead._hidden.enabled = true;
                }
            }
            if (_l2 == Elements.None) {
                OnPreDestroy(this, Elements.Bush1Hp);
                OnDestroy(this, Elements.Bush1Hp);
            }
            UpdateState();
        }

        /// <summary>
        /// Unlike DoDestroy, this sends whenever a combat component exists, whatever the role. It
        /// always applies locally and does not skip empty cells.
        /// </summary>
        public void DoDestroyBomb(bool cleanup = false, float delay = 0.0f)
        {
            if (_isDestroy) {
                return;
            }

            var comp = theGame.TheGame.GetComponent<theGame.UNetComponent>().GetCombatComponent();

            if (comp != null) {
                comp.ActionDestroy(this, cleanup, delay);
            }

            DoDestroyPvP(cleanup, delay);
        }

        /// <summary>
        /// Skips cells already being destroyed and empty cells. A host sends and applies, a game
        /// without a combat component only applies, and other roles wait for ApplySyncActions.
        /// </summary>
        public void DoDestroy(bool cleanup = false, float delay = 0.0f)
        {
            if (_isDestroy || IsEmpty) {
                return;
            }

            var comp = theGame.TheGame.GetComponent<theGame.UNetComponent>().GetCombatComponent();
            bool send = comp != null && comp.CombatGameRole == UNetRole.Host;

            if (send) {
                comp.ActionDestroy(this, cleanup, delay);
            }

            if (comp == null || send) {
                DoDestroyPvP(cleanup, delay);
            }
        }

        /// <summary>
        /// Only prepares the iterator. Nothing runs until FixedUpdate sees _isDestroy and steps
        /// _destroyIt. A second call during a destroy replaces the iterator, which starts over.
        /// </summary>
        private void DoDestroyPvP(bool cleanup = false, float delay = 0.0f)
        {
            StopApplyExplosion();
            _newL1 = (int)Elements.None;
            _isDestroy = true;
            _destroyCleanUp = cleanup;
            _destroyDelay = delay;
            _destroyIt = ProcessDestroy();
        }

        private IEnumerator ProcessDestroy()
        {
            _isDestroy = true;

            // Counts the delay down in fixed steps. Once it drops below zero it is set to -1,
            // which leaves the loop without yielding, so destruction goes on in the same step.
            // With delay 0.05 and a 0.02 s step: 0.03 yields, 0.01 yields, -0.01 leaves, so two
            // steps pass. A delay of 0 yields nothing.
            while (_destroyDelay > -0.5f) {
                _destroyDelay -= Time.fixedDeltaTime;
                if (_destroyDelay < 0.0f) {
                    _destroyDelay = -1.0f;
                }else {
                    yield return null;
                }
            }

            // Shrink time: 0 for cleanup, 0.2 s for bombs, 0.12 s for anything else.
            float duration = _destroyCleanUp ? 0.0f : IsBomb ? 0.2f : 0.12f;
            _isRandom = false;

            // A box protects the bush under it. A bomb on a bush outside cleanup calls DestroyBush
            // here and again below, so Bush2Hp drops to Bush1Hp and then to None.
            if (!IsBox && IsBush && !_destroyCleanUp) {
                DestroyBush();
            }

            if (IsBomb) {
                if (IsBush && !_destroyCleanUp) {
                    DestroyBush();
                }
                for (int i=0; i<Neighbours.Length; ++i) {
                    // Blast force 11 for BigBomb and 7 otherwise. ApplyExplosion compares it with
                    // world distance.
                    Neighbours[i].ApplyExplosion(this, Stone == Elements.BigBomb ? 11 : 7);
                }
            }

            PlayChipFx(_l1);
            PlayDestroySound();
            StopAnims();

            OnPreDestroy(this, _l1);

            // When both bushes of a statue pair are gone, the statue is reported through
            // OnPreDestroy on the head, hidden, and unlinked from both cells. The head links to
            // itself, so on the head the else branch clears the tail's link through _statueTail.
            if (_statueHead != null &&
                _statueHead.IsBush == false && _statueHead._statueTail.IsBush == false) {
                OnPreDestroy(_statueHead, Elements.Statue);
                _statueHead._hidden.enabled = false;
                if (_statueHead._statueTail == this) {
                    _statueHead._statueHead = null;
                    _statueHead = null;
                }else {
                    _statueHead._statueTail._statueHead = null;
                    _statueHead = null;
                }
            }

            Tween scale = new TweenScale(duration, _selfStone, 0.0f).SetEasy(Tween.EaseOutBack);
            scale.IsFixed = true;
            scale.DoAlive();
            while (!scale.IsDone) {
                yield return null;
            }

            // Outside cleanup a further 0.1 s passes before the cell reports the stone destroyed.
            if (!_destroyCleanUp) {
                float delay = 0.1f;
                while (delay > 0.0f) {
                    delay -= Time.fixedDeltaTime;
                    yield return null;
                }
            }

            // Scale is restored before OnDestroy so the cell is ready for its next stone.
            _selfStone.localScale = Vector3.one;
            OnDestroy(this, _l1);

            // Only collected plain stones hit the side neighbours, which may break nuts, boxes or
            // box armour there.
            if (_isCollect) {
                _isCollect = false;
                if ((int)_l1 >= (int)Elements.First &&
                    (int)_l1 <= (int)Elements.Fifth)
                {
                    Neighbours[6].OnNeighbourCollect();
                    Neighbours[2].OnNeighbourCollect();
                    Neighbours[0].OnNeighbourCollect();
                    Neighbours[4].OnNeighbourCollect();
                }
            }

            // _newL1 is None after a plain destroy, or the content passed to Collect.
            _l1 = (Elements)_newL1;
            Color = (int)_l1;
            UpdateState();

            // Once the flag is cleared, FixedUpdate stops stepping the finished iterator.
            _isDestroy = false;
        }

        private void PlayDestroySound()
        {
            switch(_l1) {
                case Elements.BigBomb: ScreenManager.PlaySoundFx("big_bomb", 0); break;
                case Elements.SmallBomb: ScreenManager.PlaySoundFx("small_bomb", 0); break;
                case Elements.Box1Hp: ScreenManager.PlaySoundFx("barricade_destroy", 0); break;
            }
        }

        /// <summary>
        /// Skips empty cells. Otherwise it follows the same host or offline rule as DoDestroy.
        /// </summary>
        public void Collect(int newL1, bool bigCombo = false)
        {
            if (IsEmpty) {
                return;
            }

            var comp = theGame.TheGame.GetComponent<theGame.UNetComponent>().GetCombatComponent();
            bool send = comp != null && comp.CombatGameRole == UNetRole.Host;

            if (send) {
                comp.ActionCollect(this, newL1, bigCombo);
            }

            if (comp == null || send) {
                CollectPvP(newL1, bigCombo);
            }
        }

        /// <summary>
        /// A chain or ice on top absorbs the collect and the stone stays. Chain and Ice1Hp are
        /// removed with events, and Ice2Hp cracks to Ice1Hp. Color 0 means no plain stone, so
        /// nothing more happens.
        /// </summary>
        private void CollectPvP(int newL1, bool bigCombo = false)
        {
            if (_l0 == Elements.Chain1Hp) {
                PlayChipFx(_l0);
                OnPreDestroy(this, _l0);
                OnDestroy(this, _l0);
                _l0 = Elements.None;
                UpdateState();
                ScreenManager.PlaySoundFx("chain_usin", 0);
                return;
            }
            if (_l0 == Elements.Ice2Hp) {
                _l0 = Elements.Ice1Hp;
                UpdateState();
                return;
            }
            if (_l0 == Elements.Ice1Hp) {
                PlayChipFx(_l0);
                OnPreDestroy(this, _l0);
                OnDestroy(this, _l0);
                _l0 = Elements.None;
                UpdateState();
                return;
            }
            if (Color == 0) {
                return;
            }
            switch(_l1) {
                case Elements.Blue: ScreenManager.PlaySoundFx("usin_water", 2); break;
                case Elements.Red: ScreenManager.PlaySoundFx("usin_fire", 2); break;
                case Elements.FirstColor: ScreenManager.PlaySoundFx("usin_nature", 2); break;
                case Elements.Brown: ScreenManager.PlaySoundFx("usin_ground", 2); break;
                case Elements.Yellow: ScreenManager.PlaySoundFx("usin_metal", 2); break;
            }
            _isCollect = true;

            // DoDestroyPvP resets _newL1 to None, so newL1 must be written after it. Color drops
            // to 0 at once so the collected stone stops matching while it shrinks. A big combo
            // starts the shrink 0.2 s later.
            DoDestroyPvP(false, bigCombo ? 0.2f : 0.0f);
            Color = 0;
            _newL1 = newL1;
        }

        /// <summary>
        /// Sends the stone and a statue effect toward the bomb over 0.2 s. This happens when the
        /// cell is already being destroyed, or when checkDestroy is false and the stone can move.
        /// _moved is held true for the same 0.2 s.
        /// </summary>
        public void FlyToBomb(StoneCellPvP bomb, bool checkDestroy)
        {
            if (_isDestroy || (!checkDestroy && CanMove)) {
                var chip = GetEffect();
                chip.transform.position = Pos;
                chip.Visible = true;
                chip.Setup(Elements.Statue);
                chip.SetupCombo(bomb.Pos);
                _moved = true;
                new TweenWait(0.2f, delegate(GameObject x) {
                    chip.Visible = false;
                    _moved = false;
                }).DoAlive();
                new TweenMoveTo(0.2f, _selfStone, bomb.Pos).DoAlive();
            }
        }

        public void OnNeighbourCollect()
        {
            // Ice or a chain shields the cell. A nut or Box1Hp is destroyed, and a Box2Hp loses
            // one hit and becomes Box1Hp.
            if (IsIce || IsChain) {
                return;
            }
            if (_l1 == Elements.Nut) {
                DoDestroy();
            }
            if (_l1 == Elements.Box1Hp) {
                DoDestroy();
            }
            if (_l1 == Elements.Box2Hp) {
                PlayChipFx(_l1);
                _l1 = Elements.Box1Hp;
                UpdateState();
                ScreenManager.PlaySoundFx("barricade_damage", 0);
            }
        }

        /// <summary>
        /// Skips empty cells. Otherwise it follows the same host or offline rule as DoDestroy.
        /// </summary>
        public void DropTo(StoneCellPvP to, float delay, float duration, bool river = false)
        {
            if (IsEmpty) {
                return;
            }

            var comp = theGame.TheGame.GetComponent<theGame.UNetComponent>().GetCombatComponent();
            bool send = comp != null && comp.CombatGameRole == UNetRole.Host;

            if (send) {
                comp.ActionDropTo(this, to, delay, duration, river);
            }

            if (comp == null || send) {
                DropToPvP(to, delay, duration, river);
            }
        }

        /// <summary>
        /// Moves this cell's stone into the target and leaves the animation to FixedUpdate. The
        /// target stone starts from this cell's current stone position, so the fall looks
        /// continuous.
        /// </summary>
        private void DropToPvP(StoneCellPvP to, float delay, float duration, bool river = false)
        {
            StopAnims();
            to.StopAnims();
            StopApplyExplosion();
            to.StopApplyExplosion();

            if (to != this) {
                _stone.enabled = false;

                if (_usin != null) {
                    _usin.SetActive(false);
                    _usin = null;
                }

                to._l1 = _l1;
                // _l0 travels with the stone only when set or on a river. Otherwise the target
                // keeps its own top layer.
                if (_l0 != Elements.None || river) {
                    to._l0 = _l0;
                    if (to._l0 == Elements.Chain1Hp) {
                        to._chain.SetActive(true);
                    }
                }
                to.UpdateColor();
                to.UpdateState();

                to._selfStone.position = _selfStone.position;

                // Outside rivers the source is marked empty at once and cleared after delay + 0.03
                // s. On a river the source keeps its layers.
                if (!river) {
                    _markedEmpty = true;
                    new TweenWait(delay + 0.03f, delegate(GameObject x) {
                        Color = 0;
                        _markedEmpty = false;
                        _l1 = Elements.None;
                        _l0 = Elements.None;
                        UpdateState();
                    }).DoAlive();
                }
            }

            // A resting stone gets a two-point path from its start to the target. A stone still
            // moving hands over its remaining waypoints and the target is appended, so a fall
            // through several cells keeps one path, and the source stone snaps back to its own
            // centre.
            if (!_moved) {
                to._path.Clear();
                to._path.Add(to._selfStone.position);
                to._path.Add(to.Pos);
            }else {
                _selfStone.position = Pos;
                _moved = false;
                PlaySleep();
                to._path.Clear();
                to._path.InsertRange(0, _path);
                to._path.Add(to.Pos);
                _path.Clear();
            }

            to._moved = true;
            to._river = river;
            to.PlayAwake();
        }

        /// <summary>
        /// Fills the cell with the given content, which slides in from a world position along a
        /// two-point path. _river keeps CanMove false until the path ends.
        /// </summary>
        public void DropFrom(float delay, float duration, Elements l0, Elements l1, Vector3 position)
        {
            StopAnims();

            _l1 = l1;
            _l0 = l0;
            if (_l0 == Elements.Chain1Hp) {
                _chain.SetActive(true);
            }
            UpdateColor();
            UpdateState();

            _selfStone.position = position;

            _path.Clear();
            _path.Add(_selfStone.position);
            _path.Add(Pos);

            _moved = true;
            _river = true;
            PlayAwake();
        }

        /// <summary>
        /// Puts the content in place at the given position. DoTeleport then shrinks it there for
        /// half the duration, jumps it to the cell centre and grows it back for the other half, so
        /// a duration of 0.4 gives 0.2 s each. _teleporting blocks CanMove meanwhile.
        /// </summary>
        public void Teleport(float delay, float duration, Elements l0, Elements l1, Vector3 position)
        {
            StopAnims();

            _l1 = l1;
            _l0 = l0;
            if (_l0 == Elements.Chain1Hp) {
                _chain.SetActive(true);
            }
            UpdateColor();
            UpdateState();

            _selfStone.position = position;

            _moved = true;
            _teleporting = true;
            PlayAwake();
            StartCoroutine(DoTeleport(duration));
        }

        private IEnumerator DoTeleport(float duration)
        {
            var tween = new TweenScale(duration * 0.5f, _selfStone, 0.01f);
            tween.DoAlive();
            while (!tween.IsDone) {
                yield return null;
            }

            _selfStone.position = Pos;
            tween = new TweenScale(duration * 0.5f, _selfStone, 1.0f);
            tween.DoAlive();
            while (!tween.IsDone) {
                yield return null;
            }

            _teleporting = false;
            _moved = false;
            PlaySleep();
        }

        /// <summary>
        /// Stones First..Fifth give their own value. Anything else gives 0.
        /// </summary>
        public void UpdateColor()
        {
            if ((int)_l1 >= (int)Elements.First &&
                (int)_l1 <= (int)Elements.Fifth) {
                Color = (int)_l1;
            }else {
                Color = 0;
            }
        }

        /// <summary>
        /// Unlike the other actions, any role sends the swap when a combat component exists, and
        /// the swap is always applied locally.
        /// </summary>
        public void Swap(StoneCellPvP to)
        {
            var comp = theGame.TheGame.GetComponent<theGame.UNetComponent>().GetCombatComponent();
            if (comp != null) {
                comp.ActionSwap(this, to);
            }
            SwapPvP(to);
        }

        /// <summary>
        /// Swaps _l1 and _l0 at once, puts each stone at the other's old position, and tweens both
        /// back to their own centres over 0.2 s. Both Colors stay 0 during the tween, so color
        /// checks ignore the two cells until each callback restores Color from _l1 and fires
        /// OnSwap.
        /// </summary>
        private void SwapPvP(StoneCellPvP to)
        {
            var _l1_tmp = to._l1;
            var _l0_tmp = to._l0;
            var to_Pos_tmp = to._selfStone.position;

            to._l1 = _l1;
            to._l0 = _l0;
            to.UpdateState();

            to._selfStone.position = _selfStone.position;

            to._moved = true;
            to.PlayAwake();
            to.PlayChipFx(Elements.None);

            _l1 = _l1_tmp;
            _l0 = _l0_tmp;
            UpdateState();

            _selfStone.position = to_Pos_tmp;

            _moved = true;
            PlayAwake();
            PlayChipFx(Elements.None);

            StopApplyExplosion();
            to.StopApplyExplosion();

            Color = 0;
            to.Color = 0;

            new TweenSequence()
                .Add(new TweenMoveTo(0.2f, to._selfStone, to.Pos))
                .Add(new TweenWait(0.0f, delegate(GameObject x) {
                    // x is the GameObject handed to TweenWait, here the target's, so stone is the
                    // target cell.
                    var stone = x.GetComponent<StoneCellPvP>();
                    stone.Color = (int)stone._l1;
                    to._moved = false;
                    to.PlaySleep();
                    OnSwap(stone);
                }, to.gameObject));

            new TweenSequence()
                .Add(new TweenMoveTo(0.2f, _selfStone, Pos))
                .Add(new TweenWait(0.0f, delegate(GameObject x) {
                    var stone = x.GetComponent<StoneCellPvP>();
                    stone.Color = (int)stone._l1;
                    _moved = false;
                    PlaySleep();
                    OnSwap(this);
                }, gameObject));
        }

        /// <summary>
        /// Bounce for a swap that is not kept. Each stone moves to the other cell and back, 0.2 s
        /// each way, and the content never changes.
        /// </summary>
        public void SwapSwap(StoneCellPvP to)
        {
            StopApplyExplosion();
            to.StopApplyExplosion();

            to.PlayChipFx(Elements.None);
            PlayChipFx(Elements.None);

            _moved = true;
            new TweenSequence()
                .Add(new TweenWait(0.0f, delegate(GameObject x) {
                    PlayAwake();
                }))
                .Add(new TweenMoveTo(0.2f, _selfStone, to.Pos))
                .Add(new TweenMoveTo(0.2f, _selfStone, Pos))
                .Add(new TweenWait(0.0f, delegate(GameObject x) {
                    PlaySleep();
                    _moved = false;
                }));

            to._moved = true;
            new TweenSequence()
                .Add(new TweenWait(0.0f, delegate(GameObject x) {
                    to.PlayAwake();
                }))
                .Add(new TweenMoveTo(0.2f, to._selfStone, Pos))
                .Add(new TweenMoveTo(0.2f, to._selfStone, to.Pos))
                .Add(new TweenWait(0.0f, delegate(GameObject x) {
                    to.PlaySleep();
                    to._moved = false;
                }));
        }

        /// <summary>
        /// Exchanges only Color and leaves _l1 alone. UpdateColor or the next change derives Color
        /// from _l1 again.
        /// </summary>
        public void SwapColors(StoneCellPvP to)
        {
            var toColor = to.Color;
            to.Color = Color;
            Color = toColor;
        }

        public void Spawn(Vector3 offset)
        {
            // Only empty cells are filled. The random stone is drawn before the role check, so
            // every role calls SyncRand here, even one that then applies nothing.
            if (!IsEmpty) {
                return;
            }

            var comp = theGame.TheGame.GetComponent<theGame.UNetComponent>().GetCombatComponent();
            bool send = comp != null && comp.CombatGameRole == UNetRole.Host;

            int rand = Helper.SyncRand((int)Elements.First, (int)Elements.Fifth + 1);

            if (send) {
                comp.ActionSpawn(this, offset, rand);
            }

            if (comp == null || send) {
                SpawnPvP(offset, rand);
            }
        }

        /// <summary>
        /// Places the new stone at Pos + offset with _moved false and the path left as it is.
        /// </summary>
        private void SpawnPvP(Vector3 offset, int l1)
        {
            StopAnims();
            _l1 = (Elements)l1;
            _isRandom = true;
            Color = (int)_l1;
            _moved = false;
            PlaySleep();
            UpdateState();
            _selfStone.position = Pos + offset;
            StopApplyExplosion();
        }

        /// <summary>
        /// Used to gate swaps, explosions and FlyToBomb. Ice and bombs are not excluded, so an iced
        /// stone or a bomb can still move.
        /// </summary>
        public bool CanMove
        {
            get
            {
                if (IsHole) {
                    return false;
                }
                if (IsEmpty || _markedEmpty || _teleporting || _river) {
                    return false;
                }
                if (IsBox) {
                    return false;
                }
                if (IsSpace) {
                    return false;
                }
                if (IsChain) {
                    return false;
                }
                if (_l1 == Elements.LockRed || _l1 == Elements.LockYellow) {
                    return false;
                }
                return true;
            }
        }

        public bool IsWaitLastLine
        {
            get
            {
                if (_l1 == Elements.KeyRed || _l1 == Elements.KeyYellow) {
                    return true;
                }
                if (_l1 == Elements.Potion) {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Side indices east, south, west, north. _selected is a shared scratch list for
        /// CountNeighboursContentForCombo.
        /// </summary>
        private static readonly int[] _sideDirs = { 6, 0, 2, 4 };
        static readonly List<StoneCellPvP> _selected = new List<StoneCellPvP>();

        /// <summary>
        /// -1 means not selected. A value above -0.5 is the time since selection, which FixedUpdate
        /// advances.
        /// </summary>
        private float _isSelect = -1.0f;
        public float Select
        {
            get
            {
                return _isSelect;
            }
            set
            {
                // Only bombs can be selected, and other stones ignore the value.
                if (_l1 != Elements.SmallBomb && _l1 != Elements.BigBomb) {
                    return;
                }
                _isSelect = value;
                if (_isSelect > -0.5f) {
                    _stone.color = UnityEngine.Color.gray;
                }else {
                    _stone.color = UnityEngine.Color.white;
                }
            }
        }

        /// <summary>
        /// With one waypoint left, a stone within three fixed steps of it counts as finished. At 15
        /// units per second and a 0.02 s step that is 0.9 units. HaveMovedNeighbours relies on
        /// this, so settling stones count as done slightly early.
        /// </summary>
        public bool IsPathFinished()
        {
            if (_path.Count == 1) {
                float magn = StoneSpeed * Time.fixedDeltaTime;
                return (_path[0] - _selfStone.position).magnitude < (3.0f * magn);
            }
            return _path.Count == 0;
        }

        private void FixedUpdate()
        {
            if (_isDestroy) {
                _destroyIt.MoveNext();
            }

            // Selection lasts about 0.5 s. Once the timer passes 0.5 the setter resets it to -1
            // and restores the white tint.
            if (_isSelect > -0.5f) {
                _isSelect += Time.fixedDeltaTime;
                if (_isSelect > 0.5f) {
                    Select = -1.0f;
                }
            }

            // Moves the stone up to StoneSpeed * fixedDeltaTime along the waypoints and carries
            // leftover distance past reached points. With 0.3 per step, a waypoint 0.1 away is
            // reached and removed, and the remaining 0.2 goes toward the next.
            float magnitude = StoneSpeed * Time.fixedDeltaTime;
            while (_path.Count > 0 && magnitude > 0.0001f) {
                var toPos = _path[0] - _selfStone.position;
                float toPosMagn = toPos.magnitude;
                toPos = toPos.normalized;
                if (toPosMagn > magnitude) {
                    _selfStone.position = _selfStone.position + toPos * magnitude;
                    break;
                }
                magnitude -= toPosMagn;
                _selfStone.position = _path[0];
                _path.RemoveAt(0);

                // On the last waypoint the stone comes to rest: Color is derived again, the
                // movement flags clear, and the landing animation and fall sound play.
                if (_path.Count == 0) {
                    UpdateColor();
                    _moved = false;
                    _river = false;
                    PlaySleep();
                    _anims.Play("usin_shmyak");
                    ScreenManager.PlaySoundFx("usin_fall", 3);
                    break;
                }
            }
        }

        /// <summary>
        /// Replays a received action model on this cell through the matching private method. It
        /// returns false without applying when the cell is not ready, for example while moving, or
        /// when not empty for a spawn. Otherwise it returns true, including for models it does not
        /// handle. Target cells come from GameWndPvP.GetStone.
        /// </summary>
        public bool ApplySyncActions(object action)
        {
            if (CanMove == false) {
                UpdateColor();
            }

            if (action is UnetSwapStonesModel) {
                var swap = (UnetSwapStonesModel)action;
                var stone = ScreenManager.CurManager.GetScreen<GameWndPvP>().GetStone(swap.To);
                if (CanMove == false || IsEmpty || stone.IsEmpty || stone.CanMove == false) {
                    return false;
                }
                SwapPvP(stone);
            }else if (action is UnetSpawnStoneModel) {
                var spawn = (UnetSpawnStoneModel)action;
                if (!IsEmpty) {
                    return false;
                }
                SpawnPvP(new Vector3(0, spawn.Offset, 0), spawn.L1);
            }else if (action is UnetDropToStoneModel) {
                var drop = (UnetDropToStoneModel) action;
                var stone = ScreenManager.CurManager.GetScreen<GameWndPvP>().GetStone(drop.To);
                // A drop onto this same cell is allowed even though the cell is not empty.
                if (IsEmpty || (stone != this && stone.IsEmpty == false)) {
                    return false;
                }
                DropToPvP(stone, drop.Delay, drop.Duration, drop.River);
            }else if (action is UnetCollectStoneModel) {
                var collect = (UnetCollectStoneModel) action;
                if (IsEmpty || IsMoved) {
                    return false;
                }
                CollectPvP(collect.NewL1, collect.BigCombo);
            }else if (action is UnetDestroyStoneModel) {
                var destroy = (UnetDestroyStoneModel) action;
                if (IsEmpty || IsMoved) {
                    return false;
                }
                DoDestroyPvP(destroy.Cleanup, destroy.Delay);
            }else if (action is UnetChangeColorStoneModel) {
                var destroy = (UnetChangeColorStoneModel) action;
                if (IsEmpty || IsMoved) {
                    return false;
                }
                ChangeColorPvP(destroy.Color);
            }

            return true;
        }

        public bool IsStatic
        {
            get
            {
                // At rest: no displacement, no pending waypoints and no destroy running.
                return !IsMoved && !IsDestroyed;
            }
        }

        /// <summary>
        /// Recolors a random-origin stone to the lowest color from First upward that none of the
        /// four side neighbours has. With neighbour colors 1, 2, 0 and 4 the loop passes 1 and 2
        /// and stops at 3. Four neighbours block at most four values, so e ends by First + 4.
        /// Sending follows the host or offline rule.
        /// </summary>
        public void ChangeColor()
        {
            if (_isRandom == false || Color == 0) {
                return;
            }

            var comp = theGame.TheGame.GetComponent<theGame.UNetComponent>().GetCombatComponent();
            bool send = comp != null && comp.CombatGameRole == UNetRole.Host;

            int e = (int)Elements.First;
            while (e == Neighbours[6].Color || e == Neighbours[0].Color ||
                e == Neighbours[2].Color || e == Neighbours[4].Color)
            {
                e++;
            }

            if (send) {
                comp.ActionChangeColor(this, e);
            }

            if (comp == null || send) {
                ChangeColorPvP(e);
            }
        }

        private void ChangeColorPvP(int color)
        {
            _l1 = (Elements)color;
            Color = (int)_l1;
            Debug.Log("color := "+ Color);
            UpdateState();
        }

        /// <summary>
        /// Statue pair links. The head points _statueHead at itself and _statueTail at its partner,
        /// and the partner's _statueHead points at the head.
        /// </summary>
        private StoneCellPvP _statueHead;
        private StoneCellPvP _statueTail;

        /// <summary>
        /// Pairs this bush with a free bush to the east (index 0) or south (index 2). It starts
        /// from the side SyncRand picks and tries the other if needed, and returns false when
        /// neither fits or this cell is already paired. The statue image turns 270 degrees for east
        /// and is unrotated for south, and shows only while this bush has one hit left.
        /// </summary>
        public bool PlaceStatue()
        {
            if (!IsBush || _statueHead != null) {
                return false;
            }

            var bushes = new StoneCellPvP[] {Neighbours[0], Neighbours[2]};

            int rand = Helper.SyncRand(0, bushes.Length);
            int firstRand = rand;
            while (true) {
                if (bushes[rand].IsBush && bushes[rand]._statueHead == null) {
                    _statueTail = bushes[rand];
                    _statueTail._statueHead = this;
                    break;
                }
                rand = (rand + 1) % bushes.Length;
                if (rand == firstRand) {
                    return false;
                }
            }

            _hidden.sprite = M3Storage.Storage.Elements[19];
            _hidden.SetNativeSize();

            if (rand == 0) {
                _hidden.rectTransform.pivot = new Vector2(0, 0);
                _hidden.rectTransform.anchoredPosition = Vector3.zero;
                _hidden.rectTransform.localEulerAngles = new Vector3(0, 0, 270);
            } else {
                _hidden.rectTransform.pivot = new Vector2(0, 1);
                _hidden.rectTransform.anchoredPosition = Vector3.zero;
                _hidden.rectTransform.localEulerAngles = new Vector3(0, 0, 0);
            }

            _hidden.enabled = _l2 == Elements.Bush1Hp;
            _hidden.name = "dragon";
            _statueHead = this;

            return true;
        }

        /// <summary>
        /// Changes one layer. StoneRandom cycles the color as 1 + (Color % 5): color 3 becomes 4,
        /// color 5 wraps to 1, and no color (0) becomes 1.
        /// </summary>
        public void ChangeContent(Elements content)
        {
            if (content == Elements.Bush1Hp || content == Elements.Bush2Hp || content == Elements.Space) {
                _l2 = content;
            }else if (content == Elements.Chain1Hp) {
                _l0 = content;
            }else if (content == Elements.Ice1Hp || content == Elements.Ice2Hp) {
                _l0 = content;
            }else if (content == Elements.StoneRandom) {
                _l1 = (Elements)(1 + ((Color - 1 + 1) % 5));
                Color = (int)_l1;
            }else {
                _l1 = content;
                Color = (int)_l1;
            }
            UpdateState();
        }

        public bool HaveMovedNeighbours()
        {
            for (int i=0; i<Neighbours.Length; ++i) {
                // True as soon as any of the eight neighbours still has a path that IsPathFinished
                // does not accept.
                if (Neighbours[i].IsPathFinished() == false) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The running hint animation. While it is set PlaySpecial does nothing, and StopAnims
        /// stops and clears it.
        /// </summary>
        private TweenSequence _tips;

        /// <summary>
        /// Plays awakeSp once and then loops awake. It needs a spine stone.
        /// </summary>
        public void PlaySpecial()
        {
            if (_spine == null || _tips != null) {
                return;
            }

            _spine.skeleton.SetToSetupPose();
            _spine.state.SetAnimation(0, "awakeSp", false);
            _spine.state.AddAnimation(0, "awake", true, 0);
        }

        /// <summary>
        /// Both spine helpers reset the skeleton to its setup pose before replacing track 0, so no
        /// pose from the previous animation remains.
        /// </summary>
        private void PlayAwake()
        {
            if (_spine == null) {
                return;
            }

            _spine.skeleton.SetToSetupPose();
            _spine.state.SetAnimation(0, "sleep", true);
        }

        private void PlaySleep()
        {
            if (_spine == null) {
                return;
            }

            _spine.skeleton.SetToSetupPose();
            _spine.state.SetAnimation(0, "awake", true);
        }

        /// <summary>
        /// Hint: the effect shows for 3 s. If a partner is given, the stone nudges a quarter of the
        /// way toward it and back three times, 0.4 s per leg, 2.4 s in all.
        /// </summary>
        public void PlayTipsAnim(StoneCellPvP to)
        {
            PlayChipFx(Elements.None, 3.0f);
            if (to != null) {
                _tips = new TweenSequence()
                    .Add(new TweenWait(0.0f, delegate(GameObject x) {
                        PlayAwake();
                    }))
                    .Add(new TweenMoveTo(0.4f, _selfStone, Pos - ((Pos - to.Pos) * 0.25f)))
                    .Add(new TweenMoveTo(0.4f, _selfStone, Pos))
                    .Add(new TweenMoveTo(0.4f, _selfStone, Pos - ((Pos - to.Pos) * 0.25f)))
                    .Add(new TweenMoveTo(0.4f, _selfStone, Pos))
                    .Add(new TweenMoveTo(0.4f, _selfStone, Pos - ((Pos - to.Pos) * 0.25f)))
                    .Add(new TweenMoveTo(0.4f, _selfStone, Pos))
                    .Add(new TweenWait(0.0f, delegate(GameObject x) {
                        PlaySleep();
                        _tips = null;
                    }));
            }
        }

        /// <summary>
        /// The stone transform is reset only when a legacy animation was playing, so a stopped
        /// animation leaves no offset, rotation or scale behind.
        /// </summary>
        private void StopAnims()
        {
            if (_anims.isPlaying) {
                _anims.Stop();
                _selfStone.localPosition = Vector3.zero;
                _selfStone.localRotation = Quaternion.identity;
                _selfStone.localScale = Vector3.one;
            }
            if(_tips!=null){
                _tips.Stop();
                _tips = null;
            }
        }

        /// <summary>
        /// World position of the cell itself. Paths and explosions aim at it.
        /// </summary>
        public Vector3 Pos {
            get {
                return _self.position;
            }
            set {
                _self.position = value;
            }
        }

        /// <summary>
        /// Local offset of the stone inside the cell. GetModel and Check use it.
        /// </summary>
        public Vector3 StonePos
        {
            get {
                return _selfStone.localPosition;
            }
            set {
                _selfStone.localPosition = value;
            }
        }

        /// <summary>
        /// WaterE looks at index 0, WaterW at 4, WaterS at 2, and anything else, WaterN included,
        /// at 6. A water neighbour is returned unless its IsWaterDir holds for the opposite index
        /// (tryFirst + 4) % 8 cast to Dir; for tryFirst 0 that index is 4.
        /// </summary>
        public StoneCellPvP GetWaterNeighbor()
        {
            int tryFirst = 6;
            if (_l2 == Elements.WaterE) {
                tryFirst = 0;
            }else if (_l2 == Elements.WaterW) {
                tryFirst = 4;
            }else if (_l2 == Elements.WaterS) {
                tryFirst = 2;
            }

            var neighbor = Neighbours[tryFirst];
            if (neighbor.IsWater) {
                int oppositeDir = (tryFirst + 4) % 8;
                if (neighbor.IsWaterDir((Dir)oppositeDir)) {
                    return null;
                }
                return neighbor;
            }

            return null;
        }

        /// <summary>
        /// Checks the side indices in the order 6, 0, 2, 4 and skips those where this cell's own
        /// IsWaterDir holds. It returns the first neighbour whose IsWaterDir holds for the opposite
        /// index, or null.
        /// </summary>
        public StoneCellPvP GetWaterNeighborReverse()
        {
            int [] dirs = { 6, 0, 2, 4 };
            for (int i=0; i!=dirs.Length; ++i) {
                if (IsWaterDir((Dir)dirs[i])) {
                    continue;
                }
                var neighbor = Neighbours[dirs[i]];
                int oppositeDir = (dirs[i] + 4) % 8;
                if (neighbor.IsWaterDir((Dir)oppositeDir)) {
                    return neighbor;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares only _l0, _l1 and _l2. _l5 is not checked.
        /// </summary>
        public bool IsContent(Elements content)
        {
            return _l0 == content || _l1 == content || _l2 == content;
        }

        /// <summary>
        /// Radius 1 counts matching cells among the eight neighbours. Above 1, each side neighbour
        /// also adds the next cell in the same direction. Each diagonal neighbour adds one more if
        /// either of its two side cells matches; for index 7 those are its 6 and 0. One call
        /// therefore counts at most 16.
        /// </summary>
        public int CountNeighboursContent(int radius, Elements content)
        {
            int count = 0;

            for (int i=0; i<Neighbours.Length; ++i) {
                var neighbor = Neighbours[i];
                if (neighbor.IsContent(content)) {
                    ++count;
                }
                if (radius > 1) {
                    if (i != 7 && i != 5 && i != 1 && i != 3) {
                        if (neighbor.Neighbours[i].IsContent(content)) {
                            ++count;
                        }
                    }else if (i == 7) {
                        if (neighbor.Neighbours[6].IsContent(content) || neighbor.Neighbours[0].IsContent(content)) {
                            ++count;
                        }
                    }else if (i == 5) {
                        if (neighbor.Neighbours[6].IsContent(content) || neighbor.Neighbours[4].IsContent(content)) {
                            ++count;
                        }
                    }else if (i == 1) {
                        if (neighbor.Neighbours[2].IsContent(content) || neighbor.Neighbours[0].IsContent(content)) {
                            ++count;
                        }
                    }else if (i == 3) {
                        if (neighbor.Neighbours[2].IsContent(content) || neighbor.Neighbours[4].IsContent(content)) {
                            ++count;
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Counts distinct matching side neighbours of every combo entry except the last, using the
        /// shared _selected list. A cell next to two combo cells counts once, and combo cells next
        /// to each other count when they match.
        /// </summary>
        public static int CountNeighboursContentForCombo(List<StoneCellPvP> combo, Elements content)
        {
            _selected.Clear();

            for (int i = 0; i < combo.Count - 1; ++i) {
                var stone = combo[i];
                for (int n = 0; n < _sideDirs.Length; ++n) {
                    var neighbor = stone.Neighbours[_sideDirs[n]];
                    if (neighbor.IsContent(content) &&
                        (_selected.Contains(neighbor) == false)) {
                        _selected.Add(neighbor);
                    }
                }
            }

            return _selected.Count;
        }

        /// <summary>
        /// Counts matching cells among all combo entries except the last.
        /// </summary>
        public static int CountContentForCombo(List<StoneCellPvP> combo, Elements content)
        {
            var count = 0;

            for (int i = 0; i < combo.Count - 1; ++i) {
                var stone = combo[i];
                if (stone.IsContent(content)) {
                    ++count;
                }
            }

            return count;
        }
    }
}
