/*
 * Models one cell of a tile grid and draws what it holds: a stone layer, a ground layer beneath
 * it, a top overlay, a teleport marker and a spawn marker. Setup loads these layers from a
 * JSONNode, and UpdateState turns the current layer values into sprites, Spine objects, effects
 * and the cached move permission. Gameplay calls such as Collect, DoDestroy, DropTo, Swap and
 * Teleport change the layers, start tweens, and report removals through the OnPreDestroy/OnDestroy
 * callbacks. FixedUpdate drives the running destroy sequence, the selection timer and movement
 * along a waypoint path. Cells reach each other through the eight-entry Neighbours array, so
 * explosions, damage and honey growth spread from cell to cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;
using Random = UnityEngine.Random;


internal class StoneCell : ExtMonoBeh
{
    /// <summary>
    /// Every entry is dereferenced without a null check, so all eight must be assigned before any
    /// neighbour-walking method runs. Index d and (d + 4) % 8 are treated as opposite directions,
    /// and indices 0, 2, 4 and 6 serve as the four side cells.
    /// </summary>
    public StoneCell[] Neighbours = new StoneCell[8];

    private Image _hidden;
    private Image _ground;
    private TiledStone _extGround;
    private Image _stone;
    private Image _top;
    private Image _special;
    private Image _editor;

    private GameObject _usin;
    private M3AnimationSprite _spriteAnimation;
    private SkeletonAnimation _spine;
    private SkeletonAnimation _ginseng;
    private Animation _anims;

    public UnityAction<StoneCell> OnGrowing = a => { };
    public UnityAction<StoneCell, Elements> OnChangeGround = (a, b) => { };
    /// <summary>
    /// OnDestroy, OnPreDestroy, OnSwap and GetEffect have no default value, unlike OnGrowing and
    /// OnChangeGround, so they must be set before any method that invokes them runs.
    /// </summary>
    public UnityAction<StoneCell, Elements> OnDestroy;
    public UnityAction<StoneCell, Elements> OnPreDestroy;
    public UnityAction<StoneCell> OnSwap;
    public Func<JemEffects> GetEffect;

    /// <summary>
    /// Colors that random rolls must avoid. The reroll loops only end if at least one value that
    /// Helper.SyncRand(1, 6) can return is missing from this array.
    /// </summary>
    public static Elements[] SkipColors = { };

    private IncMoveItem _incMove;
    private int _movesCount;

    /// <summary>
    /// Waypoints in world space that FixedUpdate walks _selfStone along. A non-empty path counts as
    /// moving in IsMoved.
    /// </summary>
    private readonly List<Vector3> _path = new List<Vector3>();

    /// <summary>
    /// _l0 is the top overlay (chain, ice, dirt), _l1 the stone content, _l2 the ground (bush,
    /// honey, space, water, dirt box), _l4 the teleport marker and _l5 the spawn or editor marker,
    /// as the Is* properties read them.
    /// </summary>
    [SerializeField] private Elements _l0;
    [SerializeField] private Elements _l1;
    [SerializeField] private Elements _l2;
    [SerializeField] private Elements _l4;
    [SerializeField] private Elements _l5;
    /// <summary>
    /// Bit flags per side read by HaveStash: 1 = N, 2 = E, 4 = S, 8 = W. For example, 5 means N and
    /// S.
    /// </summary>
    [SerializeField] private int _stash;
    /// <summary>
    /// Matchable color, or 0. Only written through the Color setter or by SwapColors, and kept
    /// apart from _l1 so a cell can stop matching while its stone is still shown.
    /// </summary>
    [SerializeField] private int _color;

    [SerializeField] private GameObject _chain;

    private bool _moved;
    /// <summary>
    /// Content the stone becomes once ProcessDestroy finishes. DoDestroy resets it to 0, so callers
    /// must assign it after calling DoDestroy.
    /// </summary>
    private int _newL1;
    private bool _isCollect;
    private bool _isDestroy;

    private bool _isRandom;
    private JemEffects _teleportFx;

    /// <summary>
    /// Selection timer: -1 means idle, and any value above -0.5 means selected and counting up in
    /// FixedUpdate.
    /// </summary>
    private float _isSelect = -1f;
    /// <summary>
    /// Teleport partner id from the level data, -1 when absent. Exposed only through TeleportPair,
    /// and only while a teleport marker is set.
    /// </summary>
    private int _pair;

    private Transform _self;
    private Transform _selfStone;

    public static Vector3 Up;
    public static Vector3 Right;

    private JSONNode _data;
    private FlyRewardItem _fly;

    private StoneCell _explosion;
    private Coroutine _explosionApply;
    private TweenMoveTo _explosionMove;

    private bool _destroyTeleport;
    /// <summary>
    /// Enumerator for ProcessDestroy. It is advanced by hand from FixedUpdate while _isDestroy is
    /// set, not run as a Unity coroutine.
    /// </summary>
    private IEnumerator _destroyIt;
    private bool _destroyCleanUp;
    private float _destroyDelay;

    private bool _markedEmpty;
    private bool _river;
    private bool _teleporting;

    private bool _canMove;


    private const float StoneSpeed = 15f;
    private const float RiverSpeed = 5f;

    private StoneCell _statueHead;
    private StoneCell _statueTail;

    private M3BkgCell _bkgHoney;
    private TweenSequence _tips;

    private void Awake()
    {
        _hidden = GetChild<Image>("hidden");
        _ground = GetChild<Image>("ground");
        _extGround = GetChild<TiledStone>("ext_ground");
        _stone = GetChild<Image>("stone");
        _top = GetChild<Image>("top");
        _special = GetChild<Image>("special");
        _editor = GetChild<Image>("editor");

        // Treated as a hole until Setup reads real layer data.
        IsHole = true;

        _self = transform;
        _selfStone = _stone.transform;
        _anims = _stone.GetComponent<Animation>();
    }

    public void Clean()
    {
        Setup(new JSONNode(), false);
    }

    public JSONNode Data => _data;

    /// <summary>
    /// Rebuilds the cell from level data and resets the stone transform. edt selects editor mode,
    /// which keeps StoneRandom unrolled and shows the _l5 marker.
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

        _l0 = (Elements)_data.GetInt("l0");
        _l1 = (Elements)_data.GetInt("l1");
        _l2 = (Elements)_data.GetInt("l2");
        _stash = _data.GetInt("stash");
        _l4 = (Elements)_data.GetInt("l4");
        _l5 = (Elements)_data.GetInt("l5");

        _pair = _data.GetInt("pair", -1);

        _movesCount = _data.GetInt("moves");

        // Space and honey ground cannot hold stones or overlays, so those layers are cleared
        // before IsHole is derived.
        if (_l2 == Elements.Space || _l2 == Elements.Honey)
        {
            _l0 = Elements.None;
            _l1 = Elements.None;
        }

        IsHole = _l0 == 0 && _l1 == 0 && _l2 == 0;
        if (_l1 == Elements.StoneRandom)
        {
            // Outside the editor, the random stone is rolled through SyncRand and rerolled while
            // it lands on a SkipColors entry.
            if (!edt)
            {
                do
                {
                    _l1 = (Elements)Helper.SyncRand(1, 6);
                } while (Array.IndexOf(SkipColors, _l1) != -1);
            }

            _isRandom = true;
        }
        else
        {
            _isRandom = false;
        }

        Color = (int)_l1;

        // Recomputes sprites and _canMove from the freshly loaded layers before the name and
        // animation reset.
        UpdateState(edt);

        var x = data.GetInt("x");
        var y = data.GetInt("y");

        name = "cell[" + x + "," + y + "]";

        StopAnims();
    }

    /// <summary>
    /// Turns this cell into a flying copy of content that travels from the from cell toward the to
    /// transform via FlyRewardItem. The cell's own layers are cleared so only the flown item shows.
    /// </summary>
    public void SetupFly(Elements content, StoneCell from, Transform to, bool jump, float speedK)
    {
        _hidden.enabled = false;
        _statueHead = null;
        _statueTail = null;

        if (_chain.activeSelf) _chain.SetActive(false);

        // One-hit granite and ice are shown as their two-hit variants while flying.
        if (content == Elements.Granite1Hp) content = Elements.Granite2Hp;
        if (content == Elements.Ice1Hp) content = Elements.Ice2Hp;

        _l0 = Elements.None;
        _l1 = Elements.None;
        _l2 = Elements.None;
        _stash = 0;


        // A statue is drawn with the _hidden image, centered and sorted above neighbours, instead
        // of through a layer sprite.
        if (content == Elements.Statue)
        {
            _hidden.sprite = M3Storage.Storage.Elements[19];
            _hidden.SetNativeSize();
            _hidden.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            _hidden.rectTransform.anchoredPosition = Vector3.zero;
            _hidden.rectTransform.localEulerAngles = new Vector3(0f, 0f, 0f);

            _hidden.enabled = true;

            var c = _hidden.GetComponent<Canvas>();
            c.overrideSorting = true;
            c.sortingOrder = 5;

            _hidden.GetComponent<Animation>().Play("Dragon_2");
        }
        else
        {
            _l0 = content;
        }

        UpdateState();
        _stone.SetNativeSize();

        StopAnims();

        // The FlyRewardItem is added and its OnAction hooked only once, so repeat flights reuse it
        // without stacking handlers.
        if (_fly == null)
        {
            _fly = gameObject.AddComponent<FlyRewardItem>();
            _fly.OnAction += OnFlyAction;
        }

        if (_spriteAnimation != null) _spriteAnimation.SetOrderInLayer(5);
        if (_spine != null) _spine.GetComponent<MeshRenderer>().sortingOrder = 5;

        // Pops the item in from zero scale over 0.1 s while the flight starts.
        _selfStone.localScale = Vector3.zero;
        new TweenScale(0.1f, _selfStone, 1f).DoAlive();

        // With jump, the cell first rises by half of Up over 0.3 s and only then starts the flight
        // from the source cell.
        if (jump)
        {
            new TweenSequence()
                .Add(new TweenMoveTo(0.3f, _self, Pos + Up * 0.5f))
                .Add(new TweenWait(0f, arg => _fly.Setup(from._self, to, 0, speedK)));
        }
        else
        {
            _fly.Setup(from._self, to, 0, speedK);
        }
    }

    /// <summary>
    /// Runs when the flight reports its action: it clears every layer and hides the cell 0.2 s
    /// later.
    /// </summary>
    private void OnFlyAction(int arg0, GameObject arg1)
    {
        _l0 = Elements.None;
        _l1 = Elements.None;
        _l2 = Elements.None;
        _stash = 0;


        _hidden.enabled = false;

        UpdateState();

        new TweenWait(0.2f, arg => Visible = false).DoAlive();
    }

    /// <summary>
    /// A playable cell with no stone. Honey, dirt, space, holes and a pending honey background all
    /// count as non-empty, so nothing refills such a cell.
    /// </summary>
    public bool IsEmpty => (_l1 == 0 || _l1 == Elements.Empty) && !IsHole && !IsSpace && !IsHoney && _bkgHoney == null && !IsDirth;

    public bool IsMarkedEmpty => _markedEmpty;

    public bool IsHole { get; private set; }

    public bool IsMoved => _moved || _path.Count > 0;

    public bool IsDestroyed => _isDestroy;

    public bool IsCollect => _isCollect;

    public Elements Stone => _l1;

    public Elements Top => _l0;

    public bool IsChain => _l0 == Elements.Chain1Hp;

    public bool IsLock => _l1 == Elements.LockRed || _l1 == Elements.LockYellow;

    public bool IsIce => _l0 == Elements.Ice1Hp || _l0 == Elements.Ice2Hp;

    public bool IsRandom => _isRandom;

    public bool IsBomb => _l1 == Elements.SmallBomb || _l1 == Elements.BigBomb;

    public bool IsBush => _l2 == Elements.Bush1Hp || _l2 == Elements.Bush2Hp;

    public bool IsBox => _l1 == Elements.Box1Hp || _l1 == Elements.Box2Hp;

    public bool IsSpawnPoint => _l5 == Elements.SpawnPoint;
    public bool IsColorSpawnPoint => _l5 == Elements.ColorSpawnPoint;

    public bool IsSpace => _l2 == Elements.Space || _l1 == Elements.Island;
    public bool IsHoney => _l2 == Elements.Honey;
    public bool IsDirth => _l2 == Elements.LastColorBox;
    public bool IsWater => _l2 == Elements.WaterE || _l2 == Elements.WaterW || _l2 == Elements.WaterN || _l2 == Elements.WaterS;
    public bool IsGrowing => _l1 == Elements.Growing1 || _l1 == Elements.Growing2 || _l1 == Elements.Growing3;

    public bool IsTeleport => _l4 == Elements.Teleport || _l4 == Elements.TeleportOut;
    public bool IsTeleportIn => _l4 == Elements.Teleport;
    public bool IsTeleportOut => _l4 == Elements.TeleportOut;
    /// <summary>
    /// -1 unless a teleport marker is present, so a stale pair id from the data is never used.
    /// </summary>
    public int TeleportPair => IsTeleport ? _pair : -1;

    public bool IsGranite => _l1 == Elements.Granite1Hp || _l1 == Elements.Granite2Hp;
    public bool IsIncMove => _l1 == Elements.IncMove;

    public bool IsIceMaker => _l1 == Elements.IceMaker || _l1 == Elements.FrostDragonLeft || _l1 == Elements.FrostDragonRight;

    /// <summary>
    /// Relies on the color-box values lying in the range from FirstColorBox up to, but not
    /// including, LastColorBox in the Elements enum.
    /// </summary>
    public bool IsColorBox => _l1 >= Elements.FirstColorBox && _l1 < Elements.LastColorBox;

    public bool IsGinseng => _l1 == Elements.Ginseng;

    public bool IsUsin => _l1 >= Elements.Blue && _l1 <= Elements.Brown || _l1 == Elements.Flower;

    public bool IsColorUsin => _l1 >= Elements.Blue && _l1 <= Elements.Brown;

    public bool IsJarHoney => _l1 == Elements.JarHoney;

    public bool HaveStatue => _statueHead != null;

    /// <summary>
    /// Checks the stone layer first, then ground and top. Asking for Ice1Hp matches either ice
    /// strength.
    /// </summary>
    public bool HaveContent(Elements content)
    {
        if (_l1 == content) return true;
        if (content == Elements.Ice1Hp) return IsIce;
        if (_l2 == content) return true;
        if (_l0 == content) return true;
        return false;
    }

    public bool HaveStash(Dir dir)
    {
        if (dir == Dir.N) return (_stash & 1) != 0;
        if (dir == Dir.E) return (_stash & 2) != 0;
        if (dir == Dir.S) return (_stash & 4) != 0;
        if (dir == Dir.W) return (_stash & 8) != 0;
        return false;
    }

    public bool IsWaterDir(Dir dir)
    {
        if (dir == Dir.N) return _l2 == Elements.WaterN;
        if (dir == Dir.E) return _l2 == Elements.WaterE;
        if (dir == Dir.W) return _l2 == Elements.WaterW;
        if (dir == Dir.S) return _l2 == Elements.WaterS;
        return false;
    }

    /// <summary>
    /// Maps stone content to a matchable color: Blue..Brown keep their value, FirstColor becomes
    /// First, and anything else (boxes, bombs, None) becomes 0.
    /// </summary>
    public int Color
    {
        get => _color;
        private set
        {
            if (value >= (int)Elements.Blue && value <= (int)Elements.Brown)
            {
                _color = value;
            }
            else if (value == (int)Elements.FirstColor)
            {
                _color = (int)Elements.First;
            }
            else
            {
                if (_l1 == Elements.Flower)
                {
                    Debug.Log("!!!!");
                } 
                _color = 0;
            }
        }
    }

    public int MovesCount => _movesCount;

    /// <summary>
    /// Rebuilds every visual from the layer fields and refreshes _canMove. It returns early while
    /// _ground is unset, which happens before Awake has run.
    /// </summary>
    void UpdateState(bool edt = false)
    {
        if (_ground == null) return;

        UpdateCanMove();

        // A dirt box that has been moved shows its ground sprite on the stone image below, so the
        // ground image itself is hidden.
        if (IsDirth && _moved)
        {
            _ground.enabled = false;
        }
        else
        {
            _ground.enabled = _l2 > Elements.None && !IsSpace && !IsHoney && !IsDirth;
        }

        // Sprites are looked up by enum value, so Elements values double as indices into the
        // storage sprite table.
        _ground.sprite = M3Storage.Storage.Elements[(int)_l2];
        _extGround.SetupStash(_stash);

        _stone.enabled = (int)_l1 > 0 && _l1 != Elements.Empty;
        _stone.sprite = M3Storage.Storage.Elements[(int)_l1];

        // Any previously borrowed Spine object is deactivated and released before the current
        // content may borrow a new one.
        if (_usin != null)
        {
            if (_usin.activeSelf) _usin.SetActive(false);
            _usin = null;
        }

        if (_l1 >= Elements.Blue && _l1 <= Elements.Brown)
        {
            // Colored stones borrow a pooled Spine object indexed by color minus one, and the flat
            // stone image is hidden.
            _usin = M3Storage.Storage.GetUsin((int)_l1 - 1, _selfStone);
            _spine = _usin.GetComponentInChildren<SkeletonAnimation>();
            _stone.enabled = false;
            _spine.GetComponent<MeshRenderer>().sortingOrder = 1;
        }

        if (_l1 == Elements.Ginseng)
        {
            _usin = M3Storage.Storage.GetGinseng(_selfStone);
            _ginseng = _usin.GetComponentInChildren<SkeletonAnimation>();
            _stone.enabled = false;
            _ginseng.GetComponent<MeshRenderer>().sortingOrder = 1;

            _ginseng.state.SetAnimation(0, "Idle", true);
        }

        if (_l1 == Elements.Flower)
        {
            _usin = M3Storage.Storage.GetFlower(_selfStone);
            _spine = _usin.GetComponentInChildren<SkeletonAnimation>();
            _stone.enabled = false;
            _spine.GetComponent<MeshRenderer>().sortingOrder = 1;
        }

        if (IsDirth && _moved)
        {
            _stone.enabled = true;
            _stone.sprite = M3Storage.Storage.Elements[(int)_l2];
        }

        if (_incMove != null)
        {
            _incMove.Visible = false;
            _incMove = null;
        }

        if (IsIncMove)
        {
            _stone.enabled = false;
            _incMove = M3Storage.Storage.GetIncMove(_selfStone);
            _incMove.Setup(_movesCount);
        }

        // The chain grow animation plays only when the chain object is first activated. A chain
        // that is already visible keeps idling.
        if (_l0 == Elements.Chain1Hp)
        {
            if (!_chain.activeSelf)
            {
                _chain.SetActive(true);
                var a = _chain.GetComponentInChildren<SkeletonAnimation>();
                a.state.SetAnimation(0, "grow", false);
                a.state.AddAnimation(0, "idle", true, 0);
            }
        }
        else if (_chain.activeSelf)
        {
            _chain.SetActive(false);
        }

        _top.enabled = _l0 > Elements.None && _l0 != Elements.Chain1Hp;
        // Dirt2Hp uses an alternate sprite half the time, rolled with UnityEngine.Random rather
        // than SyncRand.
        if (_l0 == Elements.Dirth2Hp && Random.Range(0, 100) < 50)
        {
            _top.sprite = M3Storage.Storage.Dirth2Hp;
        }
        else
        {
            _top.sprite = M3Storage.Storage.Elements[(int)_l0];
        }

        // The teleport effect is taken from GetEffect once, parented to the cell and reused. It is
        // hidden and released when the marker goes away.
        if (IsTeleport)
        {
            if (_teleportFx == null)
            {
                _teleportFx = GetEffect();
                _teleportFx.transform.position = Pos;
                _teleportFx.Visible = true;
                _teleportFx.Setup(Elements.None);
                _teleportFx.transform.SetParent(_self);
            }

            _teleportFx.ShowTeleport(_l4 == Elements.Teleport, _l4 == Elements.TeleportOut);
        }
        else if (_teleportFx != null)
        {
            _teleportFx.ShowTeleport(false, false);
            _teleportFx.Visible = false;
            _teleportFx = null;
        }

        // The _l5 marker is drawn only in editor mode.
        _editor.sprite = edt ? M3Storage.Storage.Elements[(int)_l5] : null;
        _editor.enabled = edt && _l5 != Elements.None;
    }

    /// <summary>
    /// Borrows an effect from GetEffect, plays it at this cell and deactivates its GameObject after
    /// duration seconds.
    /// </summary>
    void PlayChipFx(Elements element, float duration = 1f)
    {
        JemEffects fx = GetEffect();
        fx.transform.position = Pos;
        fx.Visible = true;
        fx.Setup(element);
        new TweenWait(duration, x =>
            {
                if (x != null)
                {
                    x.SetActive(false);
                }
            },
            fx.gameObject).DoAlive();
    }

    /// <summary>
    /// Delay grows with distance at 30 units per second. For example, a cell 6 units from the bomb
    /// is removed 0.2 s later.
    /// </summary>
    public void DoBombDestroy(Vector3 bombPos)
    {
        float dist = (Pos - bombPos).magnitude;
        DoDestroy(false, dist / 30f);
    }

    /// <summary>
    /// Spreads a blast wave through neighbours recursively. A cell that already has an explosion,
    /// or is moving, being destroyed or emptying, stops the spread, as does a distance beyond
    /// force. The _explosion guard also keeps the recursion from revisiting cells.
    /// </summary>
    public void ApplyExplosion(StoneCell bomb, float force)
    {
        if (!CanMove || _explosion != null || _moved || _isDestroy || _markedEmpty) return;

        var dist = (Pos - bomb.Pos).magnitude;
        if (dist > force) return;

        _explosion = bomb;
        _explosionApply = StartCoroutine(ProcessApplyExplosion(dist, force));

        for (var i = 0; i < Neighbours.Length; i++)
        {
            Neighbours[i].ApplyExplosion(bomb, force);
        }
    }

    /// <summary>
    /// Waits dist / 30 s, then picks a shake by power = 1 - dist / force. For example, dist 3 and
    /// force 7 gives about 0.57 and plays "usin_expl_2". It then pushes the stone outward by up to
    /// one unit and tweens it back.
    /// </summary>
    private IEnumerator ProcessApplyExplosion(float dist, float force)
    {
        yield return new WaitForSeconds(dist / 30f);

        var pwr = 1f - dist / force;

        if (_anims != null)
        {
            if (pwr < 0.33f)
            {
                _anims.Play("usin_expl_3");
            }
            else if (pwr < 0.66f)
            {
                _anims.Play("usin_expl_2");
            }
            else
            {
                _anims.Play("usin_expl_1");
            }
        }

        PlayAwake();

        if (_explosion != null)
        {
            var dx = 1f;
            _explosionMove = new TweenMoveTo(0.15f, _selfStone, Pos + (Pos - _explosion.Pos).normalized * dx * (1f - dist / force));
            _explosionMove.DoAlive();
            while (!_explosionMove.IsDone) yield return null;
        }
        _explosionMove = new TweenMoveTo(0.15f, _selfStone, Pos);
        _explosionMove.DoAlive();
        while (!_explosionMove.IsDone) yield return null;

        StopAnims();
        PlaySleep();
        StopApplyExplosion();
    }

    /// <summary>
    /// Cancels both the explosion coroutine and its tween. DropTo, Swap, Spawn and DoDestroy call
    /// it so a shake never fights a new movement.
    /// </summary>
    private void StopApplyExplosion()
    {
        _explosion = null;
        if (_explosionApply != null)
        {
            StopCoroutine(_explosionApply);
            _explosionApply = null;
        }
        if (_explosionMove != null)
        {
            _explosionMove.Stop();
            _explosionMove = null;
        }
    }

    /// <summary>
    /// Takes one hit off a bush: two hits become one, and one hit becomes none. Removal is reported
    /// only when the bush is fully gone.
    /// </summary>
    public void DestroyBush()
    {
        PlayChipFx(_l2);

        _l2 = _l2 == Elements.Bush2Hp ? Elements.Bush1Hp : Elements.None;

        // Reveals the statue image once its covering bush is down to one hit or gone, then checks
        // whether the statue is free.
        if (!IsBush || _l2 == Elements.Bush1Hp)
        {
            if (_statueHead != null)
            {
                _statueHead._hidden.enabled = true;

                CheckStatue();
            }
        }

        if (_l2 == Elements.None)
        {
            OnPreDestroy(this, Elements.Bush1Hp);
            OnDestroy(this, Elements.Bush1Hp);
        }

        UpdateState();
    }

    /// <summary>
    /// A statue is freed only when neither its head nor its tail cell is still a bush. Both cells'
    /// _statueHead links are cleared whichever of them calls this.
    /// </summary>
    private void CheckStatue()
    {
        if (_statueHead != null && !_statueHead.IsBush && !_statueHead._statueTail.IsBush)
        {
            OnPreDestroy(_statueHead, Elements.Statue);
            _statueHead._hidden.enabled = false;
            if (_statueHead._statueTail == this)
            {
                _statueHead._statueHead = null;
                _statueHead = null;
            }
            else
            {
                _statueHead._statueTail._statueHead = null;
                _statueHead = null;
            }
        }
    }

    /// <summary>
    /// DoDestroy zeroes _newL1, so the two-hit downgrade must be assigned afterwards.
    /// </summary>
    public void DestroyGranite()
    {
        DoDestroy();
        _newL1 = _l1 == Elements.Granite2Hp ? (int)Elements.Granite1Hp : (int)Elements.None;
    }

    public void SpawnBomb(Elements bomb, float delay)
    {
        DoDestroy(false, delay);
        _newL1 = (int)bomb;
    }

    /// <summary>
    /// Only arms the destroy sequence; FixedUpdate advances it. A second call while a destroy is
    /// running is ignored, but a caller's later _newL1 assignment still takes effect.
    /// </summary>
    public void DoDestroy(bool cleanup = false, float delay = 0f, bool teleport = false)
    {
        if (_isDestroy) return;

        StopApplyExplosion();

        _newL1 = 0;
        _isDestroy = true;
        _destroyCleanUp = cleanup;
        _destroyDelay = delay;
        _destroyTeleport = teleport;
        _destroyIt = ProcessDestroy();
    }

    private IEnumerator ProcessDestroy()
    {
        _isDestroy = true;
        // Counts down the delay in fixed steps. With delay 0.05 and a 0.02 step it yields twice,
        // then sets -1 and continues in the same step. A zero delay proceeds at once.
        while (_destroyDelay > -0.5f)
        {
            _destroyDelay -= Time.fixedDeltaTime;
            if (_destroyDelay < 0f)
            {
                _destroyDelay = -1f;
            }
            else
            {
                yield return null;
            }
        }

        var duration = _destroyCleanUp ? 0f : IsBomb ? 0.2f : 0.12f;

        _isRandom = false;

        // A bush is hit only when no barrier-type stone sits on it and this is not a cleanup.
        if (!IsBox && !IsLock && !IsColorBox && IsBush && !_destroyCleanUp && !IsGranite)
        {
            DestroyBush();
        }

        // A bomb starts the blast wave with force 11 for a big bomb and 7 for a small one.
        if (IsBomb && !_destroyCleanUp)
        {
            for (var i = 0; i < Neighbours.Length; i++)
            {
                Neighbours[i].ApplyExplosion(this, Stone == Elements.BigBomb ? 11f : 7f);
            }
        }

        if (!_destroyTeleport)
        {
            if (IsHoney || IsDirth)
            {
                PlayChipFx(_l2);
            }
            else
            {
                PlayChipFx(_l1);
            }

            PlayDestroySound();
        }

        StopAnims();

        // Cleanup destroys report nothing to listeners and leave statues alone.
        if (!_destroyCleanUp)
        {
            OnPreDestroy(this, IsHoney ? _l2 : _l1);
            CheckStatue();
        }

        var scale = new TweenScale(duration, _selfStone, 0f);
        scale.SetEasy(Tween.EaseOutBack);
        scale.IsFixed = true;
        scale.DoAlive();
        while (!scale.IsDone) yield return null;

        if (!_destroyCleanUp)
        {
            var delay = 0.1f;
            while (delay > 0f)
            {
                delay -= Time.fixedDeltaTime;
                yield return null;
            }
        }

        _selfStone.localScale = Vector3.one;

        if (!_destroyCleanUp) OnDestroy(this, IsHoney ? _l2 : _l1);

        // A collected colored stone damages its four side neighbours using its own color. This
        // must happen before _l1 is replaced below.
        if (_isCollect)
        {
            _isCollect = false;
            if (IsUsin)
            {
                Neighbours[(int)Dir.N].OnNeighbourCollect(_l1);
                Neighbours[(int)Dir.S].OnNeighbourCollect(_l1);
                Neighbours[(int)Dir.E].OnNeighbourCollect(_l1);
                Neighbours[(int)Dir.W].OnNeighbourCollect(_l1);
            }
        }

        if (_destroyTeleport)
        {
            _destroyTeleport = false;
            _l0 = Elements.None;
        }

        _movesCount = 0;

        if (IsHoney || IsDirth)
        {
            OnChangeGround(this, Elements.None);
            _l2 = Elements.None;
        }

        // Installs the replacement content, 0 unless a caller set _newL1, and clears _isDestroy so
        // the cell can be destroyed again.
        _l1 = (Elements)_newL1;
        Color = (int)_l1;

        UpdateState();

        _isDestroy = false;
    }

    private void PlayDestroySound()
    {
        switch (_l1)
        {
            case Elements.BigBomb:
                ScreenManager.PlaySoundFx("big_bomb");
                break;
            case Elements.SmallBomb:
                ScreenManager.PlaySoundFx("small_bomb");
                break;
            case Elements.Box1Hp:
                ScreenManager.PlaySoundFx("barricade_destroy");
                break;
        }
    }

    /// <summary>
    /// Damage goes to the strongest top layer first: a chain is removed, two-hit ice drops to one
    /// hit, one-hit ice is removed. Only an uncovered colored stone is collected and replaced by
    /// newL1.
    /// </summary>
    public void Collect(int newL1, bool bigCombo = false)
    {
        if (_l0 == Elements.Chain1Hp)
        {
            PlayChipFx(_l0);

            OnPreDestroy(this, _l0);
            OnDestroy(this, _l0);
            _l0 = Elements.None;
            UpdateState();
            ScreenManager.PlaySoundFx("chain_usin");
        }
        else if (_l0 == Elements.Ice2Hp)
        {
            _l0 = Elements.Ice1Hp;
            UpdateState();
        }
        else if (_l0 == Elements.Ice1Hp)
        {
            PlayChipFx(_l0);

            OnPreDestroy(this, _l0);
            OnDestroy(this, _l0);
            _l0 = Elements.None;
            UpdateState();
        }
        else if (Color != 0)
        {
            switch (_l1)
            {
                case Elements.Blue:
                    ScreenManager.PlaySoundFx("usin_water", 2);
                    break;
                case Elements.Red:
                    ScreenManager.PlaySoundFx("usin_fire", 2);
                    break;
                case Elements.FirstColor:
                    ScreenManager.PlaySoundFx("usin_nature", 2);
                    break;
                case Elements.Brown:
                    ScreenManager.PlaySoundFx("usin_ground", 2);
                    break;
                case Elements.Yellow:
                    ScreenManager.PlaySoundFx("usin_metal", 2);
                    break;
            }

            _isCollect = true;

            // A big combo delays the removal by 0.2 s. Color is cleared at once so the stone stops
            // matching while it animates out.
            DoDestroy(false, bigCombo ? 0.2f : 0f);

            Color = (int)Elements.None;
            _newL1 = newL1;
        }
    }

    /// <summary>
    /// Pulls the stone into the bomb's position over 0.2 s with a trail effect. It runs for cells
    /// already being destroyed, or for movable cells when checkDestroy is false.
    /// </summary>
    public void FlyToBomb(StoneCell bomb, bool checkDestroy)
    {
        if (_isDestroy || !checkDestroy && CanMove)
        {
            JemEffects chip = GetEffect();
            chip.transform.position = Pos;
            chip.Visible = true;
            chip.Setup(Elements.Statue);
            chip.SetupCombo(bomb.Pos);

            _moved = true;
            new TweenWait(0.2f, x =>
                {
                    chip.Visible = false;
                    _moved = false;
                }).DoAlive();

            new TweenMoveTo(0.2f, _selfStone, bomb.Pos).DoAlive();
        }
    }

    /// <summary>
    /// Applies the side effect of a neighbour's collection. Ice, chain and lock shield the cell;
    /// otherwise the first matching obstacle in the chain below takes damage.
    /// </summary>
    public void OnNeighbourCollect(Elements nContent)
    {
        if (IsIce || IsChain || IsLock)
        {
            return;
        }
        else if (_l1 == Elements.Nut)
        {
            DoDestroy();
        }
        else if (_l1 == Elements.Granite1Hp)
        {
            DestroyGranite();
        }
        else if (_l1 == Elements.Box1Hp)
        {
            DoDestroy();
        }
        else if (_l1 == Elements.Box2Hp)
        {
            PlayChipFx(_l1);

            _l1 = Elements.Box1Hp;
            UpdateState();

            ScreenManager.PlaySoundFx("barricade_damage");
        }
        else if (IsGrowing)
        {
            // Advances the growth stage by one enum step. Past Growing3 the stone becomes a fixed
            // content value and OnGrowing fires.
            var next = (int)_l1 + 1;
            if (next > (int)Elements.Growing3)
            {
                next = 0x22;
                OnGrowing(this);
            }

            _l1 = (Elements)next;
            UpdateState();
        }
        else if (IsHoney)
        {
            OnPreDestroy(this, Elements.Honey);
            DoDestroy();
            OnDestroy(this, Elements.Honey);
        }
        else if (IsDirth)
        {
            if (_l0 == Elements.Dirth2Hp)
            {
                _l0 = Elements.None;
                UpdateState();
            }
            else
            {
                if (_l1 == Elements.DirthJem)
                {
                    OnPreDestroy(this, Elements.DirthJem);
                    _l1 = Elements.None;
                    OnDestroy(this, Elements.DirthJem);
                }
                OnPreDestroy(this, Elements.LastColorBox);
                DoDestroy();
                OnDestroy(this, Elements.LastColorBox);
            }
        }
        else if (IsIncMove)
        {
            DoDestroy();
        }
        //barricades from the color layer condition
        else if (IsColorBox)
        {            
            // A color box breaks from a small bomb or from a stone of its own color.
            var b = nContent == Elements.SmallBomb;
            b = b || (nContent == Elements.Blue &&
                      (_l1 == Elements.BlueBox1Hp || _l1 == Elements.BlueBox2Hp));
            b = b || (nContent == Elements.Brown &&
                      (_l1 == Elements.BrownBox1Hp || _l1 == Elements.BrownBox2Hp));
            b = b || (nContent == Elements.FirstColor &&
                      (_l1 == Elements.FirstColorBox || _l1 == Elements.GreenBox2Hp));
            b = b || (nContent == Elements.Red && (_l1 == Elements.RedBox1Hp || _l1 == Elements.RedBox2Hp));
            b = b || (nContent == Elements.Yellow &&
                      (_l1 == Elements.YellowBox1Hp || _l1 == Elements.YellowBox2Hp));
            if (b)
            {
                var type = _l1 == Elements.BlueBox1Hp || _l1 == Elements.FirstColorBox ||
                           _l1 == Elements.BrownBox1Hp || _l1 == Elements.RedBox1Hp || _l1 == Elements.YellowBox1Hp
                    ? 1
                    : 2;
                if (type == 1)
                {
                    //если ящики первого типа 
                    DoDestroy();
                }
                else
                {
                    //если ящики второго типа - то разрушаем только 1-ый их слой
                    PlayChipFx(_l1);

                    // Relies on each two-hit box sitting right after its one-hit variant in the
                    // Elements enum.
                    _l1 = _l1 - 1;
                    UpdateState();

                    ScreenManager.PlaySoundFx("barricade_damage");
                }
            }
        }
        else if (_l1 == Elements.Ginseng)
        {
            _ginseng.skeleton.SetToSetupPose();
            _ginseng.state.SetAnimation(0, "tap", false);
            _ginseng.state.AddAnimation(0, "Idle", true, 0);

            OnPreDestroy(this, Elements.Ginseng);
            OnDestroy(this, Elements.Ginseng);
        }
    }

    /// <summary>
    /// Moves this cell's content into to and animates the drop. Without river the source cell is
    /// cleared 0.03 s plus delay later and reads as marked-empty meanwhile.
    /// </summary>
    public void DropTo(StoneCell to, float delay, float duration, bool river = false)
    {
        StopAnims();
        to.StopAnims();

        StopApplyExplosion();
        to.StopApplyExplosion();

        if (to != this)
        {
            _stone.enabled = false;

            if (_usin != null)
            {
                if (_usin.activeSelf) _usin.SetActive(false);
                _usin = null;
            }

            // A moving dirt box carries its ground layer with it, and the source reports that its
            // ground is gone.
            if (IsDirth)
            {
                to._l2 = _l2;
                _l2 = Elements.None;
                OnChangeGround(this, Elements.None);
            }

            // The target's chain is kept unless the source has a top layer or this is a river
            // move, in which case the source's top overwrites it.
            if (!to.IsChain) to._l0 = _l0;
            to._l1 = _l1;
            to._movesCount = _movesCount;

            if (_l0 != 0 || river)
            {
                to._l0 = _l0;
                if (to._l0 == Elements.Chain1Hp && !to._chain.activeSelf)
                {
                    to._chain.SetActive(true);
                }
            }

            to.UpdateColor();

            to._selfStone.position = _selfStone.position;

            if (!river)
            {
                _markedEmpty = true;
                new TweenWait(0.03f + delay, x =>
                {
                    Color = 0;
                    _markedEmpty = false;
                    _l1 = Elements.None;
                    _l0 = Elements.None;
                    _movesCount = 0;
                    UpdateState();
                }).DoAlive();
            }
        }

        // A resting stone gets a two-point path from its copied position to the target. A stone
        // already in motion hands its remaining waypoints to the target, so the fall continues
        // without a jump.
        if (!_moved)
        {
            to._path.Clear();
            to._path.Add(to._selfStone.position);
            to._path.Add(to.Pos);
        }
        else
        {
            _selfStone.position = Pos;

            _moved = false;
            PlaySleep();

            to._path.Clear();
            to._path.InsertRange(0, _path);
            to._path.Add(to.Pos);
            _path.Clear();
        }

        to._moved = true;
        to.UpdateState();
        to._river = river;

        to.PlayAwake();
    }

    /// <summary>
    /// Places content at position and slides it to this cell at river speed. _river also blocks
    /// CanMove until FixedUpdate finishes the path.
    /// </summary>
    public void DropFrom(float delay, float duration, Elements l0, Elements l1, Vector3 position)
    {
        StopAnims();

        _l1 = l1;
        _l0 = l0;
        if (_l0 == Elements.Chain1Hp && _chain.activeSelf)
        {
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
    /// Receives teleported content. DoTeleport shrinks it at position, snaps it to this cell and
    /// grows it back. CanMove stays false until then.
    /// </summary>
    public void Teleport(float delay, float duration, Elements l0, Elements l1, int movesCount, Vector3 position)
    {
        StopAnims();

        _l1 = l1;
        _l0 = l0;
        _movesCount = movesCount;
        if (_l0 == Elements.Chain1Hp && !_chain.activeSelf)
        {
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

    /// <summary>
    /// Each half of the scale animation takes duration / 2. For example, 0.4 gives 0.2 s to shrink
    /// and 0.2 s to grow.
    /// </summary>
    private IEnumerator DoTeleport(float duration)
    {
        var tween = new TweenScale(duration * 0.5f, _selfStone, 0.01f);
        tween.DoAlive();
        while (!tween.IsDone)
            yield return null;

        _selfStone.position = Pos;

        tween = new TweenScale(duration * 0.5f, _selfStone, 1f);
        tween.DoAlive();
        while (!tween.IsDone)
            yield return null;

        _teleporting = false;

        _moved = false;
        PlaySleep();
    }

    public void UpdateColor()
    {
        Color = (int)_l1;
    }

    /// <summary>
    /// Exchanges stone, top and move count at once, then starts each stone at the other cell's old
    /// position and tweens both home over 0.2 s. Colors stay 0 until each tween ends, so no match
    /// is found mid-swap. OnSwap fires once per cell.
    /// </summary>
    public void Swap(StoneCell to)
    {
        Elements l1 = to._l1;
        Elements l0 = to._l0;
        int mc = to._movesCount;
        Vector3 p = to._selfStone.position;

        to._l1 = _l1;
        to._l0 = _l0;
        to._movesCount = _movesCount;
        to.UpdateState();
        to._selfStone.position = _selfStone.position;
        to._moved = true;
        to.PlayAwake();
        to.PlayChipFx(Elements.None);

        _l1 = l1;
        _l0 = l0;
        _movesCount = mc;
        UpdateState();
        _selfStone.position = p;
        _moved = true;
        PlayAwake();
        PlayChipFx(Elements.None);

        StopApplyExplosion();
        to.StopApplyExplosion();

        Color = (int)Elements.None;
        to.Color = (int)Elements.None;

        new TweenSequence()
            .Add(new TweenMoveTo(0.2f, to._selfStone, to.Pos))
            .Add(new TweenWait(0, (x) =>
            {
                var sc = x.GetComponent<StoneCell>();
                sc.Color = (int)sc._l1;
                to._moved = false;
                to.PlaySleep();
                OnSwap(sc);
            }, to.gameObject));
        new TweenSequence()
            .Add(new TweenMoveTo(0.2f, _selfStone, Pos))
            .Add(new TweenWait(0, (x) =>
            {
                var sc = x.GetComponent<StoneCell>();
                sc.Color = (int)sc._l1;
                _moved = false;
                PlaySleep();
                OnSwap(this);
            }, gameObject));
    }

    /// <summary>
    /// Failed-swap animation: each stone goes to the other cell and back over 0.4 s in total while
    /// the layers stay unchanged.
    /// </summary>
    public void SwapSwap(StoneCell to)
    {
        StopApplyExplosion();
        to.StopApplyExplosion();

        to.PlayChipFx(Elements.None);
        PlayChipFx(Elements.None);

        _moved = true;

        new TweenSequence()
            .Add(new TweenWait(0, x => { PlayAwake(); }))
            .Add(new TweenMoveTo(0.2f, _selfStone, to.Pos))
            .Add(new TweenMoveTo(0.2f, _selfStone, Pos))
            .Add(new TweenWait(0, x =>
            {
                PlaySleep();
                _moved = false;
            }));

        to._moved = true;
        new TweenSequence()
            .Add(new TweenWait(0, x => { to.PlayAwake(); }))
            .Add(new TweenMoveTo(0.2f, to._selfStone, Pos))
            .Add(new TweenMoveTo(0.2f, to._selfStone, to.Pos))
            .Add(new TweenWait(0, x =>
            {
                to.PlaySleep();
                to._moved = false;
            }));
    }

    /// <summary>
    /// Swaps only the matchable colors, not the stone content.
    /// </summary>
    public void SwapColors(StoneCell to)
    {
        var t = to._color;
        to._color = _color;
        _color = t;
    }

    /// <summary>
    /// Fills the cell with content shown at Pos + offset. Ice1Hp means a random color stone under
    /// two-hit ice. Every spawned stone is marked random so ChangeColor may recolor it.
    /// </summary>
    public void Spawn(Vector3 offset, Elements content)
    {
        StopAnims();

        if (content == Elements.StoneRandom || content == Elements.Ice1Hp)
        {
            do
            {
                _l1 = (Elements)Helper.SyncRand(1, 6);
            } while (Array.IndexOf(SkipColors, _l1) != -1);
        }
        else
        {
            _l1 = content;
        }

        if (content == Elements.Ice1Hp) _l0 = Elements.Ice2Hp;

        _isRandom = true;
        Color = (int)_l1;

        _moved = false;
        PlaySleep();

        UpdateState();

        _selfStone.position = Pos + offset;

        StopApplyExplosion();
    }

    /// <summary>
    /// Combines the cached _canMove with transient states: holes, empty cells, pending clears,
    /// teleports and river moves can never move.
    /// </summary>
    public bool CanMove
    {
        get
        {
            if (IsHole) return false;
            if (IsEmpty || _markedEmpty || _teleporting || _river) return false;
            return _canMove;
        }
    }

    /// <summary>
    /// Cached by UpdateState. Boxes, granite, space, chains, growing stones, honey, ice makers,
    /// ginseng, honey jars and locks all block movement.
    /// </summary>
    private void UpdateCanMove()
    {
        _canMove = false;

        if (IsBox || IsColorBox) return;

        if (IsGranite) return;

        if (IsSpace) return;

        if (IsChain) return;

        if (IsGrowing) return;

        if (IsHoney) return;

        if (IsIceMaker || IsGinseng || IsJarHoney) return;

        if (_l1 == Elements.LockRed || _l1 == Elements.LockYellow) return;

        _canMove = true;
    }

    public bool IsWaitLastLine
    {
        get
        {
            if (_l1 == Elements.KeyRed || _l1 == Elements.KeyYellow) return true;

            if (_l1 == Elements.Potion) return true;

            return false;
        }
    }

    /// <summary>
    /// Only bombs react. Setting 0 tints the bomb gray, and FixedUpdate resets it to -1 (white)
    /// after about 0.5 s.
    /// </summary>
    public float Select
    {
        get { return _isSelect; }
        set
        {
            if (_l1 == Elements.SmallBomb || _l1 == Elements.BigBomb)
            {
                _isSelect = value;
                if (_isSelect > -0.5f)
                {
                    _stone.color = UnityEngine.Color.gray;
                }
                else
                {
                    _stone.color = UnityEngine.Color.white;
                }
            }
        }
    }

    /// <summary>
    /// The last waypoint counts as reached within three steps. At stone speed 15 with a 0.02 s
    /// step, one step is 0.3, so within 0.9 units.
    /// </summary>
    public bool IsPathFinished()
    {
        var pc = _path.Count;
        if (pc == 1)
        {
            var dd = (_river ? RiverSpeed : StoneSpeed) * Time.fixedDeltaTime;
            return (_path[0] - _selfStone.position).magnitude < 3f * dd;
        }

        return pc == 0;
    }

    private void FixedUpdate()
    {
        // A pending honey background is turned into honey ground once that background reports
        // honey.
        if (_bkgHoney != null && _bkgHoney.IsHoney)
        {
            _l2 = Elements.Honey;
            _bkgHoney = null;
        }

        if (_isDestroy)
        {
            _destroyIt.MoveNext();
        }

        if (_isSelect > -0.5f)
        {
            _isSelect += Time.fixedDeltaTime;
            if (_isSelect > 0.5f)
            {
                Select = -1f;
            }
        }

        // Spends a per-step distance budget along the path and can pass several waypoints in one
        // step. For example, with budget 0.3 and a waypoint 0.1 away, it snaps there and moves 0.2
        // toward the next.
        var dd = (_river ? RiverSpeed : StoneSpeed) * Time.fixedDeltaTime;
        while (_path.Count > 0 && dd > 0.0001f)
        {
            var v = _path[0] - _selfStone.position;
            var dv = v.magnitude;
            v = v.normalized;
            if (dv > dd)
            {
                _selfStone.position += v * dd;
                break;
            }

            dd -= dv;
            _selfStone.position = _path[0];

            _path.RemoveAt(0);

            // On arrival, color, flags and visuals are restored. A dirt box reports its new
            // ground, and the landing animation and sound play.
            if (_path.Count == 0)
            {
                UpdateColor();

                _moved = false;
                _river = false;

                if (IsDirth)
                {
                    OnChangeGround(this, Elements.LastColorBox);
                }

                UpdateState();
                PlaySleep();

                _anims.Play("usin_shmyak");
                ScreenManager.PlaySoundFx("usin_fall", 3);

                break;
            }
        }
    }

    /// <summary>
    /// Recolors a random stone to avoid its side neighbours. It starts at 1 and bumps c whenever N,
    /// E, S or W holds it, checking again from N for up to five rounds. With N=1, E=2, S=3, c ends
    /// at 4.
    /// </summary>
    public void ChangeColor()
    {
        if (!_isRandom || Color <= 0) return;

        {
            var c = 1;
            var i = 0;
            while (i < 5)
            {
                ++i;

                if (c == Neighbours[(int)Dir.N].Color)
                    ++c;
                else if (c == Neighbours[(int)Dir.E].Color)
                    ++c;
                else if (c == Neighbours[(int)Dir.S].Color)
                    ++c;
                else if (c == Neighbours[(int)Dir.W].Color)
                    ++c;
                else
                    break;
            }

            _l1 = (Elements)c;
        }

        // If the chosen color is barred, a random allowed color is rolled instead.
        if (Array.IndexOf(SkipColors, _l1) != -1)
        {
            do
            {
                _l1 = (Elements)Helper.SyncRand(1, 6);
            } while (Array.IndexOf(SkipColors, _l1) != -1);
        }

        Color = (int)_l1;

        UpdateState();
    }

    /// <summary>
    /// Links this bush with an east or south bush neighbour, starting at a random one and trying
    /// the other, as a two-cell statue. This cell becomes the head, so _statueHead points to itself
    /// here and to the head in the tail.
    /// </summary>
    public bool PlaceStatue()
    {
        if (!IsBush || _statueHead != null) return false;

        var a = new[]
        {
            Neighbours[(int)Dir.E],
            Neighbours[(int)Dir.S],
        };

        var ai = Helper.SyncRand(0, a.Length);
        var ali = ai;

        while (true)
        {
            if (a[ai].IsBush && a[ai]._statueHead == null)
            {
                _statueTail = a[ai];
                _statueTail._statueHead = this;
                break;
            }

            ai = (ai + 1) % a.Length;
            if (ai == ali) return false;
        }

        _hidden.sprite = M3Storage.Storage.Elements[19];
        _hidden.SetNativeSize();

        // East tail: the image is pivoted bottom-left and rotated 270 degrees. South tail: pivoted
        // top-left, unrotated.
        if (ai == 0)
        {
            _hidden.rectTransform.pivot = new Vector2(0f, 0f);
            _hidden.rectTransform.anchoredPosition = Vector3.zero;
            _hidden.rectTransform.localEulerAngles = new Vector3(0f, 0f, 270f);
        }
        else
        {
            _hidden.rectTransform.pivot = new Vector2(0f, 1f);
            _hidden.rectTransform.anchoredPosition = Vector3.zero;
            _hidden.rectTransform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }

        // The statue shows only once its head bush is down to one hit.
        _hidden.enabled = _l2 == Elements.Bush1Hp;
        _hidden.name = "dragon";

        _statueHead = this;

        return true;
    }

    /// <summary>
    /// Sets content into the layer it belongs to. StoneRandom cycles the color through 1..5: Color
    /// 3 becomes 4, and 5 or 0 becomes 1.
    /// </summary>
    public void ChangeContent(Elements content)
    {
        if (content == Elements.Bush1Hp || content == Elements.Bush2Hp || content == Elements.Space || content == Elements.Honey)
        {
            _l2 = content;
        }
        else if (content == Elements.Chain1Hp)
        {
            _l0 = content;
        }
        else if (content == Elements.Ice2Hp || content == Elements.Ice1Hp)
        {
            _l0 = content;
        }
        else if (content == Elements.StoneRandom)
        {
            _l1 = (Elements)(1 + ((Color - 1 + 1) % 5));
            Color = (int)_l1;
        }
        else
        {
            _l1 = content;
            Color = (int)_l1;
        }

        UpdateState();
    }

    /// <summary>
    /// Marks the cell as collecting with no color right away, and sets the final color after delay
    /// unless the ground has turned to honey.
    /// </summary>
    public IEnumerator ChangeContentDelayed(Elements content, float delay)
    {
        Color = 0;
        _l1 = content;
        _isCollect = true;

        yield return new WaitForSeconds(delay);

        _isCollect = false;
        if (!IsHoney)
        {
            _l1 = content;
            Color = (int)_l1;
        }

        UpdateState();
        StopAnims();

        _selfStone.localPosition = Vector3.zero;
    }

    public bool HaveMovedNeighbours()
    {
        for (var i = 0; i < Neighbours.Length; i++)
        {
            if (!Neighbours[i].IsPathFinished()) return true;
        }

        return false;
    }

    /// <summary>
    /// Radius 0 checks the four even-index neighbours. Radius 1 checks all eight. Above 1 it also
    /// checks a second ring: two steps along even indices, or two even-index neighbours of each
    /// odd-index cell.
    /// </summary>
    public bool HaveHoneyNeighbours(int radius = 0)
    {
        if (radius > 0)
        {
            for (var i = 0; i < Neighbours.Length; i++)
            {
                var n = Neighbours[i];
                if (n.IsHoney) return true;
                if (radius > 1)
                {
                    if (i != 7 && i != 5 && i != 1 && i != 3)
                    {
                        if (n.Neighbours[i].IsHoney) return true;
                    }
                    else
                    {
                        if (i == 7)
                        {
                            if (n.Neighbours[6].IsHoney || n.Neighbours[0].IsHoney) return true;
                        }
                        else if (i == 5)
                        {
                            if (n.Neighbours[6].IsHoney || n.Neighbours[4].IsHoney) return true;
                        }
                        else if (i == 1)
                        {
                            if (n.Neighbours[2].IsHoney || n.Neighbours[0].IsHoney) return true;
                        }
                        else if (i == 3)
                        {
                            if (n.Neighbours[2].IsHoney || n.Neighbours[4].IsHoney) return true;
                        }
                    }
                }
            }
        }
        else
        {
            if (Neighbours[6].IsHoney) return true;
            if (Neighbours[2].IsHoney) return true;
            if (Neighbours[0].IsHoney) return true;
            if (Neighbours[4].IsHoney) return true;
        }

        return false;
    }

    /// <summary>
    /// Counts cells whose stone equals content over the eight neighbours, plus the same second ring
    /// as HaveHoneyNeighbours when radius is above 1. A cell reached along two routes can be
    /// counted twice.
    /// </summary>
    public int CountNeighboursContent(int radius, Elements content)
    {
        var r = 0;
        for (var i = 0; i < Neighbours.Length; i++)
        {
            var n = Neighbours[i];
            if (n.Stone == content) ++r;

            if (radius > 1)
            {
                if (i != 7 && i != 5 && i != 1 && i != 3)
                {
                    if (n.Neighbours[i].Stone == content) ++r;
                }
                else
                {
                    if (i == 7)
                    {
                        if (n.Neighbours[6].Stone == content || n.Neighbours[0].Stone == content) ++r;
                    }
                    else if (i == 5)
                    {
                        if (n.Neighbours[6].Stone == content || n.Neighbours[4].Stone == content) ++r;
                    }
                    else if (i == 1)
                    {
                        if (n.Neighbours[2].Stone == content || n.Neighbours[0].Stone == content) ++r;
                    }
                    else if (i == 3)
                    {
                        if (n.Neighbours[2].Stone == content || n.Neighbours[4].Stone == content) ++r;
                    }
                }
            }
        }

        return r;
    }

    /// <summary>
    /// Empties the cell and remembers the honey background. IsEmpty stays false meanwhile, and
    /// FixedUpdate applies the honey ground once it appears.
    /// </summary>
    public void GrowHoney(M3BkgCell bkgCell)
    {
        _bkgHoney = bkgCell;

        _l2 = Elements.None;
        _l0 = Elements.None;
        _l1 = Elements.None;
        Color = (int)Elements.None;
        UpdateState();
    }

    public bool CanPlaceBomb()
    {
        return !_isDestroy && IsColorUsin && !IsChain && !IsIce && !IsBomb;
    }

    private bool CanPlaceHoney()
    {
        // Honey may go only on an empty cell or a plain colored stone that is movable, and never
        // on obstacles, water, holes or statues.
        return (CanMove || IsEmpty) && (IsEmpty || IsColorUsin) && (!IsHoney && !IsHole && !IsBush && !IsDirth && !IsChain && !IsIce && !IsSpace && !IsWater) && !HaveStatue;
    }

    public StoneCell GetNeighbourForGrowHoney()
    {
        var d = new[] { (int)Dir.N, (int)Dir.S, (int)Dir.E, (int)Dir.W };

        // Starts at a random side and tries the others in turn. The loop's fourth step rechecks
        // the starting side before giving up with null.
        var di = Helper.SyncRand(0, d.Length);
        StoneCell c = Neighbours[d[di]];

        if (c.CanPlaceHoney())
        {
            return c;
        }

        for (var i = 0; i < d.Length; i++)
        {
            di = (di + 1) % d.Length;
            c = Neighbours[d[di]];
            if (c.CanPlaceHoney())
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Ignored while a hint animation runs.
    /// </summary>
    public void PlaySpecial()
    {
        if (_spriteAnimation == null || _tips != null) return;

        _spriteAnimation.SetTypeAnimation(M3AnimationSprite.eTypeAnimation.AwakeSp, false);
        _spriteAnimation.SetTypeAnimation(M3AnimationSprite.eTypeAnimation.Awake, true);

        if (_spine == null || _tips != null) return;

        _spine.skeleton.SetToSetupPose();
        _spine.state.SetAnimation(0, "awakeSp", false);
        _spine.state.AddAnimation(0, "awake", true, 0);
    }

    /// <summary>
    /// Called whenever the stone starts moving or shaking, as PlaySleep is when it settles.
    /// </summary>
    void PlayAwake()
    {
        if (_spriteAnimation != null)
        {
            _spriteAnimation.SetTypeAnimation(M3AnimationSprite.eTypeAnimation.Sleep, false);
        }

        if (_spine == null) return;

        _spine.skeleton.SetToSetupPose();
        _spine.state.SetAnimation(0, "sleep", true);
    }

    void PlaySleep()
    {
        if (_spriteAnimation != null)
        {
            _spriteAnimation.SetTypeAnimation(M3AnimationSprite.eTypeAnimation.Awake, false);
        }

        if (_spine == null) return;

        _spine.skeleton.SetToSetupPose();
        _spine.state.SetAnimation(0, "awake", true);
    }

    /// <summary>
    /// Hint: nudges the stone a quarter of the way toward to and back three times, 0.4 s per leg
    /// (2.4 s in all). _tips blocks PlaySpecial until it ends.
    /// </summary>
    public void PlayTipsAnim(StoneCell to)
    {
        PlayChipFx(Elements.None, 3f);

        if (to != null)
        {
            _tips = new TweenSequence()
                .Add(new TweenWait(0f, x =>
                {
                    PlayAwake();
                }))
                .Add(new TweenMoveTo(0.4f, _selfStone, Pos - 0.25f * (Pos - to.Pos)))
                .Add(new TweenMoveTo(0.4f, _selfStone, Pos))
                .Add(new TweenMoveTo(0.4f, _selfStone, Pos - 0.25f * (Pos - to.Pos)))
                .Add(new TweenMoveTo(0.4f, _selfStone, Pos))
                .Add(new TweenMoveTo(0.4f, _selfStone, Pos - 0.25f * (Pos - to.Pos)))
                .Add(new TweenMoveTo(0.4f, _selfStone, Pos))
                .Add(new TweenWait(0f, x =>
                {
                    PlaySleep();
                    _tips = null;
                }));
        }
    }

    /// <summary>
    /// The stone transform is reset only when a legacy animation was playing. Any running hint is
    /// stopped either way.
    /// </summary>
    private void StopAnims()
    {
        if (_anims.isPlaying)
        {
            _anims.Stop();
            _selfStone.localPosition = Vector3.zero;
            _selfStone.localRotation = Quaternion.identity;
            _selfStone.localScale = Vector3.one;
        }

        if (_tips != null)
        {
            _tips.Stop();
            _tips = null;
        }
    }

    public Vector3 Pos
    {
        get { return _self.position; }
        set { _self.position = value; }
    }

    /// <summary>
    /// Follows this cell's flow direction, defaulting to N. It returns the neighbour only if it is
    /// water that does not flow straight back into this cell.
    /// </summary>
    public StoneCell GetWaterNeighbor()
    {
        var d = (int)Dir.N;
        if (_l2 == Elements.WaterE)
            d = (int)Dir.E;
        else if (_l2 == Elements.WaterW)
            d = (int)Dir.W;
        else if (_l2 == Elements.WaterS)
            d = (int)Dir.S;
        var c = Neighbours[d];
        if (c.IsWater)
        {
            var cd = (d + 4) % 8;
            if (c.IsWaterDir((Dir)cd))
                return null;
            return c;
        }

        return null;
    }

    /// <summary>
    /// Finds a side neighbour whose flow points into this cell, skipping the side this cell itself
    /// flows toward.
    /// </summary>
    public StoneCell GetWaterNeighborReverse()
    {
        var d = new[] { (int)Dir.N, (int)Dir.E, (int)Dir.S, (int)Dir.W };
        for (var i = 0; i < d.Length; i++)
        {
            if (IsWaterDir((Dir)d[i])) continue;
            var c = Neighbours[d[i]];
            var cd = (d[i] + 4) % 8;
            if (c.IsWaterDir((Dir)cd))
                return c;
        }

        return null;
    }

    /// <summary>
    /// A cell can take this ice only if it is playable, not empty, not locked, not dirt, and its
    /// top is not already iceHp.
    /// </summary>
    private bool CanBeFrost(Elements iceHp)
    {
        return !IsHole && !IsEmpty && _l0 != iceHp && !IsLock && !IsDirth;
    }

    public void MakeIce()
    {
        StoneCell to = null;

        // An ice maker freezes the first eligible neighbour, starting at a random index and
        // wrapping around all eight.
        if (_l1 == Elements.IceMaker)
        {
            var d = UnityEngine.Random.Range(0, Neighbours.Length);
            for (var i = 0; i < Neighbours.Length; ++i)
            {
                var a = Neighbours[(d + i) % Neighbours.Length];

                if (a.CanBeFrost(Elements.Ice2Hp))
                {
                    to = a;
                    break;
                }
            }
        }
        else if (_l1 == Elements.FrostDragonLeft)
        {
            // Frost dragons scan west or east along the row until a hole, freezing the first cell
            // without ice. The loop ends only when a hole or such a cell is reached.
            var a = Neighbours[(int)Dir.W];

            while (!a.IsHole)
            {
                if (a.CanBeFrost(Elements.Ice1Hp) && a.CanBeFrost(Elements.Ice2Hp))
                {
                    to = a;
                    break;
                }

                a = a.Neighbours[(int)Dir.W];
            }
        }
        else if (_l1 == Elements.FrostDragonRight)
        {
            var a = Neighbours[(int)Dir.E];

            while (!a.IsHole)
            {
                if (a.CanBeFrost(Elements.Ice1Hp) && a.CanBeFrost(Elements.Ice2Hp))
                {
                    to = a;
                    break;
                }

                a = a.Neighbours[(int)Dir.E];
            }
        }

        if (to != null)
        {
            // An ice maker adds one-hit ice and a dragon adds two-hit ice.
            to._l0 = _l1 == Elements.IceMaker ? Elements.Ice1Hp : Elements.Ice2Hp;
            to.UpdateState();
        }
    }

    public StoneCell WhereMakeHoney()
    {
        // Offsets accumulate as 0, 1, 3, 6, 10, 15, 21, 28, which mod 8 are 0, 1, 3, 6, 2, 7, 5,
        // 4, so each neighbour is tried exactly once from a random start.
        var d = Helper.SyncRand(0, Neighbours.Length);
        for (var i = 0; i < Neighbours.Length; ++i)
        {
            d = (d + i) % Neighbours.Length;
            var a = Neighbours[d];

            if (a.CanPlaceHoney())
                return a;
        }

        return null;
    }
}
