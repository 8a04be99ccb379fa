/*
 * Runs the match-three play screen. OnStart finds the child panels, pools effects and subscribes
 * to stone-field events, so each collected stone sends flying copies to task counters, the moves
 * counter, the PvE node or other cells. Each frame, Update handles two outcomes: a completed level
 * finishes, grants a heart below the cap and runs ShowBombReward before "m3_reward"; running out
 * of moves waits for the field and all flights to settle, then switches to "m3_end1" after half a
 * second. OnShow reloads the level from "db/levels/" unless returning from a purchase, and
 * attaches a per-level tutorial that UpdateTutor advances frame by frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SFX;
using UnityEngine;
using UnityEngine.UI;
using utils;

internal class GameWnd : GuiScreen
{
    /// <summary>
    /// Reusable flying stone copies. An entry is free while hidden, and HaveActiveFly counts any
    /// visible one as a flight still running.
    /// </summary>
    private readonly List<StoneCell> _flyPool = new List<StoneCell>();
    /// <summary>
    /// Effect instances handed to stones through GetStoneEffect; prefilled to 30 in OnStart and
    /// grown by cloning when every one is visible.
    /// </summary>
    private readonly List<JemEffects> _fxPool = new List<JemEffects>();
    private M3BkgField _field;
    private StoneField _stones;
    private LightFxView _lightFx;
    private TasksPanel _tasks;
    private BoostsPanel _boosts;
    private PveNode _pveNode;
    private StoneCell _flySample;
    private JemEffects _stoneFx;
    private bool _wantReturn;
    /// <summary>
    /// -1 means the out-of-moves countdown is idle; Update compares against -0.5 to tell the idle
    /// value from a running countdown that goes from 0.5 down past zero.
    /// </summary>
    private float _endGameTimer = -1;
    /// <summary>
    /// Name of the level whose tutorial is running; null or empty makes Update skip UpdateTutor.
    /// </summary>
    private string _tutorLevel;
    /// <summary>
    /// Index of the tutorial node on screen; UpdateTutorView activates only the node at this index.
    /// </summary>
    private int _tutorStep;
    private NodeStorage _tutorView;
    /// <summary>
    /// Seconds until the next hint animation; -1 (anything at or below -0.5) means no hint is
    /// scheduled.
    /// </summary>
    private float _tipsTimer = -1;
    private Gui.GuiScene _guiScene;

    /// <summary>
    /// Removes the two components that OnStart added to the shared game object, so they go away
    /// together with this screen.
    /// </summary>
    private void OnDestroy()
    {
        if (_guiScene != null)
            DestroyImmediate(_guiScene);
        if (_incComponents != null)
            DestroyImmediate(_incComponents);
    }
    protected override void OnStart()
    {
        base.OnStart();

        // Clears the shared effect manager, when present, before this screen wires itself up.
        var mf = theGame.TheGame.GetComponent<theGame.ManagerGameElementsForEffect>();
        if (mf != null)
            mf.Clear();

        _guiScene = theGame.TheGame.AddComponent<Gui.GuiScene>();
        _incComponents = theGame.TheGame.AddComponent<theGame.IncComponents>();

        _tasks = GetChild<TasksPanel>("tasks_panel");
        _boosts = GetChild<BoostsPanel>("boosts");
        _boosts.OnUseBoost += OnUseBoost;
        _pveNode = GetChild<PveNode>("pve");
        _field = GetChild<M3BkgField>("field");
        _stones = GetChild<StoneField>("stones");
        _stones.OnCancelBoost += OnCancelBoost;
        _stones.GetEffect += GetStoneEffect;

        _stoneFx = GetChild<JemEffects>("stone_fx");
        // Prefills 30 effect instances and hides them all, because GetStoneEffect hands out only
        // hidden ones.
        Helper.ResizePool(_fxPool, _stoneFx, 30, null);
        foreach (var fx in _fxPool)
            fx.Visible = false;
        _lightFx = GetChild<LightFxView>("light_fx");
        // The template for flying stones is a clone of the field's "item" cell, reparented to this
        // screen, fixed at 105x105 and hidden; GetFlyStone clones it.
        _flySample = _stones.GetChild<StoneCell>("item").Clone<StoneCell>();
        _flySample.transform.SetParent(transform);
        _flySample.GetComponent<RectTransform>().sizeDelta = new Vector2(105, 105);
        _flySample.Visible = false;
        _stones.OnCollect += OnCollect;
        _stones.OnPreCollect += OnPreCollect;
        _stones.OnMove += OnMove;
        _stones.OnGrowing += OnGrowing;
        _stones.Init(_lightFx);

        // The level-select button is optional in the layout; when present it is shown only outside
        // publishing builds.
        var hasSelectLevelButton = GetChild<Button>("btn_select_level") != null;
        if (hasSelectLevelButton)
            GetChild<Button>("btn_select_level").gameObject.SetActive(!theGame.Startup.PublishingBuild);
    }

    /// <summary>
    /// Returns the first hidden pooled stone after making it visible. When every stone is in
    /// flight, it shows the sample for a moment so that the clone starts visible, hooks the clone
    /// to GetStoneEffect, adds it to the pool and hides the sample again.
    /// </summary>
    private StoneCell GetFlyStone()
    {
        foreach (var fly in _flyPool)
        {
            if (!fly.Visible)
            {
                fly.Visible = true;
                return fly;
            }
        }
        _flySample.Visible = true;
        var stone = _flySample.Clone<StoneCell>();
        stone.GetEffect += GetStoneEffect;
        _flyPool.Add(stone);
        _flySample.Visible = false;
        return stone;
    }

    /// <summary>
    /// Returns the first hidden effect in the pool; if every one is visible, clones _stoneFx and
    /// appends the clone.
    /// </summary>
    private JemEffects GetStoneEffect()
    {
        foreach (var fx in _fxPool)
            if (!fx.Visible)
                return fx;
        JemEffects results = _stoneFx.Clone<JemEffects>();
        _fxPool.Add(results);
        return results;
    }

    /// <summary>
    /// Flies a copy of the stone from its cell to the on-screen slot of task number task, at speed
    /// factor 1.
    /// </summary>
    private void RunFly(int task, StoneCell from, Elements stone)
    {
        var flyStone = GetFlyStone();
        flyStone.Pos = from.Pos;
        flyStone.SetupFly(stone, from, _tasks.GetTaskPlace(task), true, 1f);
    }

    /// <summary>
    /// Same as the task variant, but the target is any transform, such as the moves counter or the
    /// transform returned by the PvE node.
    /// </summary>
    private void RunFly(StoneCell from, Transform to, Elements stone)
    {
        var flyStone = GetFlyStone();
        flyStone.Pos = from.Pos;
        flyStone.SetupFly(stone, from, to, true, 1f);
    }

    /// <summary>
    /// Cell-to-cell flight; unlike the other two variants it passes false as the fourth SetupFly
    /// argument and takes its speed factor from the caller (OnGrowing passes 1.9).
    /// </summary>
    public void RunFly(StoneCell from, StoneCell to, Elements stone, float speedK)
    {
        var flyStone = GetFlyStone();
        flyStone.Pos = from.Pos;
        flyStone.SetupFly(stone, from, to.transform, false, speedK);
    }

    /// <summary>
    /// Every task that accepts the stone starts its counter coroutine and gets its own flying copy,
    /// so a stone that matches two tasks flies twice. The PvE node can add one more copy by
    /// returning a target.
    /// </summary>
    private void OnPreCollect(StoneCell cell, Elements stone)
    {
        for (var i = 0; i < _tasks.TaskCount; i++)
        {
            if (!_tasks.CheckTask(i, stone))
                continue;

            StartCoroutine(_tasks.Increment(i, stone));
            RunFly(i, cell, stone);
        }

        // Null from the PvE node means it takes nothing from this stone.
        var node = _pveNode.OnPreCollect(cell, stone);
        if (node != null)
        {
            RunFly(cell, node, stone);
        }
    }

    private void OnCollect(StoneCell cell, Elements stone)
    {
        // Only IncMove stones are handled: a copy flies to the moves counter and the cell's
        // MovesCount is added to the counter.
        if (stone == Elements.IncMove)
        {
            RunFly(cell, _tasks.GetMovesPlace(), stone);
            // If the counter is already at or below zero before the add, drag limits are reset
            // with null first, the same call LoadLevel and OnShow make.
            if (_tasks.MovesCount <= 0)
                SetValidDragItem(null, null);
            _tasks.IncMoves(cell.MovesCount, 1.3f);
        }
    }

    private void OnGrowing(StoneCell from, StoneCell to, Elements element)
    {
        RunFly(from, to, element, 1.9f);
    }

    public int GetTaskVal(int task)
    {
        return _tasks.TaskVal(task);
    }

    /// <summary>
    /// Each player move is recorded in stats and takes one from the counter. A pending tutorial
    /// hint stone is cleared and the tutorial advances, because the steps set by SetTutorStone wait
    /// for exactly this move.
    /// </summary>
    private void OnMove()
    {
        LevelStats.DoMove();
        _tasks.DecMoves();
        if (_tutorTip != null)
        {
            _tutorTip = null;
            NextTutorStep();
        }
        _pveNode.OnMove();
    }

    public void BuyMoves(int val)
    {
        SetValidDragItem(null, null);
        // _wantReturn makes the next OnShow return early, so the board is kept after buying moves
        // instead of being reloaded.
        _wantReturn = true;
        _tasks.IncMoves(val, 0);
        LevelStats.BuyMoves(val);
    }

    private void Update()
    {
        // Does nothing while another screen is current.
        if (Manager.CurScreen != this)
            return;

        if (!string.IsNullOrEmpty(_tutorLevel))
        {
            UpdateTutor();
        }

        var comp = _tasks.IsComplete();
        // In editor mode only the tutorial update above runs; win and loss handling below are
        // skipped.
        if (_editorMode)
            return;

        // Win path: tasks done, a move count of zero or more, no reward sequence running and a
        // settled field. Setting _rewardShow makes it fire once per showing; OnShow resets the
        // flag.
        if (comp && _tasks.MovesCount >= 0 && !_rewardShow && _stones.IsStatic())
        {
            if (_tutorView != null)
            {
                for (var i = 0; i < _tutorView.Nodes.Length; ++i)
                    _tutorView.Nodes[i].SetActive(false);
            }
            if (theGame.TheGame.GetComponent<Quests.QuestSystemManager>() != null &&
                theGame.TheGame.GetComponent<Quests.QuestSystemManager>().GetActiveQuest() != null)
                theGame.TheGame.GetComponent<Quests.QuestSystemManager>().GetActiveQuest().IsCompleted = true;

            LevelStats.Finish(true);

            // A heart is added only below the maximum, so this path never pushes Hearts past
            // MaxCount.
            if (DataStorage.User.Hearts < DataStorage.Constants.Hearts.MaxCount)
            {
                DataStorage.User.Hearts += 1;
            }

            _rewardShow = true;
            SetValidDragItem(_flySample, null);
            StartCoroutine(ShowBombReward());
        }

        // Loss path: the countdown is armed only once the field is static and no flying stone is
        // visible; any movement resets it to -1, so it starts over.
        if (_tasks.MovesCount <= 0 && !_rewardShow)
        {
            if (_stones.IsStatic() && !HaveActiveFly())
            {
                // Example: the first settled frame sets 0.5; later frames subtract deltaTime, so
                // at 60 fps the timer drops below zero after about 30 frames and "m3_end1" opens.
                if (_endGameTimer < -0.5f)
                {
                    SetValidDragItem(_flySample, null);
                    _endGameTimer = 0.5f;
                }
                else
                {
                    _endGameTimer -= Time.deltaTime;
                    if (_endGameTimer < 0)
                    {
                        Manager.SwitchScreen("m3_end1");
                    }
                }
            }
            else
            {
                SetValidDragItem(_flySample, null);
                _endGameTimer = -1;
            }
        }
    }

    /// <summary>
    /// Win reward sequence. It clears the existing bombs, waits for the field to settle, turns the
    /// remaining moves into reward bombs, then clears the bombs again and opens "m3_reward" once
    /// everything is still.
    /// </summary>
    private IEnumerator ShowBombReward()
    {
        yield return new WaitForSeconds(0.1f);
        _stones.DestroyBombs();
        yield return new WaitForSeconds(0.1f);
        while (!_stones.IsStatic())
            yield return null;
        int countSteps = 0;
        const float interval = 0.4f;
        // countSteps < 1 limits this to one pass. It places up to min(moves, 3) bombs and takes
        // one move for each bomb reported, every 0.4 s. Example: 5 moves give 3 bombs, and the
        // counter goes from 5 to 2.
        while (_tasks.MovesCount > 0 && countSteps < 1)
        {
            countSteps++;
            var count = _stones.MakeRewardBombs(Math.Min(_tasks.MovesCount, 3), interval);
            for (var i = 0; i < count; i++)
            {
                yield return new WaitForSeconds(interval);
                _tasks.DecMoves();
            }

            yield return new WaitForSeconds(0.5f);
            _stones.DestroyRewardBombs();
            yield return new WaitForSeconds(0.1f);
            // Drains whatever moves remain, one every 0.1 s (2 to 0 in the example), before
            // waiting for the field to settle.
            while (countSteps > 0 && _tasks.MovesCount > 0)
            {
                yield return new WaitForSeconds(0.1f);
                _tasks.DecMoves();
               
            }
            while (!_stones.IsStatic())
                yield return new WaitForSeconds(0.1f);

        }
        _stones.DestroyBombs();
        yield return new WaitForSeconds(0.1f);
        while (!_stones.IsStatic())
            yield return new WaitForSeconds(0.1f);
        Manager.GetScreen("m3_reward").OnShow();
    }

    public StoneCell GetTouchedItem()
    {
        return _stones.GetTouchedItem();
    }

    public StoneCell GetFreeTeleport()
    {
        return _stones.GetFreeTeleport();
    }

    public StoneCell GetStone(int idx)
    {
        return _stones.GetStone(idx);
    }

    public int IndexOf(StoneCell stone)
    {
        return _stones.IndexOf(stone);
    }

    /// <summary>
    /// With none of the boost left, leaves for the "boosts &lt;id&gt;" screen and sets _wantReturn
    /// so that OnShow keeps the board. During the "gs4" tutorial it first advances a step, saves
    /// the hammer's premium price and sets it to 0; OnShow restores the price on return.
    /// </summary>
    private void OnUseBoost(BoostItem boost, BoostFx fx)
    {
        if (boost.Count == 0)
        {
            if (_tutorView != null && _tutorLevel == "gs4")
            {
                _tutorStep++;
                var bPrem = DataStorage.Resources["thunderHammer"];
                _oldBoostPrice = bPrem.Trade.CostPrem.Val;
                bPrem.Trade.CostPrem.Val = 0;
                UpdateTutorView();
            }

            _wantReturn = true;
            Manager.SwitchScreen("boosts " + boost.Res.Id);
            return;
        }

        // With the boost in stock, the "gs4" tutorial jumps straight to step 4, which waits for
        // the hammer count to drop.
        if (_tutorView != null && _tutorLevel == "gs4")
        {
            _tutorStep = 4;
            UpdateTutorView();
        }
        _stones.UseBoost(boost.Res, boost.transform, fx);
    }

    private void OnCancelBoost(DbResParam boost)
    {
        _boosts.CancelBoost(boost);
    }

    private void SetValidDragItem(StoneCell stone, StoneCell target)
    {
        // Drag limits apply only in single mode; in other modes the call does nothing.
        if (GameContext.Mode == GameMode.Single )
        _stones.SetValidDragItem(stone, target);
    }
    public void LoadLevel(JSONNode level)
    {
        // The background field is set up before the stones because the stones' Setup receives
        // _field.
        _tasks.LoadLevel(level);
        UpdateField(level);
        _stones.Setup(level, _field);
        SetValidDragItem(null, null);
    }

    public void UpdateField(JSONNode level)
    {
        _field.Setup(level);
    }

    /// <summary>
    /// True while any pooled flying stone is visible; the loss countdown waits for this to turn
    /// false.
    /// </summary>
    private bool HaveActiveFly()
    {
        foreach (var fly in _flyPool)
            if (fly.Visible)
                return true;
        return false;
    }

    public void TestLevel()
    {
        _field.SetEditorMode(false);
        _stones.SetEditorMode(false);
    }

    #region Tutor

    /// <summary>
    /// Premium price of the hammer, saved while the "gs4" tutorial makes it free and restored in
    /// OnShow.
    /// </summary>
    private int _oldBoostPrice;
    /// <summary>
    /// Hammer count recorded during "gs4". Step 4 advances once the user's count falls below it,
    /// which happens after a hammer is used.
    /// </summary>
    private int _tutorBoostAdded;
    /// <summary>
    /// Decides at "gs4" step 0 whether step 2 waits for a hint or moves on at once.
    /// </summary>
    private bool _tutorBoostWaitHint;
    /// <summary>
    /// Index into the hint stone's Neighbours that the hint animation points toward.
    /// </summary>
    private int _tipDir;
    /// <summary>
    /// Cell the tutorial points at. OnMove clears it and advances the step, and SetTutorStone picks
    /// a new one only while this is null.
    /// </summary>
    private StoneCell _tutorTip;

    /// <summary>
    /// Cancels any scheduled hint before advancing, so the old hint doesn't replay on the new step.
    /// </summary>
    private void NextTutorStep()
    {
        _tipsTimer = -1;
        _tutorStep++;
        UpdateTutorView();
    }
    /// <summary>
    /// Shows only the node for the current step and turns off the field's own tips while steps
    /// remain. Past the last node, the view is dropped, and because TipsDisabled is then false the
    /// level name becomes null and drag limits reset. Example: with 3 nodes, step 3 hides them all
    /// and ends the tutorial.
    /// </summary>
    private void UpdateTutorView()
    {
        if (_tutorView == null)
            return;
        _stones.TipsDisabled = _tutorView.Nodes.Length > _tutorStep;
        for (var i = 0; i < _tutorView.Nodes.Length; ++i)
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

    /// <summary>
    /// Advances on a left-button release, but only while the field is settled.
    /// </summary>
    private void TapStepTutor()
    {
        if (_stones.IsStatic() && Input.GetMouseButtonUp(0))
            NextTutorStep();
    }

    /// <summary>
    /// Acts only while no hint stone is pending. A negative idx selects nothing. With dir of 0 or
    /// more, drags are limited to that cell and its neighbour in dir, and a hint plays after 1 s;
    /// with dir -1 there is no target and no hint. Example: SetTutorStone(60, -1) selects cell 60
    /// with a null target.
    /// </summary>
    private void SetTutorStone(int idx, int dir)
    {
        if (_tutorTip == null)
        {
            _tutorTip = idx < 0 ? null : _stones.GetStone(idx);
            SetValidDragItem(_tutorTip, dir < 0 || _tutorTip == null ? null : _tutorTip.Neighbours[dir]);
            _tipsTimer = _tutorTip == null || dir < 0 ? -1 : 1;
            _tipDir = dir;
        }

    }

    /// <summary>
    /// Dispatches on level name and step. Steps set up with SetTutorStone advance through OnMove;
    /// steps using TapStepTutor advance on a tap.
    /// </summary>
    private void UpdateTutor()
    {
        if (_tutorLevel == "gs1")
        {
            if (_tutorStep == 0)
                SetTutorStone(42, 4);
            else
                TapStepTutor();
        }
        else if (_tutorLevel == "gs2")
        {
            if (_tutorStep == 0)
                SetTutorStone(29, 0);
            else if (_tutorStep == 1)
                SetTutorStone(39, 6);
            else if (_tutorStep == 2)
                SetTutorStone(51, 2);
            else if (_tutorStep == 3)
                SetTutorStone(60, -1);
        }
        else if (_tutorLevel == "gs5")
        {
            if (_tutorStep == 0 || _tutorStep == 2)
            {
                SetValidDragItem(_flySample, _flySample);
                TapStepTutor();
            }
            else if (_tutorStep == 1)
            {
                SetTutorStone(61, 2);
            }
        }
        else if (_tutorLevel == "3_1" || _tutorLevel == "3_4")
        {
            if (_tutorStep == 0)
                TapStepTutor();
        }
        else if (_tutorLevel == "2A_1")
        {
            if (_tutorStep == 0)
                TapStepTutor();
        }
        else if (_tutorLevel == "4A_2")
        {
            if (_tutorStep == 0)
                TapStepTutor();
        }
        else if (_tutorLevel == "gs3")
        {
            if (_tutorStep == 0)
                SetTutorStone(6, 2);
            else if (_tutorStep == 1)
                SetTutorStone(15, 0);
            else if (_tutorStep == 2)
                SetTutorStone(30, 4);
            else if (_tutorStep == 3)
                SetTutorStone(70, 4);
            else if (_tutorStep == 4)
                TapStepTutor();
        }
        else if (_tutorLevel == "gs4")
        {
            if (_tutorStep == 0)
            {
                // "gs4" step 0: if the user already has hammers, adds one once and records the new
                // count; the check on _tutorBoostAdded stops this from repeating every frame.
                // Example: 2 becomes 3, and 3 is recorded.
                SetValidDragItem(_flySample, _flySample);

                var boost = DataStorage.User.GetRes("thunderHammer");
                // Waiting for a hint is needed only when GetRes returns a resource whose Id
                // differs from "thunderHammer" and the hammer's options request a hint.
                _tutorBoostWaitHint = boost.Id != "thunderHammer" && DataStorage.Resources["thunderHammer"].Options.NeedHint;
                if (boost.Val > 0 && _tutorBoostAdded == 0)
                {
                    boost.Val++;
                    _tutorBoostAdded = boost.Val;
                }
            }
            else if (_tutorStep == 2)
            {
                // Step 2 records the current count; without a pending hint it moves straight to
                // step 3.
                SetValidDragItem(_flySample, _flySample);
                var boost = DataStorage.User.GetRes("thunderHammer");
                _tutorBoostAdded = boost.Val;
                if (!_tutorBoostWaitHint)
                {
                    _tutorStep += 1;
                    UpdateTutorView();
                }
            }
            else if (_tutorStep == 1 || _tutorStep == 3)
            {
                SetValidDragItem(_flySample, _flySample);
            }
            else if (_tutorStep == 4)
            {
                // Step 4 points at cell 40 without a direction and advances once the count falls
                // below the recorded value.
                SetTutorStone(40, -1);
                var boost = DataStorage.User.GetRes("thunderHammer");
                if (boost.Val < _tutorBoostAdded)
                    NextTutorStep();
            }
        }

        // While a hint is scheduled, counts down and replays the animation every 4 s toward the
        // neighbour in _tipDir; the first play comes 1 s after SetTutorStone.
        if (_tipsTimer > -0.5)
        {
            _tipsTimer -= Time.deltaTime;
            if (_tipsTimer < 0)
            {
                _tipsTimer = 4;
                _tutorTip.PlayTipsAnim(_tutorTip.Neighbours[_tipDir]);
            }
        }
    }

    #endregion

    public override void OnHide()
    {
        base.OnHide();
        // Restores background music track 0; OnShow plays track 1.
        SoundManager.PlayBackgroundMusic(0, true);
    }

    public override void OnShow()
    {
        base.OnShow();
        SoundManager.PlayBackgroundMusic(1, true);
        SetValidDragItem(null, null);
        _rewardShow = false;
        // Tasks and boosts are shown only in single mode, and the PvE node only in PvE mode.
        _tasks.Visible = GameContext.Mode == GameMode.Single;
        _boosts.Visible = GameContext.Mode == GameMode.Single;
        _pveNode.Visible = GameContext.Mode == GameMode.PvE;
        if (_pveNode.Visible)
            _pveNode.Setup(_stones, _flySample);
        if (_boosts.Visible)
            _boosts.Setup();
        // Returning from a purchase screen keeps the current board. In "gs4" it also advances a
        // step and restores the hammer price saved in OnUseBoost.
        if (_wantReturn)
        {
            _wantReturn = false;
            if (_tutorView != null && _tutorLevel == "gs4")
            {
                _tutorStep++;
                var bPrem = DataStorage.Resources["thunderHammer"];
                bPrem.Trade.CostPrem.Val = _oldBoostPrice;
                UpdateTutorView();
            }
            return;
        }
        // A plain reshow during "gs4" only advances the tutorial. Any other reshow outside editor
        // mode clears the tutorial state and reloads the level fresh.
        if (_tutorView != null && _tutorLevel == "gs4")
        {
            _tutorStep++;
            UpdateTutorView();
        }
        else
        {
            SoundManager.PlayBackgroundMusic(1, true);
            _lightFx.Visible = false;
            if (!_editorMode)
            {
                var level = ResStorage.GetJson("db/levels/" + GameContext.Level);
                if (_tutorView != null)
                {
                    for (var i = 0; i < _tutorView.Nodes.Length; ++i)
                        _tutorView.Nodes[i].SetActive(false);
                    _tutorView = null;
                }
                _tutorLevel = null;
                _tutorStep = 0;
                _tutorTip = null;
                _tipsTimer = -1;
                _stones.TipsDisabled = false;
                LoadLevel(level);

                var lvlName = level.GetKey("id", string.Empty);
                // Looks for a tutorial node named after the level id. The prefab is activated
                // before cloning so that the copy starts active.
                var tutorAll = ResStorage.GetPrefab("screens/tutorM3").GetComponent<NodeStorage>();
                var lvlTutor = tutorAll.Nodes.FirstOrDefault(x => x.name == lvlName);
                if (lvlTutor != null)
                {
                    tutorAll.gameObject.SetActive(true);
                    var tutor = Helper.Clone<NodeStorage>(tutorAll.gameObject, Manager.transform);

                    _tutorLevel = lvlName;
                    _tutorStep = 0;
                    for (var i = 0; i < tutor.Nodes.Length; ++i)
                    {
                        tutor.Nodes[i].SetActive(tutor.Nodes[i].name == _tutorLevel);
                        if (tutor.Nodes[i].name == _tutorLevel)
                        {
                            _tutorView = tutor.Nodes[i].GetComponent<NodeStorage>();
                            break;
                        }
                    }
                    // A matching node without a NodeStorage leaves _tutorView null, so the clone
                    // is destroyed and UpdateTutorView returns at once.
                    if (_tutorView == null)
                        Destroy(tutor.gameObject);
                    UpdateTutorView();
                }
            }

            ShowNode("option");
        }
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        // Enters editor mode on the screen, field and stones and hides the option node. While
        // _editorMode is set, Update skips win and loss handling and OnShow doesn't reload the
        // level.
        if (btn == "btn_select_level")
        {
            _editorMode = true;
            _field.SetEditorMode(true);
            _stones.SetEditorMode(true);
            GetNode("option").SetActive(false);
            Manager.SwitchScreen("Editor");
        }
        else
            base.OnBtnClick(btn, action);
    }

    #region Fields

    /// <summary>
    /// Set when the win sequence starts; it blocks both win and loss handling until OnShow clears
    /// it.
    /// </summary>
    private bool _rewardShow;
    private theGame.IncComponents _incComponents;
    
    private bool _editorMode;

    #endregion
}
