/*
 * The PvP match-3 screen. OnStart resolves child views, effect pools and stone-field events, reads
 * the network combat component and sets player and enemy names and icons, using a random bot from
 * "db/pvp" in bot games. OnShow loads the level and, when the tutorial prefab has a node named
 * after the level id, clones it and steps through it. The stone field reports turns through
 * NextTurn, which swaps the two turn indicators by this side's start role and checks targets two
 * seconds later. After a target is completed, the next check picks win, lose or draw for
 * CombatEndWnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CmdNet;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using utils;

namespace Combat
{
    internal class GameWndPvP : GuiScreen
    {
        /// <summary>
        /// Filled in OnStart from the children "boost_fx0" to "boost_fx2"; OnUseBoost picks one by
        /// the booster's slot index.
        /// </summary>
        private readonly BoostFx[] _boostFxs = new BoostFx[3];
        /// <summary>
        /// Flying stones are reused: GetFlyStone treats a hidden entry as free.
        /// </summary>
        private readonly List<StoneCellPvP> _flyPool = new List<StoneCellPvP>();
        /// <summary>
        /// Reused stone effects; GetStoneEffect treats an invisible entry as free.
        /// </summary>
        private readonly List<JemEffects> _fxPool = new List<JemEffects>();
        public Match3InfoWindow PlayerMatch3InfoWindow;
        public Match3InfoWindow EnemyMatch3InfoWindow;
        public CombatBooster GameBooster;
        private M3BkgField _field;
        /// <summary>
        /// Only a start value; LoadLevel replaces it with the level's "steps" key (default 100),
        /// and BuyMoves adds to it.
        /// </summary>
        private int _moveVal = 100;
        private StoneFieldPvP _stones;
        private Text _lvlName;

        /// <summary>
        /// -1 means no tip timer; SetTutorStone sets 1 when a tip stone with a direction is chosen.
        /// </summary>
        private float _tipsTimer = -1f;
        private LightFxView _lightFx;
        private StoneCellPvP _flySample;
        private JemEffects _stoneFx;
        private GameObject _additionalMove;


        /// <summary>
        /// Set when leaving for a purchase (boost shop or BuyMoves), so the next OnShow returns
        /// before reloading the level and board.
        /// </summary>
        private bool _wantReturn;
        /// <summary>
        /// Stays false until the first NextTurn call, and Update does nothing until then.
        /// </summary>
        private bool _startGame;

        /// <summary>
        /// Copied from the combat component in OnStart; stays None when there is no combat
        /// component.
        /// </summary>
        private UNetRole _myStartRoleInGame = UNetRole.None;//if == 0 then host

        /// <summary>
        /// Turn owner from the previous NextTurn; the same owner twice in a row means that side
        /// moves again.
        /// </summary>
        private int _lastTurn = -1;

        private int indexVariable = 0;

        /// <summary>
        /// Set by the first check that finds any completed target; the following check ends the
        /// match, so the other side gets one more turn.
        /// </summary>
        private bool isLastTurn = false;

        /// <summary>
        /// True while turn 0 is active; together with the start role it decides which info window
        /// is active and whose tasks get collected stones.
        /// </summary>
        private bool _isHostTurn;

        /// <summary>
        /// Level id of the running tutorial; null or empty stops Update from calling UpdateTutor.
        /// </summary>
        private string _tutorLevel;
        private int _tutorStep;
        private NodeStorage _tutorView;

        private int _tipDir;
        private StoneCellPvP _tutorTip;
        private CmdNet.UnetCombatComponent _combatComponent;
        private CmdNet.UNetLoginService _loginService;

        private bool _editorMode;
        private bool _rewardShow;
        public GameWndPvP()
        {
        }

        private void Start()
        {
        }

        private float _endGameTimer = -1f;
        private int _oldBoostPrice;


        protected override void OnStart()
        {
            base.OnStart();
            _field = GetChild<M3BkgField>("field");
            _stones = GetChild<StoneFieldPvP>("stones");
            _stones.OnCancelBoost += OnCancelBoost;
            _stones.GetEffect += GetStoneEffect;
            _lvlName = GetChild<Text>("txt_name");
            _stoneFx = GetChild<JemEffects>("stone_fx");
            // Every pooled effect is hidden afterwards, because GetStoneEffect only hands out
            // invisible entries.
            Helper.ResizePool(_fxPool, _stoneFx, 30);
            foreach (var tt in _fxPool)
                tt.Visible = false;
            _lightFx = GetChild<LightFxView>("light_fx");
            GameBooster.OnActionUserBoostItem = OnUseBoost;
            for (var t = 0; t < _boostFxs.Length; t++)
            {
                _boostFxs[t] = GetChild<BoostFx>("boost_fx" + t);
                _boostFxs[t].Visible = false;
            }

            // The flying-stone template comes from the field's first child named "item", searched
            // including inactive ones; First throws if there is none.
            _flySample = _stones.GetComponentsInChildren<StoneCellPvP>(true).First(x => x.name == "item").Clone<StoneCellPvP>();
            _flySample.transform.SetParent(transform);
            _flySample.Visible = false;
            _additionalMove = GetNode("additional_move");

            _stones.OnCollect += OnCollect;
            _stones.OnPreCollect += OnPreCollect;
            _stones.OnMove += OnMove;
            _stones.Init(_lightFx);
            // The field's turn callback; its first call sets _startGame and so lets Update run.
            _stones.OnActionNextTurn = NextTurn;

            _combatComponent = TheGame.GetComponent<UNetComponent>().GetCombatComponent();
            _loginService = TheGame.GetComponent<UNetComponent>().GetLoginService();
            if (_loginService != null)
            {
                // On disconnection a lost-connection window is shown whose action loads "farm",
                // and matchmaking and game services are stopped.
                _loginService.OnActionDisconnection = () =>
                    {
                        LostConnectionWnd.CreateWindow(gameObject.transform.parent, "i_autorization_error",
                            () =>
                            {
                                LoadingManager.LoadScene("farm");
                            });
                        CombatEndWnd.Disconected();
                    };
            }



            // Without a combat component the rest is skipped: the role stays None and the enemy
            // name and icon are not set. OnShow also returns early in that case.
            if (_combatComponent == null)
                return;


            _myStartRoleInGame = _combatComponent.CombatGameRole;

            CmdNet.UNetPlayerDataModel enemydata = _combatComponent.GetEnemydataModel();
            PlayerMatch3InfoWindow.SetPlayerNameAndIcon(DataStorage.User.UserName, DataStorage.User.IconId);
 
            if (TheGame.GetComponent<UNetComponent>().IsBotGame())
            {
                var bots = ResStorage.GetJson("db/pvp").GetArray("bots");

                // Integer Random.Range excludes the upper bound, so the index runs from 0 to Count
                // - 1.
                var enemy = bots[UnityEngine.Random.Range(0, bots.Count)];
                EnemyMatch3InfoWindow.SetEnemyNameAndIcon(enemy.GetKey("name", string.Empty), enemy.GetKey("icon", string.Empty));
            }
            else
            {
                EnemyMatch3InfoWindow.SetEnemyNameAndIcon(enemydata.Name, enemydata.Icon);
            }
        }

        public override void OnShow()
        {
            base.OnShow();
            HideNodes();


            if (_combatComponent == null)
                return;

           
            SFX.SoundManager.PlayBackgroundMusic(1, true);
            _stones.SetValidDragItem(null, null);
            _rewardShow = false;
            GameBooster.Init();
            // Returning from a purchase keeps the current board; only music, drag hints and
            // boosters are refreshed.
            if (_wantReturn)
            {
                _wantReturn = false;
                return;
            }

            SFX.SoundManager.PlayBackgroundMusic(1, true);
            _lightFx.Visible = false;

            // The combat component gets the field before the level is loaded onto it.
            _combatComponent.SetStoneField(_stones);

            LoadLevel(_combatComponent.LevelData);

            if (!_editorMode)
            {
                var lvl = _combatComponent.LevelData;
                var lvlName = lvl.GetKey("id", string.Empty);
                var prefabTut = ResStorage.GetPrefab("screens/tutorM3").GetComponent<NodeStorage>();
                // A tutorial runs only if a prefab node is named exactly like the level id, e.g.
                // level "pvp_tutor" matches the node that UpdateTutor handles.
                var validTut = prefabTut.Nodes.FirstOrDefault(x => x.name == lvlName);
                if (validTut != null)
                {
                    prefabTut.gameObject.SetActive(true);
                    var tutor = prefabTut.gameObject.Clone<NodeStorage>(Manager.transform);
                    _tutorLevel = lvlName;
                    _tutorStep = 0;
                    for (int i = 0; i < tutor.Nodes.Length; i++)
                    {
                        // Only the matching node is activated; the loop stops there, so later
                        // nodes keep their prefab state.
                        tutor.Nodes[i].SetActive(tutor.Nodes[i].name == _tutorLevel);
                        if (tutor.Nodes[i].name == _tutorLevel)
                        {
                            _tutorView = tutor.Nodes[i].GetComponent<NodeStorage>();
                            break;
                        }
                    }
                    if (_tutorView == null)
                        Destroy(tutor.gameObject);
                    UpdateTutorView();
                }
            }
        }

        /// <summary>
        /// Shows only the node at _tutorStep and keeps tips disabled while steps remain. With 4
        /// nodes, steps 0 to 3 each show one node. Step 4 shows none, clears the view and level,
        /// re-enables tips and clears the drag hint.
        /// </summary>
        private void UpdateTutorView()
        {
            if (_tutorView == null) return;
            _stones.TipsDisabled = _tutorView.Nodes.Length > _tutorStep;
            for (int i = 0; i < _tutorView.Nodes.Length; i++)
                _tutorView.Nodes[i].SetActive(i == _tutorStep);
            if (_tutorStep >= _tutorView.Nodes.Length)
            {
                _tutorView = null;
                _tutorLevel = string.Empty;
            }
            if (!_stones.TipsDisabled)
            {
                _tutorLevel = null;
                SetValidDragItem(null, null);
            }
        }

        /// only single
        private void SetValidDragItem(StoneCellPvP stone, StoneCellPvP target)
        {
            // Drag hints are applied only in single-player mode; in any other mode this call does
            // nothing.
            if (GameContext.Mode == GameMode.Single)
                _stones.SetValidDragItem(stone, target);
        }

        /// <summary>
        /// The title comes from the quest whose Level equals the level id, or is empty if there is
        /// none. Both info windows get the same targets and move count.
        /// </summary>
        public void LoadLevel(JSONNode level)
        {
            var lvlId = level.GetKey("id", string.Empty);
            var curQuest = DataStorage.Quests.Values.FirstOrDefault(x => x.Level == lvlId);

            if (_lvlName != null)
            {
                _lvlName.text = curQuest != null ? Lang.Get(curQuest.Chain.Localized.Name) : string.Empty;
            }

            UpdateField(level);

            _moveVal = level.GetInt("steps", 100);
            PlayerMatch3InfoWindow.SetTargets(level.GetArray("targets"));
            PlayerMatch3InfoWindow.PlayerMove = _moveVal;

            EnemyMatch3InfoWindow.SetTargets(level.GetArray("targets"));
            EnemyMatch3InfoWindow.PlayerMove = _moveVal;
        }

        /// <summary>
        /// Returns the first hidden pooled stone and makes it visible. Otherwise it clones the
        /// template, which is visible only around the clone, hooks the copy's effect source and
        /// adds it to the pool.
        /// </summary>
        private StoneCellPvP GetFlyStone()
        {
            for (var i = 0; i < _flyPool.Count; i++)
            {
                if (_flyPool[i].Visible) continue;
                _flyPool[i].Visible = true;
                return _flyPool[i];
            }
            _flySample.Visible = true;
            var newFly = _flySample.Clone<StoneCellPvP>();
            newFly.GetEffect += GetStoneEffect;
            _flyPool.Add(newFly);
            _flySample.Visible = false;
            return newFly;
        }

        /// <summary>
        /// True while any pooled flying stone is still visible.
        /// </summary>
        private bool HaveActiveFly()
        {
            for (var i = 0; i < _flyPool.Count; i++)
            {
                if (_flyPool[i].Visible) return true;
            }
            return false;
        }

        /// <summary>
        /// Turn 0 is the host's turn. If this side started as host and turn is 1, the enemy window
        /// becomes active; a client sees the reverse. Each call starts its own two-second check, so
        /// checks can overlap if turns arrive faster.
        /// </summary>
        private void NextTurn(int turn)
        {
            _startGame = true;

            indexVariable = turn;

            _isHostTurn = turn == 0;

            
            if (_myStartRoleInGame == 0)
            {
                PlayerMatch3InfoWindow.SetMyTurn(_isHostTurn);
                EnemyMatch3InfoWindow.SetMyTurn(!_isHostTurn);
            }
            else
            {
                PlayerMatch3InfoWindow.SetMyTurn(!_isHostTurn);
                EnemyMatch3InfoWindow.SetMyTurn(_isHostTurn);
            }
            

            // E.g. turns 0 then 0 again: the same side keeps the move, and the extra-move banner
            // is shown.
            if (_lastTurn == turn)
            {
                GiveAdditionalMove();
            }
            _lastTurn = turn;

            StartCoroutine(WaitTime());
        }

        private IEnumerator WaitTime()
        {
            yield return new WaitForSeconds(2f);
            CheckResult();
        }


        /// <summary>
        /// PlayerMatch3InfoWindow always belongs to this user, whatever the role. The first check
        /// that sees either window completed only sets isLastTurn. The check after the next turn
        /// shows the result from both windows' states, and the same rule applies for either start
        /// role.
        /// </summary>
        private void CheckResult()
        {
            var completedPVPHost = PlayerMatch3InfoWindow.IsCompleted();
            var completedPVPClient = EnemyMatch3InfoWindow.IsCompleted();


            if (_myStartRoleInGame == 0)
            {

                if ((completedPVPHost || completedPVPClient) && isLastTurn == false)
                {
                    isLastTurn = true;
                    return;
                }

                if (isLastTurn)
                {
                    ShowWindowResult(completedPVPHost, completedPVPClient);
                }
            }
            else
            {

                if ((completedPVPHost || completedPVPClient) && isLastTurn == false)
                {
                    isLastTurn = true;
                    return;
                }

                if (isLastTurn)
                {
                    ShowWindowResult(completedPVPHost, completedPVPClient);
                }
            }

            
        }

        /// <summary>
        /// Lose by default; both windows completed gives Draw, only this user's window gives Win.
        /// The result is shown first and analytics are sent afterwards.
        /// </summary>
        private void ShowWindowResult(bool completedHost, bool completedClient)
        {
            PlayerMatch3InfoWindow.SetMyTurn(false);
            EnemyMatch3InfoWindow.SetMyTurn(false);
            CombatEndWnd.TypeWindow te = CombatEndWnd.TypeWindow.Lose;
            if (completedHost && completedClient)
            {
                te = CombatEndWnd.TypeWindow.Draw;

            }
            else if (completedHost)
            {
                te = CombatEndWnd.TypeWindow.Win;
            }
            CombatEndWnd.Show(te);

            _combatComponent = TheGame.GetComponent<UNetComponent>().GetCombatComponent();
            if (_combatComponent == null)
                return;


            // The first analytics id is this user's when the start role is 0, the second when it
            // is Client. The other slot gets the enemy id, or 0 in bot games.
            var enemydata = TheGame.GetComponent<UNetComponent>().IsBotGame() ? 0 : _combatComponent.GetEnemydataModel().Id;
            var idC = (_myStartRoleInGame == 0) ? DataStorage.User.UserId : enemydata;
            var idH = (_myStartRoleInGame == UNetRole.Client) ? DataStorage.User.UserId : enemydata;

            JSONNode lvl = _combatComponent.LevelData;
            var lvlName = lvl.GetKey("id", string.Empty);

            TimeSendAnalytic.Send(AnaliticsCategory.match3, AnaliticModelPvpBattle.Get(lvlName, idC, idH, te.ToString()));

        }

        /// <summary>
        /// Unlike GetFlyStone it does not make the entry visible, so calls made before that entry
        /// is shown return the same effect.
        /// </summary>
        private JemEffects GetStoneEffect()
        {
            for (var i = 0; i < _fxPool.Count; i++)
            {
                if (_fxPool[i].Visible) continue;

                return _fxPool[i];
            }
            var newEffect = _stoneFx.Clone<JemEffects>();
            _fxPool.Add(newEffect);
            return newEffect;
        }

        /// <summary>
        /// Places a pooled flying stone at the source cell and sends it toward the task's
        /// transform.
        /// </summary>
        private void RunFly(StoneCellPvP from, Elements stone, Transform t)
        {
            var fly = GetFlyStone();
            fly.Pos = from.Pos;
            fly.SetupFly(stone, from, t);
        } 

        /// <summary>
        /// Tasks of whoever's turn it is: a host start role with a host turn gives the player
        /// window, and a client start role with a host turn gives the enemy window.
        /// </summary>
        public List<GameTaskItem> GetTask()
        {
            if (_myStartRoleInGame == 0)
            {
                return _isHostTurn ? PlayerMatch3InfoWindow.Tasks : EnemyMatch3InfoWindow.Tasks;
            }
            else
            {
                return !_isHostTurn ? PlayerMatch3InfoWindow.Tasks : EnemyMatch3InfoWindow.Tasks;
            }
        }

        /// <summary>
        /// For each visible, unfinished task of the active side whose target matches the element, a
        /// stone flies to that task. After 1.3 s the task's counter rises by 1, or by 2 for
        /// statues. Green targets match Elements.FirstColor.
        /// </summary>
        private void OnPreCollect(StoneCellPvP cell, Elements stone)
        {
            var eTasks = GetTask();
            for (var i = 0; i < eTasks.Count; i++)
            {
                if (!eTasks[i].Visible || eTasks[i].IsComplete)
                    continue;
                var target = eTasks[i].Target;
                if (target == Targets.CollectBlue && stone == Elements.Blue ||
                    target == Targets.CollectRed && stone == Elements.Red ||
                    target == Targets.CollectBrown && stone == Elements.Brown ||
                    target == Targets.CollectGreen && stone == Elements.FirstColor ||
                    target == Targets.CollectYellow && stone == Elements.Yellow ||
                    target == Targets.CollectBox && stone == Elements.Box1Hp ||
                    target == Targets.CollectPotion && stone == Elements.Potion ||
                    target == Targets.DestroyChain && stone == Elements.Chain1Hp ||
                    target == Targets.DestroyBush && stone == Elements.Bush1Hp ||
                    target == Targets.DestroyNut && stone == Elements.Nut ||
                    target == Targets.DestroyIce && stone == Elements.Ice1Hp)
                {
                    RunFly(cell, stone, eTasks[i].transform);
                    new TweenWait(1.3f, arg =>
                    {
                        var go = arg.GetComponent<GameTaskItem>();
                        Match3InfoWindow m3IW = arg.GetComponentInParent<Match3InfoWindow>();
                        // The index comes from the task's own parent window, so the counter is
                        // raised in whichever window holds the task.
                        int idx = m3IW.Tasks.IndexOf(go);
                        m3IW.TaskVal[idx]++;
                        go.SetVal(m3IW.TaskVal[idx]);

                        // Only counters 0 and 1 are reported, so TaskVal needs at least two
                        // entries.
                        LevelStats.UpdateTasks(m3IW.TaskVal[0], m3IW.TaskVal[1]);
                    }, eTasks[i].gameObject).DoAlive();
                }
                else if (target == Targets.CollectStatue && stone == Elements.Statue)
                {
                    RunFly(cell, stone, eTasks[i].transform);
                    new TweenWait(1.3f, arg =>
                    {
                        var go = arg.GetComponent<GameTaskItem>();
                        Match3InfoWindow m3IW = arg.GetComponentInParent<Match3InfoWindow>();
                        int idx = m3IW.Tasks.IndexOf(go);
                        m3IW.TaskVal[idx] += 2;
                        go.SetVal(m3IW.TaskVal[idx]);

                        LevelStats.UpdateTasks(m3IW.TaskVal[0], m3IW.TaskVal[1]);
                    }, eTasks[i].gameObject).DoAlive();
                }
            }
        }

        private void OnCollect(StoneCellPvP cell, Elements stone)
        {
        
        }

        /// <summary>
        /// Reads only this user's window, never the enemy's.
        /// </summary>
        public int GetTaskVal(int task)
        {
            return PlayerMatch3InfoWindow.TaskVal[task];
        }

        /// <summary>
        /// Each move is counted; while a tutorial tip stone is set, any move clears it and advances
        /// the tutorial step.
        /// </summary>
        private void OnMove()
        {
            LevelStats.DoMove();

            if (_tutorTip != null)
            {
                _tutorTip = null;
                NextTutorStep();
            }
        }

        /// <summary>
        /// Sets _wantReturn so the following OnShow keeps the current board.
        /// </summary>
        public void BuyMoves(int val)
        {
            _stones.SetValidDragItem(null, null);
            _wantReturn = true;
            _moveVal += val;
            LevelStats.BuyMoves(val);
        }

        /// <summary>
        /// When the active window's timer reaches zero, its turn is switched off and the field
        /// advances the turn; this user's window is checked first.
        /// </summary>
        private void Update()
        {
            if (Manager.CurScreen != this)
                return;

            if (_startGame == false)
                return;

            if (!string.IsNullOrEmpty(_tutorLevel))
                UpdateTutor();

            if (PlayerMatch3InfoWindow.IsMyTurn())
            {
                if (PlayerMatch3InfoWindow.GetTimerTurn() <= 0)
                {
                    PlayerMatch3InfoWindow.SetMyTurn(false);
                    _stones.NextTurn();
                }
            }
            else if (EnemyMatch3InfoWindow.IsMyTurn())
            {
                if (EnemyMatch3InfoWindow.GetTimerTurn() <= 0)
                {
                    EnemyMatch3InfoWindow.SetMyTurn(false);
                    _stones.NextTurn();
                }
            }
        }

        private void UpdateTutor()
        {
            // Only "pvp_tutor" is handled. The timer is paused for steps 0 to 2. Step 2 waits for
            // the hinted drag of stone 42 in direction 4, and other steps advance on a tap. The
            // tutorial flag is cleared on every frame.
            switch (_tutorLevel)
            {
                case "pvp_tutor":
                    if (_tutorStep < 3)
                    {
                        PlayerMatch3InfoWindow.IsTimerCounting = false;
                    }
                    else
                    {
                        PlayerMatch3InfoWindow.IsTimerCounting = true;
                    }

                    if (_tutorStep == 2)
                        SetTutorStone(42, 4);
                    else
                        TapStepTutor();
                    DataStorage.User.IsPVPTutorialEnable = false;
                    break;
               
            }
        }

        private void TapStepTutor()
        {
            // Advances when the mouse button is released while the board is static.
            if (_stones.IsStatic() && Input.GetMouseButtonUp(0))
                NextTutorStep();
        }

        /// <summary>
        /// Sets a tip only while none is active; OnMove clears it. E.g. (42, 4) picks stone 42 and
        /// its neighbour 4 and sets the timer to 1; a negative index or direction gives no target
        /// and a timer of -1.
        /// </summary>
        private void SetTutorStone(int idx, int dir)
        {
            if (_tutorTip == null)
            {
                _tutorTip = idx >= 0 ? _stones.GetStone(idx) : null;
                SetValidDragItem(_tutorTip, dir >= 0 && _tutorTip != null ? _tutorTip.Neighbours[dir] : null);
                _tipsTimer = _tutorTip != null && dir >= 0 ? 1f : -1f;
                _tipDir = dir;
            }
        }

        private void NextTutorStep()
        {
            _tipsTimer = -1f;
            _tutorStep++;
            UpdateTutorView();
        }

        public StoneCellPvP GetTouchedItem()
        {
            return _stones.GetTouchedItem();
        }

        /// <summary>
        /// With a count of 0 it opens the "boosts &lt;id&gt;" screen and marks a return; otherwise
        /// the field uses the boost with that slot's effect.
        /// </summary>
        private void OnUseBoost(CombatBoostItem boost, int index)
        {
            if (boost.Count == 0)
            {
                _wantReturn = true;
                Manager.SwitchScreen("boosts " + boost.Res.Id);
                return;
            }
            _stones.UseBoost(boost.Res, boost.transform, _boostFxs[index]);
        }

        private void OnCancelBoost(DbResParam boost)
        {
            GameBooster.CancelBoosters();
        }

        public  void UpdateField(JSONNode level)
        {
            _field.Setup(level);
        }

        public void TestLevel()
        {
            _field.SetEditorMode(false);
            _stones.SetEditorMode(false);
        }

        /// <summary>
        /// Switches back to music track 0; OnShow plays track 1.
        /// </summary>
        public override void OnHide()
        {
            base.OnHide();
            SFX.SoundManager.PlayBackgroundMusic(0, true);
        }

        public StoneCellPvP GetStone(int idx)
        {
            return _stones.GetStone(idx);
        }

        /// <summary>
        /// The extra-move banner hides itself after 2 seconds via TweenWait.
        /// </summary>
        private void GiveAdditionalMove()
        {
            _additionalMove.SetActive(true);
            new TweenWait(2f, x => { x.SetActive(false); }, _additionalMove).DoAlive();
        }
    }
}
