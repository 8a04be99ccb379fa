/*
 * Runs a match-three board of StoneCell objects kept in a flat pool indexed x + _width * y, where
 * a higher row index is lower on the board. Setup builds the pool from level JSON, links each
 * cell's eight neighbours and recolours starting matches. After that, FixedUpdate repeatedly finds
 * matches, collects them (a matched group of four or more leaves a bomb), then drops, teleports
 * and emits stones until the board is still. Update reads the pointer for swaps, taps and boost
 * targets, and drives the sweep that reshuffles a board with no moves. _cleanUpTimer and
 * _lockTimer sit at -1 when idle and pause the loop while above -0.5.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Функции поля камней
/// </summary>
internal class StoneField : ExtMonoBeh {

    //ссылка на грид-компоненту
    GridLayoutGroup _grid;
    //образец камня (для получения имени камня)
    StoneCell _sample;
    //размер поля
    int _width;
    //размер поля
    int _height;
    //ссылка на активное поле
    M3BkgField _bkgField;
    //список пула камней
    readonly List<StoneCell> _pool = new List<StoneCell>();
    //текущие выбранные камни пользователем
    KeyValuePair<StoneCell, StoneCell> _swap;
    #region Action List
    /// <summary>
    /// Raised from OnDestroyCell with the destroyed cell and its content. It is not raised while a
    /// full-respawn sweep runs.
    /// </summary>
    public UnityEngine.Events.UnityAction<StoneCell, Elements> OnCollect;
    /// <summary>
    /// Raised from OnPreDestroyCell before a cell is destroyed, with the same sweep exception as
    /// OnCollect.
    /// </summary>
    public UnityEngine.Events.UnityAction<StoneCell, Elements> OnPreCollect;
    /// <summary>
    /// Raised by OnGrowingStone with the source stone, the chosen target cell and the content that
    /// will grow onto it.
    /// </summary>
    public UnityEngine.Events.UnityAction<StoneCell, StoneCell, Elements> OnGrowing;
    /// <summary>
    /// Invoked with no null check for each accepted swap, tap activation and bot move, so a
    /// listener must be attached before input can reach it.
    /// </summary>
    public UnityEngine.Events.UnityAction OnMove;
    #endregion


    #region Update
    //что таскает пользователь
    StoneCell _dragItem;
    //система частиц для эффекта функции Cleanup
    LightFxView _lightFx;
    //таймер для отсчета вспышками Cleanup
    float _cleanUpTimer = -1f;
    //индексы нижних камней в каждом столбце поля
    int[] _downStones;
    //флаг режима работы в редакторе уровней
    bool _editorMode;
    //следующая линия для очистки при респавне
    int _nextCleanUpLine;
    //таймер до следующей анимации камня
    float _nextSpecial;
    //подсказки
    float _tipsTimer;
    /// <summary>
    /// Filled by HaveMoves(true). Each key is the stone to move, and its list holds the stones of
    /// the resulting match with the swap partner appended last.
    /// </summary>
    List<KeyValuePair<StoneCell, List<StoneCell>>> _tips = new List<KeyValuePair<StoneCell, List<StoneCell>>>();

    /// <summary>
    /// Pool indices of emitter cells, filled by M3Helper.UpdateEmmiters. _numEmits is a parallel
    /// array and must be rebuilt whenever this list changes.
    /// </summary>
    List<int> _emiters = new List<int>();
    /// <summary>
    /// Per emitter, the number of spawned stones still in their entry animation. EmmitStones uses
    /// it to start each new spawn higher and later than the previous one.
    /// </summary>
    int[] _numEmits;
    //Камень, который разрешено тащить
    StoneCell _validDrag;
    //Камень, на который разрешено тащить
    StoneCell _validDragTarget;

    /// <summary>
    /// Called with no null check when a boost is applied, cancelled or refused.
    /// </summary>
    public UnityEngine.Events.UnityAction<DbResParam> OnCancelBoost;
    /// <summary>
    /// The boost in progress. While it is non-null, UseBoost refuses a second boost.
    /// </summary>
    DbResParam _selBoost;
    /// <summary>
    /// The stone the pending boost will act on. It stays null while a tap-target boost waits for
    /// the player to pick a stone.
    /// </summary>
    StoneCell _boostStone;
    /// <summary>
    /// Effect kept from UseBoost until ProcessTouch picks the target for a tap-target boost.
    /// </summary>
    BoostFx _boostFx;
    Transform _boostSource;
    /// <summary>
    /// While above -0.5, FixedUpdate only counts this down and Update skips input and idle
    /// animation. OnGrowingStone sets it to 0.6.
    /// </summary>
    float _lockTimer = -1f;
    /// <summary>
    /// Combined into every cell's GetEffect when the pool creates it.
    /// </summary>
    public Func<JemEffects> GetEffect;
    /// <summary>
    /// создал ли последний ход пользователя бомбу
    /// </summary>
    public bool IsSwapMakeBomb = false;
    //комбинации
    readonly List<StoneCell> _combos = new List<StoneCell>();
    /// <summary>
    /// Per-colour size of the matched group in CollectCombos, indexed Color - 1, which gives room
    /// for six colours.
    /// </summary>
    readonly int[] _comboColors = new int[6];
    /// <summary>
    /// Per colour, how many bomb-eligible matched cells to pass before the one that becomes a bomb.
    /// A value of -1 means no bomb.
    /// </summary>
    readonly int[] _comboBombIdx = new int[6];

    /// <summary>
    /// Pool indices of the last swapped or tapped pair, -1 when unset. CollectCombos uses them to
    /// tell whether a match came from that move and to place the bomb on a moved cell.
    /// </summary>
    int _lastDragIdx0 = -1;
    int _lastDragIdx1 = -1;
    /// <summary>
    /// When true, the next static tick that shows no tip calls HaveMoves and starts a full respawn
    /// if no move exists. It is re-armed whenever the board moves or the player grabs a stone.
    /// </summary>
    bool _waitCheckFullRespawn = true;
    /// <summary>
    /// Speed factor for the respawn sweep. It divides the tween duration and scales the timer
    /// countdown, so the light and the row clearing stay in step.
    /// </summary>
    float _cleanUpKoef = 1f;

    //флаг проверки движения воды, при котором камни останавливаются
    bool _waitWaterFlow = false;
    //поля всех рек
    readonly List<List<StoneCell>> _waters = new List<List<StoneCell>>();
    //есть ли генераторы льда
    bool _haveGrowing;
    //список дыр с капающим медом
    readonly List<StoneCell> _honeys = new List<StoneCell>();
    /// <summary>
    /// Cells given a bomb by the last MakeRewardBombs call, in spawn order, for DestroyRewardBombs.
    /// </summary>
    List<StoneCell> _rewardBombs = new List<StoneCell>();
    #endregion

    #region Init & Desotory
    /// <summary>
    /// The "item" child is both the template passed to the pool and the sentinel neighbour used for
    /// every off-board direction.
    /// </summary>
    void Awake() {
        _grid = GetComponent<GridLayoutGroup>();
        _sample = GetChild<StoneCell>("item");

        // Pointing each of the sentinel's neighbours back to itself lets walks such as
        // TryComboNeighbours and CanDrop step past the border without reaching null. They stay on
        // the sentinel until their own condition or counter ends them.
        for (int i = 0; i < _sample.Neighbours.Length; i++)
            _sample.Neighbours[i] = _sample;
    }

    /// <summary>
    /// The light effect stored here is used by RunFullRespawn, UpdateCleanUp and PlayBoost1Fx
    /// without a null check.
    /// </summary>
    public void Init(LightFxView lightFx) {
        _lightFx = lightFx;
    }

    #endregion

    #region Setup
    /// <summary>
    /// Установить новый уровень, создать заново камни
    /// </summary>
    public void Setup(utils.JSONNode level, M3BkgField bkgField) {
        _bkgField = bkgField;

        M3Storage.Storage.Clear();

        int seed = level.GetInt("seed");
        // A positive seed makes SyncRand draws repeat for the level. A seed of zero or a missing
        // seed falls back to the current millisecond timestamp.
        Helper.SetRandomize(seed > 0 ? seed : (int)Helper.TimeStampMs);
        _width = level.GetInt("mapWidth");
        _height = level.GetInt("mapHeight");
        // Setting the constraint count to the width makes the grid wrap after _width cells, which
        // matches the x + _width * y indexing used everywhere.
        _grid.constraintCount = _width;
        int length = _width * _height;
        // The pool is sized to exactly length cells, with OnCreateCell as the callback for new
        // ones. Every cell is then cleaned so nothing from the previous level remains.
        Helper.ResizePool(_pool, _sample, length, OnCreateCell);
        for (int i = 0; i < length; i++)
            _pool[i].Clean();
        _haveGrowing = false;
        // A new five-slot array holds the disabled colours, one slot per colour: 0 first colour, 1
        // yellow, 2 brown, 3 red, 4 blue. Enabled colours leave their slot at default.
        StoneCell.SkipColors = new Elements[5];
        if (!level.GetBool("spawnBlue", true))
            StoneCell.SkipColors[4] = Elements.Blue;
        if (!level.GetBool("spawnBrown", true))
            StoneCell.SkipColors[2] = Elements.Brown;
        if (!level.GetBool("spawnRed", true))
            StoneCell.SkipColors[3] = Elements.Red;
        if (!level.GetBool("spawnGreen", true))
            StoneCell.SkipColors[0] = Elements.FirstColor;
        if (!level.GetBool("spawnYelow", true))
            StoneCell.SkipColors[1] = Elements.Yellow;
        var cells = level.GetArray("cells");
        // If any listed cell has l1 equal to 34, 35 or 36, the first colour is disabled and the
        // level is flagged as growing. The scan stops at the first such cell.
        for (int i = 0; i < cells.Count; i++) {
            int l1 = cells[i].GetInt("l1");
            if (l1 == 34 || l1 == 35 || l1 == 36) {
                StoneCell.SkipColors[0] = Elements.FirstColor;
                _haveGrowing = true;
                break;
            }
        }

        _honeys.Clear();
        // Cells whose x or y lies outside the declared size are skipped. Each listed cell is set
        // up, linked to its neighbours, and added to _honeys if it is honey.
        for (int idx = 0; idx < cells.Count; idx++) {
            int x = cells[idx].GetInt("x");
            if (x >= _width)
                continue;
            int y = cells[idx].GetInt("y");
            if (y >= _height)
                continue;
            int poolIdx = x + _width * y;
            _pool[poolIdx].Setup(cells[idx], _editorMode);
            InitNeighbours(poolIdx);
            if (_pool[poolIdx].IsHoney)
                _honeys.Add(_pool[poolIdx]);
        }

        // For each column, stores the pool index of its lowest non-hole cell, or -1 if the whole
        // column is holes. CheckCombos uses this to spot items resting on the bottom. Example:
        // width 4, column 1, hole only at row 2 gives 1 + 4 * 1 = 5.
        _downStones = new int[_width];
        for (int i = 0; i < _width; i++) {
            _downStones[i] = -1;
            for (int j = _height - 1; j >= 0; j--) {
                int idx = j * _width + i;
                if (!_pool[idx].IsHole) {
                    _downStones[i] = idx;
                    break;
                }
            }
        }

        // Every stone in a starting match is recoloured. Levels with growing get five such passes
        // instead of one, each rechecking the recoloured board.
        for (var c = 0; c < (_haveGrowing ? 5 : 1); ++c) {
            CheckCombos();
            for (int i = 0; i < _combos.Count; i++)
                _combos[i].ChangeColor();
            _combos.Clear();
        }
        // On the game screen, up to ten rounds of CleanupLine over every row are run until
        // HaveMoves finds a legal swap.
        if (ScreenManager.CurManager.CurScreen.name == "game")
            for (int i = 0; i < 10; i++) {
                if (HaveMoves())
                    break;
                for (int j = 0; j < _height; j++)
                    CleanupLine(j);
            }

        // Emitters are rebuilt and their in-flight counters reset together so the two arrays stay
        // parallel.
        M3Helper.UpdateEmmiters(_emiters, _width, _height, _pool);
        _numEmits = new int[_emiters.Count];
        M3Helper.GenerateStatues(level, length, _pool);
        M3Helper.GenerateJems(level, length, _pool);
        M3Helper.BuildWaters(_waters, length, _pool);

        CheckSetupSpecialSpawns(level); //должна быть после BuildWaters

        // The first hint can appear after 5 s, and the no-move check is armed for the first static
        // tick.
        _tipsTimer = 5f;
        _waitCheckFullRespawn = true;

        LevelStats.Reset();
        // Stats are always reset, but they are only set up and started outside editor mode.
        if (!_editorMode) {
            LevelStats.Setup(level);
            LevelStats.Start();
        }
    }

    int _specialSpawnsCount0 = 0;
    int _specialSpawnsCount1 = 0;

    int _specialSpawnsOnField0;
    int _specialSpawnsOnField1;

    int _specialSpawnsWant0;
    int _specialSpawnsWant1;

    Elements _specialSpawnsContent0;
    Elements _specialSpawnsContent1;

    /// <summary>
    /// Up to two collectable targets drive special spawns. Count is how many still need to be
    /// emitted. Want grows by one each time such content is about to be destroyed, and EmmitStones
    /// spends one Want and one Count per special spawn.
    /// </summary>
    void CheckSetupSpecialSpawns(utils.JSONNode level) {
        _specialSpawnsCount0 = 0;
        _specialSpawnsCount1 = 0;
        _specialSpawnsContent0 = Elements.None;
        _specialSpawnsContent1 = Elements.None;
        _specialSpawnsWant0 = 0;
        _specialSpawnsWant1 = 0;

        var targets = level.GetArray("targets");
        for (int i = 0; i < targets.Count; i++) {
            int type = targets[i].GetInt("targetType");
            int count = targets[i].GetInt("count");
            // Target types map 10 to Potion, 11 to Nut and 13 to Ice1Hp. Any other type leaves
            // slot 0 empty, so a later target can still fill it. Slot 1 is only tried once slot 0
            // holds content.
            if (_specialSpawnsContent0 == Elements.None) {
                if (type == 10) _specialSpawnsContent0 = Elements.Potion;
                if (type == 11) _specialSpawnsContent0 = Elements.Nut;
                if (type == 13) _specialSpawnsContent0 = Elements.Ice1Hp;
                if (_specialSpawnsContent0 != Elements.None &&
                    count > 0) {
                    _specialSpawnsOnField0 = 0;
                    int poolCount = _width * _height;
                    for (int j = 0; j < poolCount; j++)
                        if (_pool[j].HaveContent(_specialSpawnsContent0))
                            _specialSpawnsOnField0++;
                    //высчитываем сколько еще надо сгенерировать из условия что часть собирается
                    _specialSpawnsCount0 = count - _specialSpawnsOnField0;
                    // Example: a target of 5 potions with 2 already on the board gives
                    // _specialSpawnsCount0 = 3. Want starts at 0, so no potion is emitted until
                    // one is collected.
                    _specialSpawnsWant0 = 0;
                }
            } else if (_specialSpawnsContent1 == Elements.None) {
                if (type == 10) _specialSpawnsContent1 = Elements.Potion;
                if (type == 11) _specialSpawnsContent1 = Elements.Nut;
                if (type == 13) _specialSpawnsContent1 = Elements.Ice1Hp;
                // Same counting as slot 0. A target with count 0 or below keeps its content but
                // leaves Count at 0, so that slot never spawns.
                if (_specialSpawnsContent1 != Elements.None &&
                    count > 0) {

                    _specialSpawnsOnField1 = 0;
                    int poolCount = _width * _height;
                    for (int j = 0; j < poolCount; j++)
                        if (_pool[j].HaveContent(_specialSpawnsContent1))
                            _specialSpawnsOnField1++;
                    //высчитываем сколько еще надо сгенерировать из условия что часть собирается
                    _specialSpawnsCount1 = count - _specialSpawnsOnField1;
                    _specialSpawnsWant1 = 0;
                }
            }
        }
    }
    
    /// <summary>
    /// Подписаться на события камня
    /// </summary>
    /// <param name="item"></param>
    void OnCreateCell(StoneCell item) {
        // Delegates are immutable, so each cell receives the GetEffect value set at its creation.
        // Assigning GetEffect later does not reach cells that already exist.
        item.OnDestroy += OnDestroyCell;
        item.OnPreDestroy += OnPreDestroyCell;
        item.OnSwap += OnSwapCell;
        item.GetEffect += GetEffect;
        item.OnGrowing += OnGrowingStone;
        item.OnChangeGround += OnChangeGround;
    }

    /// <summary>
    /// Honey ground cleared to None removes the cell from _honeys and from the background. Any
    /// other ground change repaints the background cell.
    /// </summary>
    void OnChangeGround(StoneCell stone, Elements ground) {
        if (stone.IsHoney && ground == Elements.None) {
            _honeys.Remove(stone);
            _bkgField.DestroyHoney(_pool.IndexOf(stone));
        } else
            _bkgField.ChangeContent(_pool.IndexOf(stone), ground);
    }

    /// <summary>
    /// растет льдом
    /// </summary>
    /// <param name="stone"></param>
    void OnGrowingStone(StoneCell stone) {
        // The 0.6 s lock covers the 0.5 s delayed content changes started below. While it runs,
        // FixedUpdate and input are paused.
        _lockTimer = 0.6f;
        int length = _width * _height;
        
        // Makes three growth attempts per call. Each attempt tries up to ten random cells that are
        // coloured or empty and not collecting, destroyed, moving, a bomb, honey or dirt.
        for (int i = 0; i < 3; i ++) {
            int iter = 0;
            int idx = Helper.SyncRand(0, length);
            StoneCell cell = null;
            while (iter < 10) {
                cell = _pool[idx];
                if ((cell.Color > 0 || cell.IsEmpty) &&
                    !cell.IsCollect && !cell.IsDestroyed &&
                    !cell.IsMoved && !cell.IsBomb &&
                    !cell.IsHoney && !cell.IsDirth) {
                    OnGrowing(stone, cell, Elements.FirstColor);
                    cell.StartCoroutine(cell.ChangeContentDelayed(Elements.FirstColor, 0.5f));
                    break;
                }
                idx = Helper.SyncRand(0, length);
                iter++;
                cell = null;
            }
            // If all ten random picks miss, a linear scan starting after the last random index
            // takes the first cell that passes its condition. If none passes, this attempt does
            // nothing.
            if (cell == null) {
                for (int j = 0; j < length; j++) {
                    idx = (idx + 1) % length;
                    cell = _pool[idx];
                    if ((cell.Color > 0 || cell.IsEmpty) &&
                        !cell.IsCollect && !cell.IsDestroyed &&
                        !cell.IsMoved && !cell.IsBomb) {
                        OnGrowing(stone, cell, Elements.FirstColor);
                        cell.StartCoroutine(cell.ChangeContentDelayed(Elements.FirstColor, 0.5f));
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// A bomb that takes part in a swap goes off after 0.1 s.
    /// </summary>
    void OnSwapCell(StoneCell cell) {
        if (cell.IsBomb)
            cell.DoDestroy(false, 0.1f);
    }

    /// <summary>
    /// Nothing is reported during a sweep. Otherwise, each special-spawn content about to be
    /// destroyed raises that slot's Want while the slot still has spawns left.
    /// </summary>
    void OnPreDestroyCell(StoneCell cell, Elements content) {
        if (_cleanUpTimer > -0.5f)
            return;

        if (OnPreCollect != null)
            OnPreCollect(cell, content);
        
        if (_specialSpawnsCount0 > 0 &&
            content == _specialSpawnsContent0)
            _specialSpawnsWant0++;
        if (_specialSpawnsCount1 > 0 &&
            content == _specialSpawnsContent1)
            _specialSpawnsWant1++;
    }
    /// <summary>
    /// Подписались на уничтожение камня. Для сбора или уничтожения соседей
    /// </summary>
    /// <param name="cell"></param>
    /// <param name="content"></param>
    void OnDestroyCell(StoneCell cell, Elements content) {
        // A red or yellow key destroys every lock of its colour on the board. Bomb content then
        // detonates around the cell through Bomb.
        if (_cleanUpTimer > -0.5f)
            return;
            
        if (content == Elements.KeyRed ||
            content == Elements.KeyYellow) {
            int poolCount = _width * _height;
            for (int i = 0; i < poolCount; i++) {
                if (content == Elements.KeyRed &&
                    _pool[i].Stone == Elements.LockRed)
                    _pool[i].DoDestroy(false, 0);
                if (content == Elements.KeyYellow &&
                    _pool[i].Stone == Elements.LockYellow)
                    _pool[i].DoDestroy(false, 0);
            }
        }

        if (OnCollect != null)
            OnCollect(cell, content);

        if (content == Elements.SmallBomb ||
           content == Elements.BigBomb)
            Bomb(cell, content);
    }
    #endregion

    #region Logic

    /// <summary>
    /// вычислить соседей камня
    /// </summary>
    public void InitNeighbours(int idx) {
        // Direction indices are 0 right, 1 down-right, 2 down, 3 down-left, 4 left, 5 up-left, 6
        // up, 7 up-right, so opposite directions differ by 4. Off-board directions point to
        // _sample. Example: width 5, idx 7 (x 2, y 1) gives right 8, down 12, up-left 1.
        StoneCell item = _pool[idx];
        for (int i = 0; i < item.Neighbours.Length; i++)
            item.Neighbours[i] = _sample;

            int x = idx % _width;
        int y = idx / _width;
        if (x < _width - 1)
            item.Neighbours[0] = _pool[idx + 1];
        if (x > 0)
            item.Neighbours[4] = _pool[idx - 1];

        if (y < _height - 1) {
            item.Neighbours[2] = _pool[idx + _width];
            if (x < _width - 1)
                item.Neighbours[1] = _pool[idx + 1 + _width];
            if (x > 0)
                item.Neighbours[3] = _pool[idx - 1 + _width];
        }

        if (y > 0) {
            item.Neighbours[6] = _pool[idx - _width];
            if (x < _width - 1)
                item.Neighbours[7] = _pool[idx + 1 - _width];
            if (x > 0)
                item.Neighbours[5] = _pool[idx - 1 - _width];
        }
    }

    /// <summary>
    /// Effects apply in this order. Locks are untouched. Chain and ice lose a layer through
    /// Collect(0), and two-hp granite cracks. Boxes, granite and colour boxes take a neighbour hit.
    /// A bush that cannot move is destroyed. Moving, collecting or marked-empty cells only lose a
    /// bush. Coloured stones and bombs explode away from bombPos, and anything else takes a
    /// neighbour hit.
    /// </summary>
    void DoBombNeighbour(Vector3 bombPos, StoneCell cell, int dir) {
        StoneCell item = cell.Neighbours[dir];
        if (item.IsLock)
            return;
        if (item.IsChain) {
            item.Collect(0);
        } else if (item.IsIce) {
            item.Collect(0);
        } else if (item.Stone == Elements.Granite2Hp) {
            item.DestroyGranite();
        } else if (item.IsBox ||
            item.IsGranite || 
            item.IsColorBox) {
            item.OnNeighbourCollect(Elements.SmallBomb);
        } else if (!item.CanMove && item.IsBush)
            item.DestroyBush();
        else if (item.IsMoved || item.IsCollect || item.IsMarkedEmpty) {
            if (item.IsBush)
                item.DestroyBush();
        } else if (item.Color > 0 || item.IsBomb)
            item.DoBombDestroy(bombPos);
        else
            item.OnNeighbourCollect(Elements.SmallBomb);
    }

    /// <summary>
    /// The position is read before the centre is destroyed. A big bomb also reaches the radius-2
    /// square without its corners. Example at (x, y): direction 0 adds (x+2, y), and diagonal 7
    /// adds (x+1, y-2) and (x+2, y-1).
    /// </summary>
    void Bomb(StoneCell cell, Elements type) {
        var bombPos = cell.Pos;
        cell.DoDestroy(false, 0);
        for (int i = 0; i < 8; i++) {
            DoBombNeighbour(bombPos, cell, i);
            if (type == Elements.BigBomb) {
                //small bomb cell[i] destoyed in DoDestoy
                var neib = cell.Neighbours[i];
                if ((i != 7 && i != 5) && (i != 1 && i != 3)) {
                    DoBombNeighbour(bombPos, neib, i);
                } else if (i == 7) {
                    DoBombNeighbour(bombPos, neib, 6);
                    DoBombNeighbour(bombPos, neib, 0);
                } else if (i == 5) {
                    DoBombNeighbour(bombPos, neib, 6);
                    DoBombNeighbour(bombPos, neib, 4);
                } else if (i == 1) {
                    DoBombNeighbour(bombPos, neib, 2);
                    DoBombNeighbour(bombPos, neib, 0);
                } else if (i == 3) {
                    DoBombNeighbour(bombPos, neib, 2);
                    DoBombNeighbour(bombPos, neib, 4);
                }
            }
        }
    }

    /// <summary>
    /// A run is only measured from its first cell: if the opposite neighbour (dir + 4) has the same
    /// colour, the call returns. The walk stops at nine cells. Example: a row R R R B started at
    /// the first R with dir 0 gives count 3 and adds all three cells; started at the second R it
    /// returns at once.
    /// </summary>
    void TryComboNeighbours(StoneCell cell, int dir) {
        if (cell.HaveMovedNeighbours())
            return;
        if (cell.Neighbours[dir + 4].Color == cell.Color)
            return;

        int count = 1;
        var cell0 = cell.Neighbours[dir];
        while (cell0.Color == cell.Color &&
        cell0.IsPathFinished() && !cell0.IsMarkedEmpty && !cell0.IsEmpty && !cell0.HaveMovedNeighbours() && count < 9) {
            count++;
            cell0 = cell0.Neighbours[dir];
        }

        if (count >= 3) {
            cell0 = cell;
            while (cell0.Color == cell.Color &&
            cell0.IsPathFinished() && !cell0.IsMarkedEmpty && !cell0.IsEmpty && !cell0.HaveMovedNeighbours() && count-- >= 0) {
                if (!_combos.Contains(cell0))
                    _combos.Add(cell0);
                cell0 = cell0.Neighbours[dir];
            }
        }
    }

    /// <summary>
    /// найти комбинации в текущем поле
    /// </summary>
    void CheckCombos() {
        // Rebuilds _combos from scratch. Coloured cells are tested rightward and downward only. A
        // cell in both a horizontal and a vertical run is added once because of the Contains
        // check.
        _combos.Clear();
        int poolCount = _width * _height;
        for (int i = 0; i < poolCount; i++) {
            StoneCell cell = _pool[i];
            if ((cell.Color == 0 && !cell.IsWaitLastLine) ||
                cell.IsEmpty ||
                cell.IsMarkedEmpty ||
                !cell.IsPathFinished() ||
                cell.IsDestroyed)
                continue;

            if (cell.Color > 0) {
                TryComboNeighbours(cell, 0);
                TryComboNeighbours(cell, 2);
            } else if (cell.IsWaitLastLine) {
                //камни в последней линии или под крюком
                if (Array.IndexOf(_downStones, i) != -1 &&
                    !cell.IsIce && 
                    !cell.IsChain &&
                    !cell.HaveStash(Dir.S) &&
                    !cell.IsTeleportIn)
                    _combos.Add(cell);
            }
        }
    }

    void CollectCombos() {
        if (_combos.Count == 0)
            return;

        // Group counters and bomb positions are reset for this batch only.
        for (int i = 0; i < _comboColors.Length; i++) {
            _comboColors[i] = 0;
            _comboBombIdx[i] = -1;
        }
        //перед этим все камни должны закончить свое движение когда проверил чейн
        bool comboHit = false;
        // comboHit becomes true once any matched cell sits at one of the last move's pool indices.
        for (int i = 0; i < _combos.Count; i++) {
            StoneCell toDestrCell = _combos[i];
            if (!comboHit) {
                int idx = _pool.IndexOf(toDestrCell);
                comboHit = idx == _lastDragIdx1 || idx == _lastDragIdx0;
            }
            if (toDestrCell.Color > 0 &&
                !toDestrCell.IsIce &&
                !toDestrCell.IsChain) {
                // A cell is joined when an earlier same-colour cell in _combos is one of its eight
                // neighbours. The first entry counts as joined. If it is not joined and the next
                // entry has the same colour, that next entry is tested instead.
                bool isCombine = i == 0;
                for (int j = i - 1; j >= 0; j--) {
                    if (toDestrCell.Color == _combos[j].Color &&
                        Array.IndexOf(toDestrCell.Neighbours, _combos[j]) != -1) {

                        isCombine = true;
                        break;
                    }
                }
                if (!isCombine &&
                    (i + 1) < _combos.Count &&
                    toDestrCell.Color == _combos[i + 1].Color) {
                    toDestrCell = _combos[i + 1];
                    for (int j = i - 1; j >= 0; j--) {
                        if (toDestrCell.Color == _combos[j].Color &&
                            Array.IndexOf(toDestrCell.Neighbours,_combos[j]) != -1) {
                            isCombine = true;
                            break;
                        }
                    }
                }

                // A cell that is not joined restarts its colour's counter, so the counter holds
                // the size of the latest group. Example: five reds in one line count 1 to 5; a
                // separate red trio listed after them resets the counter and ends at 3.
                if (!isCombine)
                    _comboColors[toDestrCell.Color - 1] = 0;
                _comboColors[toDestrCell.Color - 1]++;
            }
        }

        //создание бомб
        for (int i = 0; i < _comboColors.Length; i++) {
            _comboBombIdx[i] = -1;
            // A group of four or more gets a bomb at a random position. The position is replaced
            // by the ordinal of a swapped cell among that colour's matched cells that are not iced
            // or chained, when one is present.
            if (_comboColors[i] >= 4) {
                _comboBombIdx[i] = Helper.SyncRand(0, _comboColors[i]);
                //попробовать бомбу на выбранное пользователем место
                int checkCounter = 0;
                for (int j = 0; j < _combos.Count; j++) {
                    if (_combos[j].Color == i + 1 &&
                        !_combos[j].IsIce &&
                        !_combos[j].IsChain) {
                        int idx = _pool.IndexOf(_combos[j]);
                        if (idx == _lastDragIdx1 ||
                            idx == _lastDragIdx0) {
                            _comboBombIdx[i] = checkCounter;
                            break;
                        } else
                            checkCounter++;
                    }
                }
            }
        }
        //сбор камней и установка бомб
        bool ignoreCtrl = false;
        for (int i = 0; i < _combos.Count; i++) {
            int type = 0;
            if (_combos[i].Color > 0) {
                int color = _combos[i].Color - 1;
                // The bomb index counts down once for each matched cell of the colour, and the
                // cell where it is 0 becomes the bomb. A group of 4 gives SmallBomb and 5 or more
                // gives BigBomb. ignoreCtrl records that the bomb landed on a swapped cell.
                if (_comboColors[color] > 3) {
                    if (_comboBombIdx[color] == 0) {
                        type = _comboColors[color] > 4 ?
                            (int)Elements.BigBomb : (int)Elements.SmallBomb;
                        int idx = _pool.IndexOf(_combos[i]);
                        ignoreCtrl = ignoreCtrl ||
                            idx == _lastDragIdx1 || idx == _lastDragIdx0;
                    }
                    _comboBombIdx[color]--;
                }
                // The other matched cells with the same Stone fly into the new bomb. The second
                // argument tells whether that cell comes earlier in the list.
                if (type > 0) {
                    for (int j = 0; j < _combos.Count; j++) {
                        if (j == i || _combos[j].Stone != _combos[i].Stone) 
                            continue;
                        if (!_combos[j].IsIce &&
                            !_combos[j].IsChain)
                            _combos[j].FlyToBomb(_combos[i], j < i);
                    }
                }
                // A type of 0 means plain collection. The flag is true when the colour's group had
                // four or more cells.
                _combos[i].Collect(type, _comboColors[color] > 3);
            } else {
                // Colourless entries, which are only the bottom items added in CheckCombos, are
                // destroyed outright.
                _combos[i].DoDestroy(false, 0);
            }
        }

        //если был комбо рядом без меда, то проверить дырку с медом
        bool checkHoney = false;
        // Honey grows only after a match caused by the last move in which no matched cell touches
        // honey.
        if (comboHit && _honeys.Count > 0) {
            checkHoney = true;
            for (int i = 0; i < _combos.Count; i++)
                if (_combos[i].HaveHoneyNeighbours(0)) {
                    checkHoney = false;
                    break;
                }
        }

        _combos.Clear();
        //если задет драгом камень, то запомнить
        if (comboHit) {
            // Clearing the move indices stops later cascades from being credited to the move or
            // placing bombs on those cells.
            IsSwapMakeBomb = ignoreCtrl;
            //обнулить идексы драга
            _lastDragIdx1 = -1;
            _lastDragIdx0 = -1;

            if (checkHoney)
                GrowHoney();
        }
    }

    /// <summary>
    /// Растет мед
    /// </summary>
    void GrowHoney() {
        // Callers only call this while _honeys is non-empty. It makes ten more random tries, then
        // one linear pass. The new honey cell joins _honeys so it can spread later.
        int idx = Helper.SyncRand(0, _honeys.Count);
        StoneCell cellForHoney = _honeys[idx].GetNeighbourForGrowHoney();
        int iter = 0;
        while (cellForHoney == null) {
            iter++;
            if (iter > 10) {
                for (int i = 0; i < _honeys.Count; i++) {
                    idx = (idx + 1) % _honeys.Count;
                    cellForHoney = _honeys[idx].GetNeighbourForGrowHoney();
                    if (cellForHoney != null)
                        break;
                }
                break;
            }
            idx = Helper.SyncRand(0, _honeys.Count);
            cellForHoney = _honeys[idx].GetNeighbourForGrowHoney();
        }
        if (cellForHoney != null) {
            _honeys.Add(cellForHoney);
            var bkg = _bkgField.GrowHoney(_pool.IndexOf(cellForHoney));
            cellForHoney.GrowHoney(bkg);
        }
    }

    //free space and diagonal drop
    bool TryCrossDrop(int idx) {
        // Only a movable, live cell at rest can slide diagonally. Cells whose pool index is at
        // most _width / 2 try down-right first; all others try down-left first.
        StoneCell item = _pool[idx];
        if (!item.CanMove ||
            item.IsDestroyed ||
            !item.IsPathFinished())
            return false;
        
        if (idx <= _width / 2) {
            if (TryCrossDrop(item, 1))
                return true;
            if (TryCrossDrop(item, 3))
                return true;
        } else {
            if (TryCrossDrop(item, 3))
                return true;
            if (TryCrossDrop(item, 1))
                return true;
        }
        return false;
    }

    /// <summary>
    /// dir is 1 (down-right) or 3 (down-left). The diagonal target must be empty and not honey or
    /// dirt, and the move must not cross a stash wall or link a teleport entrance to a teleport
    /// exit.
    /// </summary>
    bool TryCrossDrop(StoneCell item, int dir) {
        StoneCell neighbour = item.Neighbours[dir];
        if (neighbour.IsHoney ||
            !neighbour.IsEmpty ||
            neighbour.IsDirth)
            return false;

        //проверим не упрётся ли в стэш
        bool salaryInCheck = dir == 1 ? item.HaveStash(Dir.E) && neighbour.HaveStash(Dir.W) : item.HaveStash(Dir.W) && neighbour.HaveStash(Dir.E);
        if (salaryInCheck)
            return false;
        
        //проверим не упрётся ли в телепорт
        bool salaryInTeleportIn = item.HaveStash(Dir.S) || item.IsTeleportIn;
        bool salaryInTeleportOut = neighbour.HaveStash(Dir.N) || neighbour.IsTeleportOut;
        if (salaryInTeleportIn && salaryInTeleportOut)
            return false;
        
        StoneCell cell = dir == 1 ? item.Neighbours[0] : item.Neighbours[4];
        if (item.IsTeleportIn && cell.IsTeleportIn)
            return false;
        cell = dir == 1 ? neighbour.Neighbours[4] : neighbour.Neighbours[0];
        if (neighbour.IsTeleportOut && cell.IsTeleportOut)
            return false;

        if (salaryInTeleportIn && dir == 1 && item.HaveStash(Dir.E))
            return false;
        if (salaryInTeleportIn && dir == 3 && item.HaveStash(Dir.W))
            return false;
        if (salaryInTeleportOut && dir == 1 && neighbour.HaveStash(Dir.W))
            return false;
        if (salaryInTeleportOut && dir == 3 && neighbour.HaveStash(Dir.E))
            return false;

        StoneCell toCell = neighbour;
        int distMult = 1;
        // The walk continues diagonally through space cells. The first one that can fall straight
        // down takes the stone with a duration of 0.14 s per step, and Drop carries it further
        // down. Example: a drop into the second space cell lasts 0.28 s.
        while (toCell.IsSpace) {
            if (CanDrop(toCell)) {
                item.DropTo(toCell, 0.035f, 0.14f * distMult);
                Drop(toCell);
                return true;
            } else {
                toCell = toCell.Neighbours[dir];
            }
            distMult++;
        }
        // If no space cell works, the stone moves into the diagonal cell itself when that cell is
        // a real, empty, unmarked cell.
        if (!neighbour.IsHole &&
            neighbour.IsEmpty && 
            !neighbour.IsMarkedEmpty) {
            item.DropTo(neighbour, 0.035f, 0.14f);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Looks straight down through space cells. The stone can fall only if the first non-space cell
    /// is empty and not marked empty. A south stash, a teleport entrance, or a teleport exit, honey
    /// or dirt directly below blocks the fall.
    /// </summary>
    bool CanDrop(StoneCell stone) {
        if (stone.HaveStash(Dir.S) || stone.IsTeleportIn)
            return false;
        StoneCell neighbour = stone.Neighbours[2];
        if (neighbour.IsTeleportOut || neighbour.IsHoney || neighbour.IsDirth)
            return false;
        while (neighbour.IsSpace) {
            if (neighbour.HaveStash(Dir.S))
                return false;
            neighbour = neighbour.Neighbours[2];
        }
        return neighbour.IsEmpty && !neighbour.IsMarkedEmpty;
    }

    /// <summary>
    /// Moves the stone down past spaces into the empty cell and recurses while the landed stone can
    /// keep falling. When it cannot fall and is not moving, its colour display is refreshed.
    /// </summary>
    bool Drop(StoneCell stone) {
        bool result = false;
        StoneCell neighbour = stone.Neighbours[2];
        while (neighbour.IsSpace)
            neighbour = neighbour.Neighbours[2];
        if (neighbour.IsEmpty && !neighbour.IsMarkedEmpty) {
            stone.DropTo(neighbour, 0, 0.1f);
            if (CanDrop(neighbour))
                Drop(neighbour);
            result = true;
        } else if (!stone.IsMoved) {
            stone.UpdateColor();
        }
        return result;
    }

    /// <summary>
    /// Runs three phases each tick. Stones in teleport entrances pass to the first empty cell below
    /// their exit. Columns then fall straight and emitters fill them. Diagonal slides are only
    /// tried on ticks where nothing fell or spawned.
    /// </summary>
    void CheckDropDown() {
        int poolCount = _width * _height;
        for (int i = 0; i < poolCount; i++) {
            StoneCell cell = _pool[i];
            if (cell.IsDestroyed ||
                cell.IsCollect ||
                cell.IsMoved || 
                !cell.IsTeleportIn ||
                cell.TeleportPair < 0)
                continue;
            if (!cell.CanMove)
                cell.UpdateColor();
            else {
                var outCell = _pool[cell.TeleportPair];
                while (outCell.IsSpace)
                    outCell = outCell.Neighbours[(int)Dir.S];
                if (outCell.IsEmpty && !outCell.IsMarkedEmpty) {
                    // Top, stone, move count and position are read before the entrance cell is
                    // destroyed and handed to the exit cell's Teleport.
                    var top = cell.Top;
                    var stone = cell.Stone;
                    var movesCnt = cell.MovesCount;
                    var nextPos = cell.Pos;
                    outCell.Teleport(0, 0.2f, top, stone, movesCnt, nextPos);
                    cell.DoDestroy(true, 0, true);
                }
            }
        }

        bool isMove = false;
        // Each column is scanned bottom to top, so lower stones move first and the space they
        // leave is seen by the stones above in the same pass.
        for (int x = 0; x < _width; x++) {
            for (int y = _height - 1; y >= 0; y--) {
                int idx = x + y * _width;
                StoneCell curCell = _pool[idx];
                if (curCell.IsDestroyed)
                    continue;
                if (!curCell.CanMove)
                    curCell.UpdateColor();
                else if (CanDrop(curCell))
                    isMove = Drop(curCell) || isMove;
            }
            //have empty space
            isMove = EmmitStones(x) || isMove;
        }

        if (isMove)
            return;

        // Columns are visited in pairs from both edges. Example: width 7 gives cntX 4 and pairs
        // (0,6), (1,5), (2,4), (3,3). An even width such as 8 gives cntX 8, so every column pair
        // is visited twice. After the first slide in a pair, the upward scan of that pair stops.
        int cntX = _width % 2 == 1 ? _width / 2 + 1 : _width;

        for (int jx = 0; jx < cntX; jx++)
            for (int jy = _height - 1; jy >= 0; jy--) {
                bool fl = TryCrossDrop(jx + jy * _width);
                bool fl1 = TryCrossDrop(_width - jx - 1 + jy * _width);
                if (fl || fl1)
                    break;
            }
    }

    /// <summary>
    /// Each non-hole emitter in column x whose cell is empty spawns one stone. Special-spawn slot 0
    /// has priority, then slot 1, then a random stone. Special content never appears at colour
    /// spawn points.
    /// </summary>
    bool EmmitStones(int x, float delay = 0) {
        bool moved = false;
        for (int emmIdx = 0; emmIdx < _emiters.Count; emmIdx++) {
            int curIdx = _emiters[emmIdx];
            if (curIdx % _width != x)
                continue;
            StoneCell curCell = _pool[curIdx];
            if (curCell.IsHole)
                continue;
            if (curCell.IsEmpty) {
                _numEmits[emmIdx]++;
                int mult = _numEmits[emmIdx];
                if (_specialSpawnsCount0 > 0 &&
                    _specialSpawnsWant0 > 0 &&
                    !curCell.IsColorSpawnPoint) {
                    // The spawn starts one cell above per pending spawn. Example: the third
                    // pending spawn starts three cells up, waits 0.105 s plus delay, and falls for
                    // 0.3 s.
                    curCell.Spawn((curCell.Pos - curCell.Neighbours[2].Pos) * mult, _specialSpawnsContent0);
                    _specialSpawnsWant0--;
                    _specialSpawnsCount0--;
                } else if (_specialSpawnsCount1 > 0 && _specialSpawnsWant1 > 0 && !curCell.IsColorSpawnPoint) {
                    curCell.Spawn((curCell.Pos - curCell.Neighbours[2].Pos) * mult, _specialSpawnsContent1);
                    _specialSpawnsWant1--;
                    _specialSpawnsCount1--;
                } else
                    curCell.Spawn((curCell.Pos - curCell.Neighbours[2].Pos) * mult, Elements.StoneRandom);
                curCell.DropTo(curCell, 0.035f * _numEmits[emmIdx] + delay, mult * 0.1f);
                // After the wait plus 0.1 s the pending count drops again. The emitter is found
                // through the cell's pool index.
                new TweenWait(0.035f * _numEmits[emmIdx] + delay + 0.1f, arg => {
                    var cell = arg.GetComponent<StoneCell>();
                    int idx = _pool.IndexOf(cell);
                    _numEmits[_emiters.IndexOf(idx)]--;
                    return;

                }, curCell.gameObject).DoAlive();
                moved = true;
            }
        }
        return moved;
    }

    /// <summary>
    /// проверить возможный ход
    /// </summary>
    /// <param name="item"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    bool HaveMoveTo(StoneCell item, Dir dir, bool forTips) {
        // Swaps colours with the neighbour, runs CheckCombos, then swaps back, so the board keeps
        // its colours. A stash in that direction, or a neighbour that cannot move, is iced or is
        // dirt, rules the move out.
        if (item.HaveStash(dir))
            return false;

        StoneCell neighbour = item.Neighbours[(int)dir];
        if (!neighbour.CanMove || 
            neighbour.IsIce ||
            neighbour.IsDirth)
            return false;

        item.SwapColors(neighbour);
        CheckCombos();
        item.SwapColors(neighbour);
        if (_combos.Count > 0) {
            if (forTips) {
                KeyValuePair<StoneCell, List<StoneCell>> newTip;
                if (_combos.Contains(item)) {
                    // When the item itself is in the match, the neighbour is the stone to move;
                    // otherwise the item is. The other stone is appended last, where
                    // CheckTipsTimer reads it as the animation target.
                    newTip = new KeyValuePair<StoneCell, List<StoneCell>>(neighbour, new List<StoneCell>(_combos));
                    newTip.Value.Add(item);
                }else {
                    newTip = new KeyValuePair<StoneCell, List<StoneCell>>(item, new List<StoneCell>(_combos));
                    newTip.Value.Add(neighbour);
                }
                _tips.Add(newTip);
                
            }
            _combos.Clear();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the tip list on every call and returns the shared list, which the next rebuild
    /// clears.
    /// </summary>
    public List<KeyValuePair<StoneCell, List<StoneCell>>> GetTips() {
        HaveMoves(true);
        return _tips;
    }

    /// <summary>
    /// Найти камень для бомбы, который максимально собирает собранные элементы harvest.
    /// </summary>
    /// <param name="harvest"></param>
    /// <returns></returns>
    public StoneCell GetBombForHarvest(Elements harvest, int minCount) {
        // The scan covers every bomb, counting harvest content within radius 2 for a big bomb and
        // 1 otherwise. The comparison uses <=, so ties go to the later bomb. Null is returned when
        // the best count is under minCount.
        StoneCell result = null;
        int maxCount = 0;
        for (int i = 0; i < _pool.Count; i++) {
            StoneCell cell = _pool[i];
            if (cell.IsBomb) {
                int cnt = cell.CountNeighboursContent(cell.Stone == Elements.BigBomb ? 2 : 1, harvest);
                if (maxCount <= cnt) {
                    result = cell;
                    maxCount = cnt;
                }
            }
        }
        return maxCount >= minCount ? result : null;
    }

    /// <summary>
    /// Pending matches count as a move. In move mode, any bomb that can move and is not iced also
    /// counts. In tips mode, the method returns true after filling _tips, so callers read _tips
    /// instead.
    /// </summary>
    bool HaveMoves(bool forTips = false) {
        if (_combos.Count > 0)
            return true;

        if (forTips) {
            _tips.Clear();
        }else {   //только если чекается forMove
            for (int i = 0; i < _pool.Count; i++) {
                if (_pool[i].IsBomb &&
                    _pool[i].CanMove && !_pool[i].IsIce) {
                    return true;
                }
            }
        }
        for (int i = 0; i < _pool.Count; i++) {
            StoneCell item = _pool[i];
            if (!item.CanMove || item.IsIce || item.IsDirth)
                continue;
            // Testing only east and south covers each adjacent pair once. Move mode returns on the
            // first hit, while tips mode tests every pair so _tips collects every hint.
            if (HaveMoveTo(item, Dir.E, forTips) && !forTips) 
                return true;
            if (HaveMoveTo(item, Dir.S, forTips) && !forTips) 
                return true;
        }
        if (forTips) {
            return true;
        }else {
            return false;
        }
    }

    /// <summary>
    /// Получить камень под курсором
    /// </summary>
    public StoneCell GetTouchedItem() {
        // The horizontal distance between cells 0 and 1 is used as the cell pitch on both axes.
        // The y difference is taken from cell 0 downward because row indices grow down the screen.
        // Points off the board give null.
        float delta = _pool[1].transform.localPosition.x - _pool[0].transform.localPosition.x;
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_grid.GetComponent<RectTransform>(), Input.mousePosition, Camera.main, out localPos);
        int xPos = Mathf.RoundToInt((localPos.x - _pool[0].transform.localPosition.x) / delta);
        int yPos = Mathf.RoundToInt((_pool[0].transform.localPosition.y - localPos.y) / delta);

        if (xPos < 0 || yPos < 0 || xPos >= _width || yPos >= _height)
            return null;
        return _pool[xPos + yPos * _width];
    }

    /// <summary>
    /// Returns the first teleport with no pair (-1) in pool order, or null.
    /// </summary>
    public StoneCell GetFreeTeleport() {
        int poolCount = _width * _height;
        for (int i = 0; i < poolCount; i++) {
            StoneCell item = _pool[i];
            if (item.IsTeleport && item.TeleportPair == -1)
                return item;
        }
        return null;
    }
    #endregion

    #region Check
    /// <summary>
    /// получить индекс камня
    /// </summary>
    public int IndexOf(StoneCell stone) {
        return _pool.IndexOf(stone);
    }

    /// <summary>
    /// Compares pool indices only: a difference of 1 counts as horizontal adjacency and _width as
    /// vertical. Diagonals do not count.
    /// </summary>
    public bool IsNeighbours(int idx0, int idx1) {
        return Mathf.Abs(idx0 - idx1) == 1 ||
            Mathf.Abs(idx0 - idx1) == _width;
    }

    public bool TipsDisabled { get; set; }

    /// <summary>
    /// Проверить, что поле не изменяется
    /// </summary>
    /// <returns></returns>
    public bool IsStatic() {
        // The board is still only with no pending matches and no cell moving or being destroyed.
        if (_combos.Count > 0)
            return false;
        int poolCount = _width * _height; ;
        for (int i = 0; i < poolCount; i++) {
            if (_pool[i].IsMoved ||
                _pool[i].IsDestroyed)
                return false;
        }
        return true;
    }
    public void SetEditorMode(bool val) {
        _editorMode = val;
    }

    /// <summary>
    /// Passing null for either argument removes that restriction in ProcessTouch.
    /// </summary>
    public void SetValidDragItem(StoneCell stone, StoneCell target) {
        _validDrag = stone;
        _validDragTarget = target;
    }

    public StoneCell GetStone(int idx) {
        return _pool[idx];
    }
    #endregion

    #region Boosters
    /// <summary>
    /// бустер
    /// </summary>
    /// <param name="boost"></param>
    public bool UseBoost(DbResParam boost, Transform from, BoostFx fx) {
        // A pending boost or a moving board cancels both the new and the old boost.
        if (_selBoost != null || !IsStatic()) {
            OnCancelBoost(boost);
            OnCancelBoost(_selBoost);
            return false;
        }
        _selBoost = boost;
        _boostStone = null;
        fx.transform.position = from.position;
        if (_selBoost.Id == "pyrotechnics") {
            int iter = 0;
            int idx = Helper.SyncRand(0, _pool.Count);
            // Pyrotechnics picks a random coloured stone that is not chained or iced. After 10
            // misses it scans the board for such a stone. If none is found, the boost is cancelled.
            while (_pool[idx].Color == 0 || _pool[idx].IsChain || _pool[idx].IsIce) {
                iter++;
                if (iter > 10) {
                    for (int i = 0; i < _pool.Count; i++) {
                        if (_pool[(idx + i) % _pool.Count].Color > 0 &&
                            !_pool[(idx + i) % _pool.Count].IsChain &&
                            !_pool[(idx + i) % _pool.Count].IsIce) {
                            idx = (idx + i) % _pool.Count;
                            break;
                        }
                    }
                    if (_pool[idx].Color == 0 || _pool[idx].IsChain || _pool[idx].IsIce) {
                        _selBoost = null;
                        return false;
                    }
                    break;
                }
                idx = Helper.SyncRand(0, _pool.Count);
            }
            _boostStone = _pool[idx];
            // ApplyBoost2 runs when the effect reaches the chosen stone.
            fx.Setup(from, _boostStone.transform, ApplyBoost2);
            //fail safe
            new TweenWait(1.5f, arg => {
                // If the boost is still pending after 1.5 s, it is applied to its stone (unless
                // that stone is already a bomb) and released.
                if (_selBoost != null &&
                    _selBoost.Id == "pyrotechnics") {
                    if (_boostStone != null && !_boostStone.IsBomb)
                        ApplyBoost2();
                    OnCancelBoost(_selBoost);
                    _selBoost = null;
                }
            }).DoAlive();
            return true;
        }
        // Other boosts wait for the next press. ProcessTouch then takes the touched stone as the
        // target and starts the effect with ApplyBoost.
        _boostFx = fx;
        _boostSource = from;
        return true;//ожидание стадии выбора стоуна
    }

    void ApplyBoost2() {
        // The stone becomes a BigBomb and one unit of the boost is paid and saved. The pay is
        // skipped if the stone already turned into a bomb. The boost state is cleared in both
        // cases.
        if (_boostStone != null && !_boostStone.IsBomb) {
            LevelStats.UseBoost(_selBoost.Id);
            DataStorage.User.PayRes(_selBoost.Id, 1);
            _boostStone.ChangeContent(Elements.BigBomb);
            DataStorage.User.SaveGame();
        }
        OnCancelBoost(_selBoost);
        _boostStone = null;
        _selBoost = null;
        _boostSource = null;
    }

    /// <summary>
    /// Sweeps outward along the boosted stone's row, one column each way every 0.15 s, growing the
    /// light to span the reached cells. Example: startX 2 and width 6 reach columns 1 and 3, then 0
    /// and 4, then clamp left at 0 while right reaches 5.
    /// </summary>
    IEnumerator PlayBoost1Fx() {
        int idx = _pool.IndexOf(_boostStone);
        int startX = idx % _width;
        int startY = idx / _width;
        Vector3 cellWidth = _pool[1].Pos - _pool[0].Pos;
        _lightFx.Setup(_boostStone.Pos - cellWidth, _boostStone.Pos + cellWidth, cellWidth.magnitude);
        yield return new WaitForSeconds(0.15f);
        for (int x = 1; x < _width; x++)
        {
            int left = startX - x;
            int right = startX + x;
            if (left < 0)
            {
                left = 0;
            }
            else
            {
                StoneCell lstone = _pool[startY * _width + left];
                if (lstone.IsChain || lstone.IsIce)
                {
                    lstone.Collect(0);
                }
                else if (lstone.IsGranite)
                {
                    lstone.DestroyGranite();
                }
                else if (lstone.Color > 0 || lstone.IsBomb || lstone.Stone == Elements.Nut)
                {
                    lstone.DoDestroy(false, 0);
                }
                else if (lstone.IsBox || lstone.IsHoney || lstone.IsDirth)
                {
                    lstone.OnNeighbourCollect(Elements.SmallBomb);
                }
            }
            if (right >= _width)
            {
                right = _width - 1;
            }
            else
            {
                StoneCell rstone = _pool[startY * _width + right];
                if (rstone.IsChain)
                {
                    rstone.Collect(0);
                }
                else if (rstone.IsGranite)
                {
                    rstone.DestroyGranite();
                }
                else if (rstone.Color > 0 || rstone.IsBomb || rstone.Stone == Elements.Nut)
                {
                    rstone.DoDestroy(false, 0);
                }
                else if (rstone.IsBox || rstone.IsHoney || rstone.IsDirth)
                {
                    rstone.OnNeighbourCollect(Elements.SmallBomb);
                }
            }
            _lightFx.Setup(
                _pool[startY * _width + left].Pos - cellWidth,
                _pool[startY * _width + right].Pos + cellWidth,
                cellWidth.magnitude);
            yield return new WaitForSeconds(0.15f);
        }
        _lightFx.Visible = false;
    }

    void ApplyBoost() {
        // The resource is paid and saved before the hit. The target loses a chain or ice layer,
        // has granite cracked, or is destroyed. thunderHammer also starts the row sweep.
        LevelStats.UseBoost(_selBoost.Id);
        DataStorage.User.PayRes(_selBoost.Id, 1);
        DataStorage.User.SaveGame();
        if (_boostStone.IsChain) {
            _boostStone.Collect(0);
        } else if (_boostStone.IsIce) {
            _boostStone.Collect(0);
        } else if (_boostStone.IsGranite) {
            _boostStone.DestroyGranite();
        }else
            _boostStone.DoDestroy(false, 0);
        if (_selBoost.Id == "thunderHammer")
        {
            _lightFx.Visible = true;
            StartCoroutine(PlayBoost1Fx());
        }
        OnCancelBoost(_selBoost);
        _boostStone = null;
        _selBoost = null;
        _boostSource = null;
    }
    #endregion

    #region Update
    void CheckTipsTimer() {
        // Uses fixedDeltaTime because it only runs from FixedUpdate on static ticks.
        _tipsTimer -= Time.fixedDeltaTime;

        if (_tipsTimer < 0 && !TipsDisabled) {
            // A random tip is shown every 8 s. The moving stone animates toward the last list
            // entry, its swap partner, and the matched stones play without a target.
            _tipsTimer = 8;
            HaveMoves(true);
            if (_tips.Count > 0) {
                int idx = UnityEngine.Random.Range(0, _tips.Count);
                var kvp = _tips[idx];
                kvp.Key.PlayTipsAnim(kvp.Value[kvp.Value.Count - 1]);
                for (int i = 0; i < kvp.Value.Count - 1; i++)
                    kvp.Value[i].PlayTipsAnim(null);
            }
        }else if (_waitCheckFullRespawn) {
            // This branch runs when the hint time has not yet expired or tips are disabled. It
            // performs the no-move check once per settle.
            _waitCheckFullRespawn = false;
            if (!HaveMoves())
                RunFullRespawn();
        }
    }

    /// <summary>
    /// Основной цикл ожидания, вычисления
    /// </summary>
    void FixedUpdate() {
        //респавн отменяет все остальное
        if (_cleanUpTimer > -0.5f)
            return;

        // Once the lock ends, the timer is snapped to -1 so the idle test stays simple.
        if (_lockTimer > -0.5f) {
            _lockTimer -= Time.fixedDeltaTime;
            if (_lockTimer < 0)
                _lockTimer = -1;
            return;
        }

        // This order matters: matches found in the current state are collected before falling, and
        // the resulting falls are matched on later ticks.
        CheckCombos();
        CollectCombos();
        CheckDropDown();

        if (IsStatic()) {
            // Rivers and generators advance once after each move, on the first tick the board is
            // still. Later still ticks handle tips.
            if (_waitWaterFlow) {
                RunWaterFlow();
                RunGenerators();
                _waitWaterFlow = false;
            }
            else
                CheckTipsTimer();
        } else {
            // Any motion pushes the next hint back to 5 s and re-arms the no-move check.
            _waitCheckFullRespawn = true;
            if (!TipsDisabled)
                _tipsTimer = 5;
        }
    }

    /// <summary>
    /// The sweep takes over the whole update. Touch is only read on the game screen.
    /// </summary>
    void Update() {
        if (_cleanUpTimer > -.5f) {
            UpdateCleanUp();
            return;
        }
        if (_lockTimer > -0.5f)
            return; //замок срабатывает только на ход пользователя иначе появляется дополнительный ход

        if (ScreenManager.CurManager.CurScreen.name == "game")
            ProcessTouch();

        _nextSpecial -= Time.deltaTime;
        if (_pool.Count > 0 && _nextSpecial < 0) {
            // Random.Range with int arguments gives 0 to 3 whole seconds until the next idle
            // animation.
            _nextSpecial = UnityEngine.Random.Range(0, 4);
            int counter = 0;
            int index = UnityEngine.Random.Range(0, _pool.Count);
            // Tries up to nine random cells, then steps linearly. If the counter reaches the pool
            // size, no free cell was found and no animation plays.
            for (int i = 0; i < _pool.Count; i++,counter++) {
                if (_pool[index].CanMove &&
                    !_pool[index].IsMoved && !_pool[index].IsDestroyed)
                    break;
                if (counter < 9)
                    index = UnityEngine.Random.Range(0, _pool.Count);
                else
                    index = (index + 1) % _pool.Count;
            }
            if (counter < _pool.Count)
                _pool[index].PlaySpecial();
        }

    }

    /// <summary>
    /// Replays a swap or a tap without checking adjacency or matches. A null target means a tap on
    /// from, which only acts when from is a bomb.
    /// </summary>
    public void MakeBotMove(StoneCell from, StoneCell to) {
        _lastDragIdx0 = _pool.IndexOf(from);
        if (to != null) {
            _lastDragIdx1 = _pool.IndexOf(to);
            OnMove();
            from.Swap(to);
            ScreenManager.PlaySoundFx("usin_move");
            _waitWaterFlow = true;
        } else if (from.IsBomb) {
            OnMove();
            from.DoDestroy(false, 0.0f);
            from.Select = -1;
            _waitWaterFlow = true;
        if (_honeys.Count > 0 && !from.HaveHoneyNeighbours(from.Stone == Elements.BigBomb ? 2 : 1))
                GrowHoney();
        }
    }

    void ProcessTouch() {
        if (Input.GetMouseButtonDown(0)) {
            // Up and Right are recomputed from cell positions on each press. This needs at least
            // _width + 1 cells.
            StoneCell.Up = _pool[0].Pos - _pool[_width].Pos;
            StoneCell.Right = _pool[1].Pos - _pool[0].Pos;
            // начинаем драг нового объекта
            _dragItem = GetTouchedItem();

            if (_dragItem != null) {
                if (_dragItem.IsMoved || _dragItem.IsIce || _dragItem.IsGranite || _dragItem.IsDirth)
                    _dragItem = null;
            }
            // если дракнули по уже активированному бусту
            if (_selBoost != null && _boostStone == null) {
                if (_validDrag != null && _dragItem != _validDrag)
                    _dragItem = null;
                else if (_dragItem == null || (_dragItem.Color == 0 && _dragItem.Stone != Elements.Nut && !_dragItem.IsChain)) {
                    OnCancelBoost(_selBoost);
                    _selBoost = null;
                    _boostFx = null;
                    _boostSource = null;
                } else {
                    _boostStone = _dragItem;
                    _boostFx.Setup(_boostSource, _boostStone.transform, ApplyBoost);
                }
                _dragItem = null;
            }
            // A tutorial restriction from SetValidDragItem drops any grab other than the allowed
            // stone.
            if (_validDrag != null && _validDrag != _dragItem) {
                _dragItem = null;
            }
            if (_dragItem != null && !_dragItem.CanMove)
                _dragItem = null;
            if (_dragItem != null) {
                _tipsTimer = 5;
                _waitCheckFullRespawn = true;
            }
        }

        //запуск драга
        if (Input.GetMouseButton(0) && _dragItem != null) {
            var itemUnderDrag = GetTouchedItem();

            //применение для свайпов
            if (_dragItem != itemUnderDrag && itemUnderDrag != null &&
                itemUnderDrag.CanMove && !itemUnderDrag.IsMoved && 
                _combos.Count == 0 && !itemUnderDrag.IsIce &&
                !itemUnderDrag.IsDirth) {
                _lastDragIdx0 = _pool.IndexOf(_dragItem);
                _lastDragIdx1 = _pool.IndexOf(itemUnderDrag);
                int neibIdx = Array.IndexOf(_dragItem.Neighbours, itemUnderDrag);
                // A vertical swap through a teleport entrance or exit is ignored, though the drag
                // still ends.
                if ((neibIdx == 6 && itemUnderDrag.IsTeleportIn) ||
                    (neibIdx == 2 && itemUnderDrag.IsTeleportOut) ||
                    (neibIdx == 6 && _dragItem.IsTeleportOut) ||
                    (neibIdx == 2 && _dragItem.IsTeleportIn)) {
                } else if (IsNeighbours(_lastDragIdx0, _lastDragIdx1)) {
                    if (_validDragTarget == null ||
                        itemUnderDrag == _validDragTarget) {
                        if (!_dragItem.HaveStash((Dir)neibIdx)) {
                            //проверить комбинацию проверкой для бомб и комбо
                            _dragItem.SwapColors(itemUnderDrag);
                            CheckCombos();
                            _dragItem.SwapColors(itemUnderDrag);
                            if (_combos.Count >= 3 || _dragItem.IsBomb || itemUnderDrag.IsBomb) {
                                //перемещение
                                OnMove();
                                _dragItem.Swap(itemUnderDrag);
                                ScreenManager.PlaySoundFx("usin_move");
                                _waitWaterFlow = true;
                            } else {
                                //проверка оказалась ложная, откат 
                                _dragItem.SwapSwap(itemUnderDrag);
                                ScreenManager.PlaySoundFx("usin_wrong");
                            }
                            _combos.Clear();
                        }
                    } 
                }
                _dragItem = null;
            }
        }

        //сброс сдвига камней
        if (Input.GetMouseButtonUp(0)) {
            //применение для тапа
            if (_dragItem != null && _validDragTarget == null) {
                if (_dragItem.Select > -0.5f && _dragItem.Select < 0.5f)
                {
                    OnMove();
                    _dragItem.DoDestroy(false, 0);
                    _dragItem.Select = -1;
                    _waitWaterFlow = true;

                    if (_dragItem.IsBomb && _honeys.Count > 0 &&
                    !_dragItem.HaveHoneyNeighbours(_dragItem.Stone == Elements.BigBomb ? 2 : 1))
                        GrowHoney();
                }
                else
                {
                    _dragItem.Select = _dragItem.Select > -0.5f ? -1 : 0;
                }
                _dragItem = null;
            }

            // The drag is cleared on every release, even when no tap was processed.
            _dragItem = null;
        }

    }

    /// <summary>
    /// очистка линий поля при полном респавне
    /// </summary>
    void UpdateCleanUp() {
        // The light tween moves upward from below the bottom row. Each frame, at most one row is
        // cleared once the light passes that row's lower edge.
        _cleanUpTimer -= _cleanUpKoef * Time.deltaTime;
        float cellSize = (_pool[_width].Pos - _pool[0].Pos).magnitude;

        float cleanUpPos = _lightFx.Pos.y;
        if (_nextCleanUpLine >= 0) {
            float lineBorderPos = _pool[_nextCleanUpLine * _width].Pos.y;
            if (lineBorderPos - cellSize * 0.5f < cleanUpPos) {

                CleanupLine(_nextCleanUpLine);
                _nextCleanUpLine--;
            }
        }

        // The light hides at 0, but the timer keeps falling. FixedUpdate and input stay paused
        // until the timer drops below -0.5.
        if (_cleanUpTimer < 0 && _nextCleanUpLine < 0)
            _lightFx.Visible = false;
    }

    /// <summary>
    /// Destroys each movable, non-iced coloured stone in the row. After 0.35 s it respawns a random
    /// stone there and recolours it if that stone starts a match.
    /// </summary>
    void CleanupLine(int line) {
        for (int i = 0; i < _width; i++) {
            var cell = _pool[line * _width + i];
            if (cell.IsColorUsin &&
                cell.CanMove && !cell.IsIce) {
                cell.DoDestroy(true, 0);
                new TweenWait(0.35f, arg => {
                    var c = arg.GetComponent<StoneCell>();
                    c.Spawn(Vector3.zero, Elements.StoneRandom);
                    CheckCombos();
                    for (int j = 0; j < _combos.Count; j++)
                        if (cell == _combos[j])
                            cell.ChangeColor();
                    _combos.Clear();
                    return;
                }, cell.gameObject).DoAlive();
            }
        }
    }
    /// <summary>
    /// The light starts one row below the board and spans one cell past each side. It tweens to the
    /// left of cell 0 over 2 s divided by _cleanUpKoef, while UpdateCleanUp clears rows from the
    /// bottom up.
    /// </summary>
    void RunFullRespawn() {
        _lightFx.Visible = true;
        if (_pool.Count == 0)
            return;
        Vector3 stepX = _pool[1].Pos - _pool[0].Pos;
        Vector3 stepY = _pool[_width].Pos - _pool[0].Pos;
        Vector3 fromPos = _pool[_width * (_height - 1)].Pos - stepX + stepY;
        Vector3 toPos = _pool[_width * _height - 1].Pos + stepX + stepY;
        _lightFx.Setup(fromPos, toPos, stepX.magnitude);

        _cleanUpTimer = 2f;
        _nextCleanUpLine = _height - 1;
        new TweenMoveTo(_cleanUpTimer / _cleanUpKoef, _lightFx.transform, _pool[0].Pos - stepX).DoAlive();
    }

    //активировать генераторы льда и меда
    void RunGenerators() {
        for (int i = 0; i < _pool.Count; i++) {
            if (_pool[i].IsIceMaker)
                _pool[i].MakeIce();
            else if (_pool[i].IsJarHoney) {
                var result = _pool[i].WhereMakeHoney();
                if (result != null) {
                    _honeys.Add(result);
                    var bkg = _bkgField.GrowHoney(_pool.IndexOf(result));
                    result.GrowHoney(bkg);
                }
            }
        }
    }

    /// <summary>
    /// Если нужно - двигать жидкость в реках
    /// </summary>
    void RunWaterFlow() {
        for (int i = 0; i < _waters.Count; i++) {
            var river = _waters[i];
            RunRiverFlow(river);
        }
    }

    /// <summary>
    /// Each stone shifts one place toward the river's end. The last stone's content goes to the
    /// first cell: through DropFrom when the river loops back to river[0], otherwise through
    /// Teleport with its move count. Example: A, B, C gives B to C, A to B, and C's content to A.
    /// </summary>
    void RunRiverFlow(List<StoneCell> river) {
        if (river.Count < 2)
            return;
        var start = river[river.Count - 1];
        var neighbor = start.GetWaterNeighbor();
        bool circ = neighbor == river[0];
        //все камни реки сдвигаются на одну клетку по течению
        Elements top = start.Top;
        Elements stone = start.Stone;
        int moves = start.MovesCount;
        Vector3 nextPos = start.Pos;
        
        for (int i = river.Count - 2; i >= 0; i--)
        {
            river[i].DropTo(river[i + 1], 0, 0.4f, true);
        }
        if (circ)
            river[0].DropFrom(0f, 0.4f, top, stone, nextPos);
        else {
            river[0].Teleport(0f, 0.4f, top, stone, moves, nextPos);
        }
    }
    #endregion

    #region  RewardBomb
    /// <summary>
    /// Each bomb tries a random cell, then up to ten more random cells, then one linear pass. Even
    /// counters place SmallBomb and odd counters BigBomb, delayed by counter * interval. The return
    /// value is the number placed, which stops early at the first failure.
    /// </summary>
    public int MakeRewardBombs(int count, float interval)
    {
        _rewardBombs.Clear();
        for (int counter = 0; counter < count; counter++)
        {
            int iter = 0;
            int randomIdx = Helper.SyncRand(0, _pool.Count);
            StoneCell selectedCell = null;
            if (_pool[randomIdx].CanPlaceBomb())
            {
                selectedCell = _pool[randomIdx];
            }
            else
            {
                while (selectedCell == null)
                {
                    iter++;
                    if (iter > 10)
                    {
                        for (int i = 0; i < _pool.Count; i++)
                        {
                            randomIdx = (randomIdx + i) % _pool.Count;
                            if (_pool[randomIdx].CanPlaceBomb())
                            {
                                selectedCell = _pool[randomIdx];
                                break;
                            }
                        }
                        if (selectedCell == null)
                            break;
                    }
                    randomIdx = Helper.SyncRand(0, _pool.Count);
                    if (_pool[randomIdx].CanPlaceBomb())
                        selectedCell = _pool[randomIdx];
                }
            }
            if (selectedCell != null)
            {
                selectedCell.SpawnBomb(counter % 2 == 1 ? Elements.BigBomb : Elements.SmallBomb,
                    counter * interval);
                _rewardBombs.Add(selectedCell);
            }
            else
            {
                return counter;
            }
        }
        return count;
    }
    public void DestroyRewardBombs()
    {
        // Detonates in spawn order, 0.1 s apart.
        for (int idx = 0; idx < _rewardBombs.Count; idx++)
        {
            _rewardBombs[idx].DoDestroy(false, idx * 0.1f);
        }
    }
    #endregion

    //для авто бомб
    public void DestroyBombs()
    {
        // Detonates every bomb on the board in pool order, each one 0.1 s after the previous.
        int cnt = 0;
        for (int idx = 0; idx < _pool.Count; idx++)
        {
            if (_pool[idx].IsBomb)
            {
                _pool[idx].DoDestroy(false, cnt * 0.1f);
                cnt++;
            }
        }
    }


}
