/*
 * Runs a match-three board for a networked two-player match. A flat pool of cells is built from
 * level JSON, and each cell is linked to its eight neighbours. Every FixedUpdate the board finds
 * runs, collects them (runs of four or more of one colour also make a bomb), drops stones straight
 * down and diagonally, and spawns new stones at emitter cells. Only the host or an offline game
 * resolves matches and falls; a client queues the host's sync actions, replays them in order and
 * asks for the whole field when the queue stalls. Turns alternate through _curPlayerMove and
 * _nextPlayerMove: NextTurn marks a move as spent, and the host switches the turn once the board
 * is static.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using utils;

namespace Combat
{
	public class StoneFieldPvP : ExtMonoBeh
	{
		/// <summary>
		/// Raised after a cell is destroyed, with the content it held; it is suppressed while the
		/// cleanup sweep is running.
		/// </summary>
		public UnityAction<StoneCellPvP, Elements> OnCollect;

		public UnityAction<StoneCellPvP, Elements> OnPreCollect;

		/// <summary>
		/// Invoked when a local or bot move is accepted; those call sites do not null-check it, so
		/// it must be assigned before input or bot play starts.
		/// </summary>
		public UnityAction OnMove;

		/// <summary>
		/// Added into each cell's own GetEffect when the cell is created, so a value assigned after
		/// the pool has grown does not reach the cells already created.
		/// </summary>
		public Func<JemEffects> GetEffect;

		public UnityAction<StoneCellPvP, StoneCellPvP> OnActionSwap;

		/// <summary>
		/// Raised for a swap that makes no match, where the two stones animate back to their
		/// places.
		/// </summary>
		public UnityAction<StoneCellPvP, StoneCellPvP> OnActionSwapSwap;

		public UnityAction OnActionUpdateField;

		/// <summary>
		/// Receives the int value of the role that now has the move.
		/// </summary>
		public UnityAction<int> OnActionNextTurn;

		/// <summary>
		/// All cells in row-major order, index = x + _width * y. Row 0 is the top row
		/// (InitNeighbours treats idx + _width as south, and GetTouchedItem counts y downward).
		/// </summary>
		private readonly List<StoneCellPvP> _pool = new List<StoneCellPvP>();

		private GridLayoutGroup _grid;

		/// <summary>
		/// Hidden template cell that also serves as a sentinel: every off-board neighbour slot
		/// points to it, and its own neighbours point back to itself, so neighbour lookups never
		/// return null.
		/// </summary>
		private StoneCellPvP _sample;

		private int _width;

		private int _height;

		/// <summary>
		/// For each emitter, the number of spawned stones still falling in; EmmitStones uses it to
		/// stack new stones higher above the emitter.
		/// </summary>
		private int[] _numEmits;

		private KeyValuePair<StoneCellPvP, StoneCellPvP> _swap;

		private StoneCellPvP _dragItem;

		/// <summary>
		/// When set, only this stone may be dragged or tapped, and only onto _validDragTarget; null
		/// means no restriction.
		/// </summary>
		private StoneCellPvP _validDrag;

		private StoneCellPvP _validDragTarget;

		public UnityAction<DbResParam> OnCancelBoost;

		public bool TipsDisabled
		{
			get;
			set;
		}

		/// <summary>
		/// The boost waiting to be used; _boostStone is its target cell, which stays null while the
		/// player still has to tap one.
		/// </summary>
		private DbResParam _selBoost;

		private StoneCellPvP _boostStone;

		private LightFxView _lightFx;

		/// <summary>
		/// For each column, the pool index of its lowest non-hole cell, or -1 when the whole column
		/// is holes.
		/// </summary>
		private int[] _downStones;

		private bool _editorMode;

		private int _nextCleanUpLine;

		/// <summary>
		/// Stays at -1 when idle. Any value above -0.5 means the full-board cleanup sweep is
		/// running, which pauses FixedUpdate, touch input and collect events.
		/// </summary>
		private float _cleanUpTimer = -1f;

		/// <summary>
		/// Divides the sweep length: the light tween lasts _cleanUpTimer / _cleanUpKoef seconds.
		/// </summary>
		private float _cleanUpKoef = 1f;

		/// <summary>
		/// Seconds until the next idle animation on a random cell.
		/// </summary>
		private float _nextSpecial;

		private float _tipsTimer;

		private BoostFx _boostFx;

		private Transform _boostSource;

		/// <summary>
		/// Time the head of _syncActions has failed to apply; after 1.5 s a client asks for the
		/// whole field.
		/// </summary>
		private float _desyncTimer;

		/// <summary>
		/// Role that gets the move at the next SwitchPvPMove.
		/// </summary>
		private CmdNet.UNetRole _nextPlayerMove;

		/// <summary>
		/// Set by an accepted move when the level has rivers, so that the next static frame runs
		/// RunWaterFlow once instead of switching the turn.
		/// </summary>
		private bool _waitWaterFlow;

		private Match3Bot _bot;

		/// <summary>
		/// Runs before Setup. It points all of the template's neighbour slots at itself and hides
		/// it, so it can act as the off-board sentinel.
		/// </summary>
		private void Awake()
		{
			_grid = GetComponent<GridLayoutGroup>();
			_sample = GetChild<StoneCellPvP>("item");
			for (int i = 0; i < _sample.Neighbours.Length; i++)
			{
				_sample.Neighbours[i] = _sample;
			}
			_sample.Visible = false;
		}

		public void Init(LightFxView lightFx)
		{
			_lightFx = lightFx;
		}

		public List<StoneCellPvP> GetPool()
		{
			return _pool;
		}

		public void SetPool(List<StoneCellPvP> pool)
		{
		}

		public void Setup(JSONNode level)
		{
			// Re-seeding with the level seed lets synced random calls repeat the same results for
			// the same level; a seed of zero or less falls back to the current time.
			M3Storage.Storage.Clear();

			int seed = level.GetInt("seed");
			Helper.SetRandomize(seed > 0 ? seed : (int)Helper.TimeStampMs);
			_width = level.GetInt("mapWidth");
			_height = level.GetInt("mapHeight");
			_grid.constraintCount = _width;
			int totalCount = _height * _width;
			// New cells are created through OnCreateCell, which wires up their event handlers.
			// Every cell is then cleaned and told its own index.
			Helper.ResizePool(_pool, _sample, totalCount, OnCreateCell);
			for (int i = 0; i < totalCount; i++)
			{
				_pool[i].Clean();
				_pool[i].PositionIndex = i;
			}
			JSONArray jsonCells = level.GetArray("cells");
			for (int i = 0; i < jsonCells.Count; i++)
			{
				int x = jsonCells[i].GetInt("x");
				// Only the upper bounds are checked; a cell outside the map width or height is
				// ignored.
				if (x >= _width) continue;
				int y = jsonCells[i].GetInt("y");
				if (y >= _height) continue;
				// For example, with mapWidth 8, x = 3 and y = 2 give pos 19. Neighbour links are
				// set only for the cells listed in the JSON.
				int pos = x + _width * y;
				_pool[pos].Setup(jsonCells[i], _editorMode);
				InitNeighbours(pos);
			}
			// The scan runs from the bottom row upward. For example, with height 6 and width 8, if
			// column 2 is a hole at row 5 but not at row 4, the entry becomes 4 * 8 + 2 = 34.
			_downStones = new int[_width];
			for (int j = 0; j < _width; j++)
			{
				_downStones[j] = -1;
				for (int k = _height - 1; k >= 0; k--)
				{
					int pos = k * _width + j;
					if (!_pool[pos].IsHole)
					{
						_downStones[j] = pos;
						break;
					}
				}
			}

			// Any run already present in the starting layout gets ChangeColor called on each of
			// its cells. _combos is then emptied so that the first FixedUpdate does not collect
			// them.
			CheckCombos();
			for (int m = 0; m < _combos.Count; m++)
			{
				_combos[m].ChangeColor();
			}
			_combos.Clear();
			// On the game screens the board gets up to ten passes: while HaveMoves finds no move,
			// every row goes through CleanupLine.
			if (ScreenManager.CurManager.CurScreen.name == "game" ||
				ScreenManager.CurManager.CurScreen.name == "gamePvP")
				for (int n = 0; n < 10; n++)
				{
					if (HaveMoves(false))
					{
						break;
					}
					for (int y = 0; y < _height; y++)
					{
						CleanupLine(y, false);
					}
				}
			M3HelperPvP.UpdateEmmiters(_emiters, _width, _height, _pool);
			// One counter per emitter, so it must be sized after UpdateEmmiters has filled
			// _emiters.
			_numEmits = new int[_emiters.Count];
			M3HelperPvP.GenerateStatues(level, totalCount, _pool);
			M3HelperPvP.BuildWaters(_waters, totalCount, _pool);

			_tipsTimer = 5;
			LevelStats.Reset();
			if (!_editorMode)
			{
				// Level stats are reset in every mode, but set up and started only outside editor
				// mode.
				LevelStats.Setup(level);
				LevelStats.Start();
			}

			_bot = null;
			// A bot is chosen only in a bot game; it plays the Client role (see FixedUpdate).
			if (theGame.TheGame.GetComponent<UNetComponent>().IsBotGame())
			{
				_bot = M3HelperPvP.SelectBot(level);
			}
		}

		public void SetField(CmdNet.UnetStonesModel stones)
		{
			// Applies the models by treating PositionIndex directly as a pool index, skipping
			// values outside the pool.
			for (int i = 0; i < stones.Stones.Count; i++)
			{
				CmdNet.UnetStoneModel stoneModel = stones.Stones[i];
				int posIdx = stoneModel.PositionIndex;
				if (posIdx < 0 || posIdx >= _pool.Count)
					continue;
				_pool[posIdx].SetModel(stoneModel, true);
			}
		}

		public void SetStones(CmdNet.UnetStonesModel stones)
		{
			// Unlike SetField, each model is matched by searching the cells' PositionIndex, and
			// models with no matching cell are skipped.
			foreach (var pStoneModel in stones.Stones)
			{
				StoneCellPvP item = _pool.Find(g => g.PositionIndex == pStoneModel.PositionIndex);
				if (item == null)
					continue;
				item.SetModel(pStoneModel, !false);
			}
		}

		public CmdNet.UnetStonesModel GetFieldModel()
		{
			// One model per cell, in pool order, so the list index equals the position index.
			CmdNet.UnetStonesModel res = new CmdNet.UnetStonesModel();
			for (int i = 0; i < _pool.Count; i++)
			{
				res.Stones.Add(_pool[i].GetModel());
			}
			return res;
		}

		public void ApplySyncAction(int stoneIndex, object model)
		{
			// A client does not apply the action now: it queues it for FixedUpdate, which replays
			// the queue in order. Actions for unknown positions are dropped.
			var pComp = theGame.TheGame.GetComponent<UNetComponent>().GetCombatComponent();
			bool host = pComp != null && pComp.CombatGameRole == CmdNet.UNetRole.Host;

			StoneCellPvP item = _pool.Find(g => g.PositionIndex == stoneIndex);
			if (!host)
			{
				if (item != null)
					_syncActions.Add(new KeyValuePair<StoneCellPvP, object>(item, model));
				return;
			}

			if (item == null)
				return;

			// On the host, destroying a bomb or swapping spends the current turn. A swap also
			// records both indices, so that CollectCombosPvP can tell which combos came from this
			// move.
			if (model is CmdNet.UnetDestroyStoneModel && item.IsBomb)
			{
				NextTurn();
			}
			item.ApplySyncActions(model);
			if (model is CmdNet.UnetSwapStonesModel)
			{
				NextTurn();
				CmdNet.UnetSwapStonesModel pSwapModel = (CmdNet.UnetSwapStonesModel)model;
				_lastDragIdx0 = pSwapModel.PositionIndex;
				_lastDragIdx1 = pSwapModel.To;
			}
		}

		public void NextTurn()
		{
			// None tells the host's FixedUpdate to call SwitchPvPMove once the board settles.
			_curPlayerMove = CmdNet.UNetRole.None;
		}

		public void ApplySwitchMove(int next)
		{
			// Sets the role received from the host as the next mover, then switches to it. For
			// example, next = Client makes _curPlayerMove Client and _nextPlayerMove Host.
			_nextPlayerMove = (CmdNet.UNetRole)next;
			var pMove = SwitchPvPMove();
			if (OnActionNextTurn != null)
				OnActionNextTurn.Invoke(pMove);
		}

		private void OnCreateCell(StoneCellPvP item)
		{
			// Every cell reports destroy, pre-destroy and swap to the field; GetEffect is added
			// with the value the field holds at this moment.
			item.OnDestroy += OnDestroyCell;
			item.OnPreDestroy += OnPreDestroyCell;
			item.OnSwap += OnSwapCell;
			item.GetEffect += GetEffect;
		}

		private void OnSwapCell(StoneCellPvP cell)
		{
			// A bomb that has been swapped detonates after a 0.1 s delay.
			if (cell.IsBomb)
			{
				cell.DoDestroy(false, 0.1f);
			}
		}

		private void OnPreDestroyCell(StoneCellPvP cell, Elements content)
		{
			// Collect events are muted while the cleanup sweep runs, so reshuffled stones do not
			// count as collected.
			if (_cleanUpTimer > -0.5f)
				return;

			if (OnPreCollect != null) OnPreCollect(cell, content);
		}

		private void OnDestroyCell(StoneCellPvP cell, Elements content)
		{
			if (_cleanUpTimer > -0.5f)
				return;

			// A collected key destroys every lock of the same colour anywhere on the board.
			if (content == Elements.KeyRed || content == Elements.KeyYellow)
			{
				int numCells = _width * _height;
				for (int i = 0; i < numCells; i++)
				{
					if (content == Elements.KeyRed && _pool[i].Stone == Elements.LockRed)
					{
						_pool[i].DoDestroy(false);
					}
					if (content == Elements.KeyYellow && _pool[i].Stone == Elements.LockYellow)
					{
						_pool[i].DoDestroy(false);
					}
				}
			}
			if (OnCollect != null) OnCollect(cell, content);

			// Bombs explode only after OnCollect has been raised for them.
			if (content == Elements.SmallBomb || content == Elements.BigBomb)
			{
				Bomb(cell, content);
			}
		}

		public void InitNeighbours(int idx)
		{
			// All slots are first reset to the sentinel, then only in-bounds neighbours are filled
			// in. For example, with width 8, cell 0 gets only E (1), S (8) and SE (9); its other
			// five slots stay the sentinel.
			StoneCellPvP item = _pool[idx];
			for (int i = 0; i < item.Neighbours.Length; i++)
			{
				item.Neighbours[i] = _sample;
			}
			int x = idx % _width;
			int y = idx / _width;
			if (x < _width - 1)
			{
				item.Neighbours[0] = _pool[idx + 1]; // E
			}
			if (x > 0)
			{
				item.Neighbours[4] = _pool[idx - 1]; // W
			}
			if (y < _height - 1)
			{
				item.Neighbours[2] = _pool[idx + _width]; // S
				if (x < _width - 1)
				{
					item.Neighbours[1] = _pool[idx + 1 + _width]; // SE
				}
				if (x > 0)
				{
					item.Neighbours[3] = _pool[idx - 1 + _width]; // SW
				}
			}
			if (y > 0)
			{
				item.Neighbours[6] = _pool[idx - _width]; // N
				if (x < _width - 1)
				{
					item.Neighbours[7] = _pool[idx + 1 - _width]; // NE
				}
				if (x > 0)
				{
					item.Neighbours[5] = _pool[idx - 1 - _width]; // NW
				}
			}
		}

		private void DoBombNeighbour(Vector3 bombPos, StoneCellPvP cell, int dir)
		{
			// The checks run in order, and the first match wins: chains and ice are collected;
			// boxes get a neighbour hit; fixed bushes are destroyed. Cells that are moving,
			// collecting or marked empty lose only a bush. Coloured stones and bombs are destroyed
			// outward from the blast centre, and anything else gets a neighbour hit.
			StoneCellPvP neighbour = cell.Neighbours[dir];
			if (neighbour.IsChain)
			{
				neighbour.Collect(0);
			}
			else if (neighbour.IsIce)
			{
				neighbour.Collect(0);
			}
			else if (neighbour.IsBox)
			{
				neighbour.OnNeighbourCollect();
			}
			else if (!neighbour.CanMove && neighbour.IsBush)
			{
				neighbour.DestroyBush();
			}
			else if (neighbour.IsMoved || neighbour.IsCollect || neighbour.IsMarkedEmpty)
			{
				if (neighbour.IsBush)
				{
					neighbour.DestroyBush();
				}
			}
			else if (neighbour.Color > 0 || neighbour.IsBomb)
			{
				neighbour.DoBombDestroy(bombPos);
			}
			else
			{
				neighbour.OnNeighbourCollect();
			}
		}

		private void Bomb(StoneCellPvP cell, Elements type)
		{
			// The position is saved before the bomb cell is destroyed, so every neighbour hit uses
			// the original blast centre.
			Vector3 pos = cell.Pos;
			cell.DoDestroy(false);
			const int numDir = 8;
			for (int i = 0; i < numDir; i++)
			{
				DoBombNeighbour(pos, cell, i);
				// A big bomb also reaches a second ring. Straight directions go one cell further,
				// and each diagonal neighbour hits its two orthogonal neighbours that point away
				// from the centre; for example, NE (7) hits its N (6) and E (0). The result is a
				// 5x5 square without its four corners, 21 cells including the centre.
				if (type == Elements.BigBomb)
				{
					StoneCellPvP neighbour = cell.Neighbours[i];
					if (i != 7 && i != 5 && i != 1 && i != 3)
					{
						DoBombNeighbour(pos, neighbour, i);
					}
					else if (i == 7)
					{
						DoBombNeighbour(pos, neighbour, 6);
						DoBombNeighbour(pos, neighbour, 0);
					}
					else if (i == 5)
					{
						DoBombNeighbour(pos, neighbour, 6);
						DoBombNeighbour(pos, neighbour, 4);
					}
					else if (i == 1)
					{
						DoBombNeighbour(pos, neighbour, 2);
						DoBombNeighbour(pos, neighbour, 0);
					}
					else if (i == 3)
					{
						DoBombNeighbour(pos, neighbour, 2);
						DoBombNeighbour(pos, neighbour, 4);
					}
				}
			}
		}

		/// <summary>
		/// Hint moves. The key is the cell to move. The list holds the matched cells with the swap
		/// partner last, or for a bomb either a single null (tap) or a single side neighbour.
		/// </summary>
		private readonly List<KeyValuePair<StoneCellPvP, List<StoneCellPvP>>> _tips = new List<KeyValuePair<StoneCellPvP, List<StoneCellPvP>>>();

		private readonly List<StoneCellPvP> _bombs = new List<StoneCellPvP>();

		private readonly List<int> _emiters = new List<int>();

		private readonly List<List<StoneCellPvP>> _waters = new List<List<StoneCellPvP>>();

		/// <summary>
		/// Host actions a client has received but not yet applied, kept in arrival order.
		/// </summary>
		private readonly List<KeyValuePair<StoneCellPvP, object>> _syncActions = new List<KeyValuePair<StoneCellPvP, object>>();

		/// <summary>
		/// Pool indices of the last swapped pair, or -1. They are cleared only after a collect that
		/// included one of them, so later cascades do not count as the player's swap.
		/// </summary>
		private int _lastDragIdx0 = -1;

		private int _lastDragIdx1 = -1;

		/// <summary>
		/// Cells in the runs found by the latest CheckCombos. HaveMoveTo and the touch trial swap
		/// reuse this list, so it must be empty before they run.
		/// </summary>
		private readonly List<StoneCellPvP> _combos = new List<StoneCellPvP>();

		/// <summary>
		/// Both arrays are indexed by Color - 1, so they cover colours 1 to 5.
		/// </summary>
		private readonly int[] _comboColors = new int[5];

		private readonly int[] _comboBombIdx = new int[5];

		private void TryComboNeighbours(StoneCellPvP cell, int dir)
		{
			// A run is counted only from its first cell: the cell behind it (W for dir 0, N for
			// dir 2) must not share its colour. A cell next to a moving stone is skipped.
			if (cell.HaveMovedNeighbours() || cell.Neighbours[dir + 4].Color == cell.Color)
			{
				return;
			}
			// len counts matching settled cells along dir, capped at 9. For example, in the row R
			// R R B starting at the first R, the walk stops at B with len 3.
			int len = 1;
			StoneCellPvP item = cell.Neighbours[dir];
			while (item.Color == cell.Color &&
				item.IsPathFinished() &&
				!item.IsMarkedEmpty &&
				!item.IsEmpty &&
				!item.HaveMovedNeighbours() &&
				len < 9)
			{
				item = item.Neighbours[dir];
				len++;
			}
			// The second walk adds the same cells without duplicates. A cell that lies in both a
			// horizontal and a vertical run is added once.
			if (len >= 3)
			{
				item = cell;
				while (item.Color == cell.Color &&
				 item.IsPathFinished() &&
				 !item.IsMarkedEmpty &&
				 !item.IsEmpty &&
				 !item.HaveMovedNeighbours() &&
				 len >= 0)
				{
					if (!_combos.Contains(item))
						_combos.Add(item);
					item = item.Neighbours[dir];
					len--;
				}
			}
		}

		private void CheckCombos()
		{
			_combos.Clear();
			int numCells = _width * _height;
			// Coloured settled cells start horizontal (E) and vertical (S) run checks.
			for (int i = 0; i < numCells; i++)
			{
				StoneCellPvP item = _pool[i];
				if ((item.Color == 0 && !item.IsWaitLastLine) || item.IsEmpty || item.IsMarkedEmpty || !item.IsPathFinished() || item.IsDestroyed)
				{
					continue;
				}
				// A colourless cell waiting for the last line counts as a one-cell combo when it
				// sits on its column's lowest non-hole cell and is not under ice or chain.
				if (item.Color > 0)
				{
					TryComboNeighbours(item, 0);
					TryComboNeighbours(item, 2);
				}
				else if (item.IsWaitLastLine && Array.IndexOf(_downStones, i) != -1 && !item.IsIce && !item.IsChain)
				{
					// специальная обработка для кристалла, лежащего на нижней линии
					_combos.Add(item);
				}
			}
		}

		private void CollectCombos()
		{
			// Only the host or an offline game collects. A client discards the runs it found,
			// because its board changes come in through the queued sync actions.
			if (_combos.Count == 0)
			{
				return;
			}

			var pComp = theGame.TheGame.GetComponent<UNetComponent>().GetCombatComponent();
			var host = pComp != null && pComp.CombatGameRole == CmdNet.UNetRole.Host;

			if (pComp == null || host)
			{
				CollectCombosPvP();
			}
			else
			{
				_combos.Clear();
			}
		}

		private void CollectCombosPvP()
		{
			// First pass: for each colour, count the cells of its run group. A cell that is not
			// adjacent (diagonals included) to an earlier same-colour combo cell, and whose
			// follower is not adjacent either, starts a new group and resets the count to 0.
			for (int j = 0; j < _comboColors.Length; j++)
			{
				_comboColors[j] = 0;
				_comboBombIdx[j] = -1;
			}
			var swapped = false;
			for (int i = 0; i < _combos.Count; i++)
			{
				StoneCellPvP item = _combos[i];
				if (!swapped)
				{
					var ind = _pool.IndexOf(item);
					// swapped becomes true if any combo cell is one of the two cells of the last
					// swap.
					swapped = ind == _lastDragIdx1 || ind == _lastDragIdx0;
				}

				if (item.Color > 0)
				{
					if (!item.IsIce && !item.IsChain)
					{
						// Example: two separate red runs of three give a final red count of 3,
						// because the second run resets it. A T-shape of five reds gives 5.
						bool hasNoneigbour = i == 0;
						for (int n = i - 1; n >= 0; n--)
						{
							if (item.Color == _combos[n].Color &&
								Array.IndexOf(item.Neighbours, _combos[n]) != -1)
							{
								hasNoneigbour = true;
								break;
							}
						}
						if (!hasNoneigbour)
						{
							bool exists = i + 1 < _combos.Count && item.Color == _combos[i + 1].Color;
							if (exists)
							{
								item = _combos[i + 1];
								for (int n = i - 1; n >= 0; n--)
								{
									if (item.Color == _combos[n].Color &&
										Array.IndexOf(item.Neighbours, _combos[n]) != -1)
									{
										hasNoneigbour = true;
										break;
									}
								}
							}
						}
						if (!hasNoneigbour)
						{
							_comboColors[item.Color - 1] = 0;
						}
						_comboColors[item.Color - 1]++;
					}
				}
			}
			// For each colour with four or more cells, a synced random ordinal picks the bomb
			// cell. It is replaced by the ordinal of the swapped cell when that cell is in the
			// colour's combos, so a bomb forms where the player moved.
			for (int l = 0; l < _comboColors.Length; l++)
			{
				_comboBombIdx[l] = -1;
				if (_comboColors[l] >= 4)
				{
					_comboBombIdx[l] = Helper.SyncRand(0, _comboColors[l]);
					int count = 0;
					for (int k = 0; k < _combos.Count; k++)
					{
						if (_combos[k].Color - 1 == l && !_combos[k].IsIce && !_combos[k].IsChain)
						{
							var ind = _pool.IndexOf(_combos[k]);
							if (ind == _lastDragIdx1 || ind == _lastDragIdx0)
							{
								_comboBombIdx[l] = count;
								break;
							}
							count++;
						}
					}
				}
			}
			var needNextTurnSwitch = false;
			// Third pass: each colour's ordinal counts down cell by cell, and the cell where it
			// reaches 0 becomes the bomb. bombType gets one value for more than four cells and
			// another for exactly four.
			for (int i = 0; i < _combos.Count; i++)
			{
				int bombType = 0;
				if (_combos[i].Color > 0)
				{
					int color = _combos[i].Color - 1;
					if (_comboColors[color] >= 4)
					{
						if (_comboBombIdx[color] == 0)
						{
							bombType = _comboColors[color] > 4 ? 18 : 17;
							var ind = _pool.IndexOf(_combos[i]);
							// needNextTurnSwitch is set when the bomb forms on one of the swapped
							// cells.
							needNextTurnSwitch = needNextTurnSwitch || ind == _lastDragIdx1 || ind == _lastDragIdx0;
						}
						_comboBombIdx[color]--;
					}
					if (bombType > 0)
					{
						// The other matched cells of the same stone fly to the bomb cell; ice and
						// chained cells stay in place.
						for (int j = 0; j < _combos.Count; j++)
						{
							if (j == i || _combos[j].Stone != _combos[i].Stone)
							{
								continue;
							}
							if (_combos[j].IsIce || _combos[j].IsChain) continue;
							_combos[j].FlyToBomb(_combos[i], j < i);
						}
					}
					(_combos[i]).Collect(bombType, _comboColors[color] > 3);
				}
				else
				{
					_combos[i].DoDestroy(false);
				}
			}
			_combos.Clear();
			// Flipping _nextPlayerMove gives the mover another turn. For example, Host moves, so
			// cur = Host and next = Client; the flip makes next Host, and the following
			// SwitchPvPMove hands the move back to Host.
			if (swapped)
			{
				if (needNextTurnSwitch)
				{
					_nextPlayerMove = _nextPlayerMove == CmdNet.UNetRole.Host ?
						CmdNet.UNetRole.Client : CmdNet.UNetRole.Host;
				}
				_lastDragIdx1 = -1;
				_lastDragIdx0 = -1;
			}
		}

		private bool TryCrossDrop(int idx)
		{
			StoneCellPvP item = _pool[idx];
			// Only a movable, settled cell that is not being destroyed can slide diagonally.
			if (!item.CanMove || item.IsDestroyed || !item.IsPathFinished())
			{
				return false;
			}
			// This compares the pool index, not the column. Cells with index up to _width / 2,
			// which are all in the top row, try SE before SW; every other cell tries SW first.
			if (idx <= _width / 2)
			{
				if (TryCrossDrop(item, 1))
				{
					return true;
				}
				if (TryCrossDrop(item, 3))
				{
					return true;
				}
			}
			else
			{
				if (TryCrossDrop(item, 3))
				{
					return true;
				}
				if (TryCrossDrop(item, 1))
				{
					return true;
				}
			}
			return false;
		}

		private bool TryCrossDrop(StoneCellPvP item, int dir)
		{
			StoneCellPvP dropCell = item.Neighbours[dir];
			// Stashes between the cells block the slide: a side pair, the item's S together with
			// the drop cell's N, or one of the corner combinations named below.
			var hasCrossStash = dir == 1 ? item.HaveStash(Dir.E) && dropCell.HaveStash(Dir.W) : item.HaveStash(Dir.W) && dropCell.HaveStash(Dir.E);
			if (hasCrossStash)
			{
				// пробки перекрывают падение в любом случае
				return false;
			}
			bool itemStashS = item.HaveStash(Dir.S);
			bool dropStashN = dropCell.HaveStash(Dir.N);
			if (itemStashS && dropStashN)
			{
				// пред и текущая пробки перекрывают падение
				return false;
			}
			// проверка на перекрестные пробки, диаг-боковые
			if (itemStashS && dir == 1 && item.HaveStash(Dir.E))
				// израсходована SE и Down
				return false;
			if (itemStashS && dir == 3 && item.HaveStash(Dir.W))
				// израсходована SW и Down
				return false;

			if (dropStashN && dir == 1 && dropCell.HaveStash(Dir.W))
				// израсходована S и DR diag
				return false;
			if (dropStashN && dir == 3 && dropCell.HaveStash(Dir.E))
				// израсходована S и DL diag
				return false;

			// The slide first moves along the diagonal through space cells. The first one that can
			// fall straight down takes the item, and Drop then carries it further; the timing
			// argument grows by 0.14 for each cell passed.
			StoneCellPvP space = dropCell;
			int len = 1;
			while (space.IsSpace)
			{
				if (CanDrop(space))
				{
					item.DropTo(space, 0.0350f, 0.14f * len);
					Drop(space);
					return true;
				}
				space = space.Neighbours[dir];
				len++;
			}
			// Otherwise the item moves into the diagonal cell only if that cell is empty, unmarked
			// and not a hole.
			if (!dropCell.IsHole && dropCell.IsEmpty && !dropCell.IsMarkedEmpty)
			{
				item.DropTo(dropCell, 0.0350f, 0.14f);
				return true;
			}
			return false;
		}

		private bool CanDrop(StoneCellPvP stone)
		{
			// Looks straight down through space cells; a south stash on the stone or on any space
			// passed blocks the fall. Falling is allowed only when the first non-space cell below
			// is empty and not marked empty.
			if (stone.HaveStash(Dir.S))
			{
				// пробки перекрывают падения
				return false;
			}
			StoneCellPvP space = stone.Neighbours[2];
			while (space.IsSpace)
			{
				if (space.HaveStash(Dir.S))
				{
					// пробки перекрывают падения
					return false;
				}
				space = space.Neighbours[2];
			}
			return space.IsEmpty && !space.IsMarkedEmpty;
		}

		private bool Drop(StoneCellPvP stone)
		{
			// Moves the stone into the first non-space cell below, then recurses from there while
			// it can fall further. A stone that cannot fall and is not moving gets UpdateColor.
			bool res = false;
			StoneCellPvP space = stone.Neighbours[2];
			while (space.IsSpace)
			{
				space = space.Neighbours[2];
			}
			if (space.IsEmpty && !space.IsMarkedEmpty)
			{
				stone.DropTo(space, 0.0f, 0.1f);
				if (CanDrop(space))
				{
					Drop(space);
				}
				res = true;
			}
			else if (!stone.IsMoved)
			{
				stone.UpdateColor();
			}
			return res;
		}

		public void CheckDropDown()
		{
			// Falls are computed only on the host or offline; a client gets them through sync
			// actions.
			var pComp = theGame.TheGame.GetComponent<UNetComponent>().GetCombatComponent();
			var host = pComp != null && pComp.CombatGameRole == CmdNet.UNetRole.Host;
			if (pComp != null && !host)
				return;

			bool res = false;
			// Each column is scanned bottom-up, so lower stones fall first and free room for the
			// ones above. The column's emitters then spawn.
			for (int x = 0; x < _width; x++)
			{
				for (int y = _height - 1; y >= 0; y--)
				{
					if (_pool[x + y * _width].IsDestroyed) continue;
					if (!_pool[x + y * _width].CanMove)
					{
						_pool[x + y * _width].UpdateColor();
						continue;
					}
					if (CanDrop(_pool[x + y * _width]))
					{
						res |= Drop(_pool[x + y * _width]);
						continue;
					}
				}
				res |= EmmitStones(x, 0f);
			}
			// Diagonal slides are tried only in a frame where nothing fell straight down or
			// spawned.
			if (res)
			{
				return;
			}
			// Columns are taken in mirrored pairs, x and width - 1 - x. Odd width 7 gives r = 4,
			// with the middle column paired with itself; even width 8 gives r = 8, so each pair is
			// visited twice. In each pair, the scan stops at the first row where either side
			// slides.
			int r = _width % 2 == 1 ? _width / 2 + 1 : _width;
			for (int x = 0; x < r; x++)
			{
				for (int y = _height - 1; y >= 0; y--)
				{
					bool ct0 = TryCrossDrop(x + y * _width);
					bool ct1 = TryCrossDrop(_width - x - 1 + y * _width);
					if (ct0 || ct1)
					{
						break;
					}
				}
			}
		}

		private bool EmmitStones(int x, float delay)
		{
			// Only emitters in column x that are not holes and have an empty cell spawn a stone.
			bool res = false;
			for (int i = 0; i < _emiters.Count; i++)
			{
				if (_emiters[i] % _width != x)
				{
					continue;
				}
				int pos = _emiters[i];
				if (_pool[pos].IsHole)
				{
					continue;
				}
				StoneCellPvP item = _pool[pos];
				if (item.IsEmpty)
				{
					_numEmits[i]++;
					int num = _numEmits[i];
					// The new stone starts num cell-steps above the emitter, where num is this
					// emitter's count of stones still in flight. For example, a second spawn
					// before the first lands starts two cells up and falls longer.
					item.Spawn((item.Pos - item.Neighbours[2].Pos) * num);
					item.DropTo(item, 0.0350f * _numEmits[i] + delay, (float)num * 0.1f);
					// After the fall delay, the timer lowers the count of the emitter found at
					// that cell's index.
					new TweenWait(0.0350f * _numEmits[i] + delay + 0.1f, delegate (GameObject arg)
					{
						StoneCellPvP component = arg.GetComponent<StoneCellPvP>();
						int index = _pool.IndexOf(component);
						_numEmits[_emiters.IndexOf(index)]--;
					}, item.gameObject).DoAlive();
					res = true;
				}
			}
			return res;
		}

		private bool HaveMoveTo(StoneCellPvP item, Dir dir, bool forTips)
		{
			// A stash on that side, or an immovable or iced neighbour, rules the swap out.
			if (item.HaveStash(dir))
			{
				return false;
			}
			StoneCellPvP neighbour = item.Neighbours[(int)dir];
			if (!neighbour.CanMove || neighbour.IsIce)
			{
				return false;
			}
			// лёд в обмене никак не участвует, но при выравнивании обработается
			item.SwapColors(neighbour);
			// The colours are exchanged only for this check and swapped straight back. Because
			// this overwrites _combos, HaveMoves must not run while real combos are pending.
			CheckCombos();
			item.SwapColors(neighbour);
			if (_combos.Count > 0)
			{
				// If the item's own cell is in a run, the neighbour's colour forms the match, so
				// the neighbour is the key to move and the item is the target, stored last.
				// Otherwise the item moves toward the neighbour.
				if (forTips)
				{
					KeyValuePair<StoneCellPvP, List<StoneCellPvP>> kv;
					if (_combos.Contains(item))
					{
						kv = new KeyValuePair<StoneCellPvP, List<StoneCellPvP>>(neighbour, new List<StoneCellPvP>(_combos));
						kv.Value.Add(item);
					}
					else
					{
						kv = new KeyValuePair<StoneCellPvP, List<StoneCellPvP>>(item, new List<StoneCellPvP>(_combos));
						kv.Value.Add(neighbour);
					}
					_tips.Add(kv);
				}
				_combos.Clear();
				return true;
			}
			return false;
		}

		public List<KeyValuePair<StoneCellPvP, List<StoneCellPvP>>> GetTipsForBot()
		{
			// Returns the shared _tips list, which the next hint or bot query overwrites.
			HaveMoves(true, true);
			return _tips;
		}

		public List<StoneCellPvP> GetBombs()
		{
			_bombs.Clear();
			for (int i = 0; i < _pool.Count; i++)
			{
				if (_pool[i].IsBomb)
				{
					_bombs.Add(_pool[i]);
				}
			}
			return _bombs;
		}

		private bool HaveMoves(bool forTips, bool addBombs = false)
		{
			// Pending combos count as a move, and in that case _tips is left as it was.
			if (_combos.Count > 0)
			{
				return true;
			}
			if (forTips)
			{
				_tips.Clear();
			}
			else
			{
				for (int i = 0; i < _pool.Count; i++)
				{
					// Outside hint mode, any movable bomb not under ice counts as a move.
					if (_pool[i].IsBomb && _pool[i].CanMove && !_pool[i].IsIce)
					{
						return true;
					}
				}
			}
			for (int i = 0; i < _pool.Count; i++)
			{
				StoneCellPvP item = _pool[i];
				if (!item.CanMove || item.IsIce)
				{
					continue;
				}
				// Only E and S are tried, since a W or N swap is the E or S swap of the other
				// cell. Outside hint mode, the first move found returns true.
				if (HaveMoveTo(item, Dir.E, forTips) && !forTips)
				{
					return true;
				}
				if (HaveMoveTo(item, Dir.S, forTips) && !forTips)
				{
					return true;
				}
			}
			// Bomb hints: one tap entry with a null target, plus one entry for each movable,
			// non-iced N/E/S/W neighbour.
			if (addBombs)
			{
				GetBombs();
				for (int i = 0; i < _bombs.Count; i++)
				{
					var lst = new List<StoneCellPvP>();
					lst.Add(null);
					_tips.Add(new KeyValuePair<StoneCellPvP, List<StoneCellPvP>>(_bombs[i], lst));
					for (var j = 0; j < _sideDirs.Length; j++)
					{
						var nbr = _bombs[i].Neighbours[_sideDirs[j]];
						if (!nbr.CanMove || nbr.IsIce)
							continue;
						lst = new List<StoneCellPvP>();
						lst.Add(nbr);
						_tips.Add(new KeyValuePair<StoneCellPvP, List<StoneCellPvP>>(_bombs[i], lst));
					}
				}
			}
			// In hint mode this returns true even when no move was found, so callers check
			// _tips.Count.
			return forTips;
		}

		public StoneCellPvP GetTouchedItem()
		{
			// Needs at least two cells; the cell size is the x distance between cells 0 and 1. For
			// example, with a cell size of 100, cell 0 at x -350 and the mouse at x -140, (210 /
			// 100) rounds to column 2. Rows count downward from cell 0.
			float _cellSize = _pool[1].transform.localPosition.x - _pool[0].transform.localPosition.x;
			Vector2 mousePos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_grid.GetComponent<RectTransform>(), Input.mousePosition, Camera.main, out mousePos);
			int x = Mathf.RoundToInt((mousePos.x - _pool[0].transform.localPosition.x) / _cellSize);
			int y = Mathf.RoundToInt((_pool[0].transform.localPosition.y - mousePos.y) / _cellSize);
			if (x < 0 || y < 0 || x >= _width || y >= _height)
			{
				return null;
			}
			return _pool[x + y * _width];
		}

		public bool IsNeighbours(int idx0, int idx1)
		{
			// Two indices are neighbours when they differ by 1 (same row) or by _width (same
			// column).
			return Mathf.Abs(idx0 - idx1) == 1 || Mathf.Abs(idx0 - idx1) == _width;
		}

		public void SetValidDragItem(StoneCellPvP stone, StoneCellPvP target)
		{
			_validDrag = stone;
			_validDragTarget = target;
		}

		public StoneCellPvP GetStone(int idx)
		{
			return _pool[idx];
		}

		public bool UseBoost(DbResParam boost, Transform from, BoostFx fx)
		{
			// Refused while another boost is selected or the board is still moving; both the new
			// and the old boost are cancelled.
			if (_selBoost != null || !IsStatic())
			{
				OnCancelBoost(boost);
				OnCancelBoost(_selBoost);
				return false;
			}
			_selBoost = boost;
			_boostStone = null;
			fx.transform.position = from.position;
			if (_selBoost.Id == "pyrotechnics")
			{
				int count = 0;
				// Pyrotechnics picks its target with synced random draws, needing a coloured cell
				// without chain or ice. After more than ten misses, it scans forward from the last
				// draw with wrap-around, and gives up if no cell qualifies.
				int idx = Helper.SyncRand(0, _pool.Count);
				while (_pool[idx].Color == 0 || _pool[idx].IsChain || _pool[idx].IsIce)
				{
					count++;
					if (count > 10)
					{
						for (int i = 0; i < _pool.Count; i++)
						{
							if (_pool[(idx + i) % _pool.Count].Color > 0 && !_pool[(idx + i) % _pool.Count].IsChain && !_pool[(idx + i) % _pool.Count].IsIce)
							{
								idx = (idx + i) % _pool.Count;
								break;
							}
						}
						if (_pool[idx].Color == 0 || _pool[idx].IsChain || _pool[idx].IsIce)
						{
							_selBoost = null;
							return false;
						}
						break;
					}
					idx = Helper.SyncRand(0, _pool.Count);
				}
				_boostStone = _pool[idx];
				fx.Setup(from, _boostStone.transform, ApplyBoost2);
				// Fallback: if the effect has not applied the boost 1.5 s later, the timer applies
				// it and cancels the boost.
				new TweenWait(1.5f, delegate (GameObject arg)
				{
					if (_selBoost != null && _selBoost.Id == "pyrotechnics")
					{
						if (_boostStone != null && !_boostStone.IsBomb)
						{
							ApplyBoost2();
						}
						OnCancelBoost(_selBoost);
						_selBoost = null;
					}
				}).DoAlive();
				return true;
			}
			// Other boosts wait for the player to tap a target in ProcessTouch, which then flies
			// the effect to it.
			_boostFx = fx;
			_boostSource = from;
			return true;
		}

		private void ApplyBoost2()
		{
			// The IsBomb guard, together with the reset to null below, makes sure the resource is
			// paid once, even though both the effect callback and the fallback timer can call
			// this.
			if (_boostStone != null && !_boostStone.IsBomb)
			{
				LevelStats.UseBoost(_selBoost.Id);
				DataStorage.User.PayRes(_selBoost.Id, 1);
				_boostStone.ChangeContent(Elements.BigBomb);
				DataStorage.User.SaveGame(false);
			}
			OnCancelBoost(_selBoost);
			_boostStone = null;
			_selBoost = null;
			_boostSource = null;
		}

		private IEnumerator PlayBoost1Fx()
		{
			// Sweeps the boost stone's row outward, one cell to each side every 0.15 s, for _width
			// - 1 steps. Chains are collected, coloured cells, bombs and Nut are destroyed, and
			// boxes take a neighbour hit.
			int idx = _pool.IndexOf(_boostStone);
			int x = idx % _width;
			int y = idx / _width;
			Vector3 _cellWidth = _pool[1].Pos - _pool[0].Pos;
			_lightFx.Setup(_boostStone.Pos - _cellWidth, _boostStone.Pos + _cellWidth, _cellWidth.magnitude);
			yield return new WaitForSeconds(0.15f);
			for (int i = 1; i < _width; i++)
			{
				int x2 = x - i;
				int x3 = x + i;
				// Once a side runs past the edge, it is held at the edge cell, so the light stays
				// stretched across the row. For example, with width 8 and x = 2, the left side
				// clamps from step 3 onward.
				if (x2 < 0)
				{
					x2 = 0;
				}
				else
				{
					StoneCellPvP cell = _pool[y * _width + x2];
					if (cell.IsChain)
					{
						cell.Collect(0);
					}
					else if (cell.Color > 0 || cell.IsBomb || cell.Stone == Elements.Nut)
					{
						cell.DoDestroy(false);
					}
					else if (cell.IsBox)
					{
						cell.OnNeighbourCollect();
					}
				}
				if (x3 >= _width)
				{
					x3 = _width - 1;
				}
				else
				{
					StoneCellPvP cell = _pool[y * _width + x3];
					if (cell.IsChain)
					{
						cell.Collect(0);
					}
					else if (cell.Color > 0 || cell.IsBomb || cell.Stone == Elements.Nut)
					{
						cell.DoDestroy(false);
					}
					else if (cell.IsBox)
					{
						cell.OnNeighbourCollect();
					}
				}
				_lightFx.Setup(_pool[y * _width + x2].Pos - _cellWidth, _pool[y * _width + x3].Pos + _cellWidth, _cellWidth.magnitude);
				yield return new WaitForSeconds(0.15f);
			}
			_lightFx.Visible = false;
		}

		private void ApplyBoost()
		{
			// The resource is paid and saved before the target is hit. A chained target only loses
			// its chain; any other target is destroyed, and thunderHammer then clears the rest of
			// its row.
			LevelStats.UseBoost(_selBoost.Id);
			DataStorage.User.PayRes(_selBoost.Id, 1);
			DataStorage.User.SaveGame(false);
			if (_boostStone.IsChain)
			{
				_boostStone.Collect(0);
			}
			else
			{
				_boostStone.DoDestroy();
			}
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

		/// <summary>
		/// None means the last move is spent and the host still has to switch the turn.
		/// </summary>
		private CmdNet.UNetRole _curPlayerMove = CmdNet.UNetRole.None;

		private void CheckTipsTimer()
		{
			// Uses fixedDeltaTime because it is called from FixedUpdate. Each time the timer
			// expires, it restarts at 8 s and shows a random hint, but only to the player who has
			// the move.
			_tipsTimer -= Time.fixedDeltaTime;
			if (_tipsTimer < 0 && !TipsDisabled)
			{
				_tipsTimer = 8;
				HaveMoves(true);
				if (_tips.Count > 0 && IsPlayerCanMove())
				{
					int num = UnityEngine.Random.Range(0, _tips.Count);
					var item = _tips[num];
					// The key cell animates toward the last list entry, which is its swap target
					// or null for a bomb tap; the matched cells animate in place.
					item.Key.PlayTipsAnim(item.Value[item.Value.Count - 1]);

					for (int i = 0; i < item.Value.Count - 1; i++)
					{
						item.Value[i].PlayTipsAnim(null);
					}
				}
			}
			else if (!HaveMoves(false))
			{
				// While the timer is still running, or when hints are disabled, a board with no
				// move left starts the full respawn sweep.
				RunFullRespawn();
			}
		}

		private void FixedUpdate()
		{
			// Paused during the cleanup sweep. Sync actions are replayed strictly in order; the
			// first one that cannot be applied stops the replay and adds to the desync time.
			if (_cleanUpTimer > -0.5f)
				return;
			while (_syncActions.Count > 0)
			{
				var cSync = _syncActions[0];
				if (!cSync.Key.ApplySyncActions(cSync.Value))
				{
					_desyncTimer += Time.fixedDeltaTime;
					break;
				}
				_desyncTimer = 0;
				_syncActions.RemoveAt(0);
			}

			// After 1.5 s of stalling, a client drops its queue and asks the host for the whole
			// field.
			if (_desyncTimer > 1.5f)
			{
				var pComp = theGame.TheGame.GetComponent<UNetComponent>().GetCombatComponent();
				var host = pComp != null && pComp.CombatGameRole == CmdNet.UNetRole.Host;
				if (pComp != null && !host)
				{
					_syncActions.Clear();
					pComp.RequestField();
					_desyncTimer = 0;
				}
			}

			CheckCombos();
			CollectCombos();
			CheckDropDown();
			if (IsStatic())
			{
				// Once the board is still, a pending river flow runs first, and the turn switch
				// waits for the next static frame.
				if (_waitWaterFlow)
				{
					RunWaterFlow();
					_waitWaterFlow = false;
				}
				else
				{
					var pComp = theGame.TheGame.GetComponent<UNetComponent>().GetCombatComponent();
					var host = pComp != null && pComp.CombatGameRole == CmdNet.UNetRole.Host;
					// The host hands the move to the next role, broadcasts it and raises
					// OnActionNextTurn. When the bot has the move (the Client role) and the end
					// screen is not showing, it starts the bot's move.
					if (_curPlayerMove == CmdNet.UNetRole.None && host)
					{
						var nextTurn = SwitchPvPMove();
						pComp.ActionSwitchMove((int)_curPlayerMove);
						if (OnActionNextTurn != null)
							OnActionNextTurn.Invoke(nextTurn);

						if (_bot != null && _curPlayerMove == CmdNet.UNetRole.Client
							&& !ScreenManager.CurManager.IsScreenShowing("pvp_end"))
						{
							StartCoroutine(_bot.MakeMove(this));
						}
					}
					if (IsPlayerCanMove() || host)
					{
						CheckTipsTimer();
					}
				}
			}
			else if (!TipsDisabled)
			{
				// Movement on the board keeps the hint timer at 5 s, so a hint appears only after
				// the board has been still for a while.
				_tipsTimer = 5;
			}
		}

		private bool IsPlayerCanMove()
		{
			// Offline, the player can always move; online, only the role that matches
			// _curPlayerMove can.
			var pComp = theGame.TheGame.GetComponent<UNetComponent>().GetCombatComponent();
			if (pComp == null)
				return true;
			var host = pComp != null && pComp.CombatGameRole == CmdNet.UNetRole.Host;
			if (host && _curPlayerMove == CmdNet.UNetRole.Host)
				return true;
			if (!host && _curPlayerMove == CmdNet.UNetRole.Client)
				return true;
			return false;
		}

		private int SwitchPvPMove()
		{
			// For example, with next = Host: cur becomes Host, next becomes Client, and the int
			// value of Host is returned.
			_curPlayerMove = _nextPlayerMove;
			_nextPlayerMove = _nextPlayerMove == CmdNet.UNetRole.Host ?
				CmdNet.UNetRole.Client : CmdNet.UNetRole.Host;
			return (int)_curPlayerMove;
		}

		private void Update()
		{
			// While the sweep runs, only the sweep advances.
			if (_cleanUpTimer > -0.5f)
			{
				UpdateCleanUp();
				return;
			}

			if (ScreenManager.CurManager.CurScreen.name == "gamePvP")
				ProcessTouch();

			_nextSpecial -= Time.deltaTime;
			if (_pool.Count > 0 && _nextSpecial < 0)
			{
				// The idle animation comes back after 0 to 3 whole seconds. The target is picked
				// randomly for the first nine tries, then by stepping forward; the animation is
				// skipped after one try per cell.
				_nextSpecial = UnityEngine.Random.Range(0, 4);
				int attempts = 0;
				int num = UnityEngine.Random.Range(0, _pool.Count);
				int tryies = 0;
				while (tryies < _pool.Count && (!_pool[num].CanMove || _pool[num].IsMoved || _pool[num].IsDestroyed))
				{
					attempts++;
					if (attempts < 10)
					{
						num = UnityEngine.Random.Range(0, _pool.Count);
					}
					else
					{
						num = (num + 1) % _pool.Count;
					}
					tryies++;
				}
				if (tryies < _pool.Count)
				{
					_pool[num].PlaySpecial();
				}
			}
		}

		private void ProcessTouch()
		{
			if (Input.GetMouseButtonDown(0))
			{
				Debug.Log("omfg2 := " + _editorMode);
				// The cell step vectors are shared through static fields on StoneCellPvP before
				// any cell reacts to the drag.
				StoneCellPvP.Up = _pool[0].Pos - _pool[_width].Pos;
				StoneCellPvP.Right = _pool[1].Pos - _pool[0].Pos;
				_dragItem = GetTouchedItem();
				if (_dragItem != null)
				{
					if (_dragItem.IsMoved || _dragItem.IsIce)
					{
						_dragItem = null;
					}
				}
				// While a boost waits for a target, the press is taken as target selection, not as
				// a drag. A colourless non-Nut cell without a chain, or a press outside the board,
				// cancels the boost.
				if (_selBoost != null && _boostStone == null)
				{
					if (_validDrag != null && _dragItem != _validDrag)
					{
						_dragItem = null;
						return;
					}
					if (_dragItem == null || ((_dragItem.Color == 0 && _dragItem.Stone != Elements.Nut) && !_dragItem.IsChain))
					{
						OnCancelBoost(_selBoost);
						_selBoost = null;
						_boostFx = null;
						_boostSource = null;
					}
					else
					{
						_boostStone = _dragItem;
						_boostFx.Setup(_boostSource, _boostStone.transform, ApplyBoost);
					}
					_dragItem = null;
				}
				if (_validDrag != null && _validDrag != _dragItem)
				{
					_dragItem = null;
				}
				if (_dragItem != null && !_dragItem.CanMove)
				{
					_dragItem = null;
				}
				if (_dragItem != null)
				{
					_tipsTimer = 5;
				}
			}
			if (Input.GetMouseButton(0) && _dragItem != null)
			{
				StoneCellPvP item2 = GetTouchedItem();
				// A swap is tried once the finger reaches another settled, movable, non-iced cell
				// while no combos are pending.
				if (_dragItem != item2 && item2 != null && item2.CanMove && !item2.IsMoved && _combos.Count == 0 && !item2.IsIce)
				{
					_lastDragIdx0 = _pool.IndexOf(_dragItem);
					_lastDragIdx1 = _pool.IndexOf(item2);
					int dir = Array.IndexOf(_dragItem.Neighbours, item2);
					if (IsPlayerCanMove() && IsNeighbours(_lastDragIdx0, _lastDragIdx1))
					{
						if (_validDragTarget == null || item2 == _validDragTarget)
						{
							if (!_dragItem.HaveStash((Dir)dir))
							{
								_dragItem.SwapColors(item2);
								CheckCombos();
								_dragItem.SwapColors(item2);
								// The swap is accepted if the trial swap forms a run of at least
								// three cells, or if either cell is a bomb. Otherwise the
								// swap-back animation plays and the turn is kept.
								if (_combos.Count >= 3 || _dragItem.IsBomb || item2.IsBomb)
								{
									if (OnActionSwap != null)
										OnActionSwap(_dragItem, item2);
									OnMove();
									NextTurn();
									_dragItem.Swap(item2);
									ScreenManager.PlaySoundFx("usin_move");
									_waitWaterFlow = _waters.Count > 0;
								}
								else
								{
									if (OnActionSwapSwap != null)
										OnActionSwapSwap(_dragItem, item2);
									_dragItem.SwapSwap(item2);
									ScreenManager.PlaySoundFx("usin_wrong");
								}
								_combos.Clear();
							}
						}
					}
					// Each drag gets a single swap attempt, accepted or not.
					_dragItem = null;
				}
			}
			if (Input.GetMouseButtonUp(0))
			{
				if (_dragItem != null && _validDragTarget == null)
				{
					// Tap state on release: a cell at Select -1 becomes 0. A second release while
					// it is at 0 calls DoDestroyBomb and spends the turn; from 0.5 or above,
					// Select goes back to -1.
					if (_dragItem.Select > -0.5f && _dragItem.Select < 0.5f && IsPlayerCanMove())
					{
						OnMove();
						NextTurn();
						_dragItem.DoDestroyBomb(false);
						_dragItem.Select = -1f;
						_waitWaterFlow = _waters.Count > 0;
					}
					else
					{
						_dragItem.Select = (_dragItem.Select > -0.5f) ? (-1) : 0;
					}
					_dragItem = null;
				}
				_dragItem = null;
			}
		}

		public bool IsStatic()
		{
			// Static means no pending combos and no cell moving or being destroyed.
			if (_combos.Count > 0)
			{
				return false;
			}
			int numCells = _height * _width;
			for (int i = 0; i < numCells; i++)
			{
				if (_pool[i].IsMoved || _pool[i].IsDestroyed)
				{
					return false;
				}
			}
			return true;
		}

		public void SetEditorMode(bool val)
		{
			_editorMode = val;
		}

		private void UpdateCleanUp()
		{
			// The light rises from below the bottom row, and each row is cleaned once the light's
			// y passes half a cell below that row's centre. The sweep ends when the timer falls to
			// -0.5, about 2.5 s at factor 1.
			_cleanUpTimer -= _cleanUpKoef * Time.deltaTime;
			float cellHeight = (_pool[_width].Pos - _pool[0].Pos).magnitude;
			float ly = _lightFx.Pos.y;
			if (_nextCleanUpLine >= 0)
			{
				float cy = _pool[_nextCleanUpLine * _width].Pos.y;
				if (cy - cellHeight * 0.5f < ly)
				{
					CleanupLine(_nextCleanUpLine, false);
					_nextCleanUpLine--;
				}
			}
			if (_cleanUpTimer < 0f && _nextCleanUpLine < 0)
			{
				_lightFx.Visible = false;
			}
		}

		private void CleanupLine(int line, bool collect)
		{
			// collect = false passes true to DoDestroy. Only coloured, movable, non-iced cells are
			// affected.
			for (int i = 0; i < _width; i++)
			{
				StoneCellPvP cell = _pool[line * _width + i];
				if (cell.Color > 0 && cell.CanMove && !cell.IsIce)
				{
					cell.DoDestroy(!collect);
					// After 0.35 s the cell respawns in place, and it gets ChangeColor if it forms
					// a run right away.
					new TweenWait(0.35f, delegate (GameObject arg)
					{
						StoneCellPvP component = arg.GetComponent<StoneCellPvP>();
						component.Spawn(Vector3.zero);
						CheckCombos();
						for (int j = 0; j < _combos.Count; j++)
						{
							if (cell == _combos[j])
							{
								cell.ChangeColor();
							}
						}
						_combos.Clear();
					}, cell.gameObject).DoAlive();
				}
			}
		}

		private void RunFullRespawn()
		{
			// Runs only on the host or offline.
			var pComp = theGame.TheGame.GetComponent<UNetComponent>().GetCombatComponent();
			var host = pComp != null && pComp.CombatGameRole == CmdNet.UNetRole.Host;
			if (pComp == null || host)
			{
				_lightFx.Visible = true;
				if (_pool.Count == 0)
				{
					return;
				}
				Vector3 _cellWidth = _pool[1].Pos - _pool[0].Pos;
				Vector3 _cellHeight = _pool[_width].Pos - _pool[0].Pos;
				// _cellHeight points down a row, so the light starts one row below the bottom row
				// and spans one cell beyond each side.
				Vector3 from = _pool[_width * (_height - 1)].Pos - _cellWidth + _cellHeight;
				Vector3 to = _pool[_width * _height - 1].Pos + _cellWidth + _cellHeight;
				_lightFx.Setup(from, to, _cellWidth.magnitude);
				_cleanUpTimer = 2f;
				_nextCleanUpLine = _height - 1;
				// The light moves up to just left of the top-left cell over _cleanUpTimer /
				// _cleanUpKoef seconds (2 s at factor 1).
				new TweenMoveTo(_cleanUpTimer / _cleanUpKoef, _lightFx.transform, _pool[0].Pos - _cellWidth).DoAlive();
			}
		}

		private void RunWaterFlow()
		{
			// Each river is shifted one step along its cells.
			for (int i = 0; i < _waters.Count; i++)
			{
				List<StoneCellPvP> river = _waters[i];
				RunRiverFlow(river);
			}
		}

		private void RunRiverFlow(List<StoneCellPvP> river)
		{
			// A river with fewer than two cells does not flow.
			if (river.Count < 2)
			{
				return;
			}
			StoneCellPvP end = river[river.Count - 1];
			// When the last cell's water neighbour is the first cell, the river is a closed loop.
			bool isFall = end.GetWaterNeighbor() == river[0];
			Elements savedTop = end.Top;
			Elements savedStone = end.Stone;
			Vector3 savedPos = end.Pos;
			// Cells are moved from the end backward, so no content is overwritten before it has
			// moved. The saved end content reappears at the start through DropFrom for a loop, or
			// through Teleport otherwise.
			for (int i = river.Count - 2; i >= 0; i--)
			{
				river[i].DropTo(river[i + 1], 0.0f, 0.2f, true);
			}
			if (isFall)
			{
				river[0].DropFrom(0.0f, 0.2f, savedTop, savedStone, savedPos);
			}
			else
			{
				river[0].Teleport(0.0f, 0.2f, savedTop, savedStone, savedPos);
			}
		}
		#region логика ИИ

		/// <summary>
		/// Neighbour slots N, E, S, W.
		/// </summary>
		private static readonly int[] _sideDirs = new int[] { 6, 0, 2, 4 };

		public void DoBotMove(StoneCellPvP from, StoneCellPvP to)
		{
			// Follows the same path as an accepted player swap, without the match check. A null
			// target with a bomb detonates it; a null target with any other stone does nothing.
			// Water flow is always flagged.
			_lastDragIdx0 = _pool.IndexOf(from);
			if (to != null)
			{
				_lastDragIdx1 = _pool.IndexOf(to);
				OnMove();
				NextTurn();
				from.Swap(to);
				ScreenManager.PlaySoundFx("usin_move");
				_waitWaterFlow = true;
			}
			else if (from.IsBomb)
			{
				OnMove();
				NextTurn();
				from.DoDestroy(false);
				from.Select = -1f;
				_waitWaterFlow = true;
			}
		}

		public void GetBombForHarvest(Elements harvest, int minCount, out StoneCellPvP from, out StoneCellPvP to)
		{
			from = null;
			to = null;
			// Keeps the bomb whose blast area holds the most harvest items: radius 2 for a big
			// bomb, 1 otherwise. The target is always null, meaning a tap.
			int count = 0;
			for (int i = 0; i < _pool.Count; i++)
			{
				StoneCellPvP item = _pool[i];
				if (item.IsBomb)
				{
					int num = item.CountNeighboursContent((item.Stone != Elements.BigBomb) ? 1 : 2, harvest);
					// With <=, ties go to the later bomb, and a bomb counting 0 is still chosen
					// when it is the only one.
					if (count <= num)
					{
						from = item;
						to = null;
						count = num;
					}
				}
			}
			// For example, a best count of 2 with minCount 3 returns no bomb.
			if (count < minCount)
			{
				from = null;
				to = null;
			}
		}

		#endregion

	}
}
