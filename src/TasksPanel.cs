/*
 * Shows a level's goals and remaining moves on screen and tracks progress toward them. LoadLevel
 * fills the panel from level JSON and must run after Awake, which looks up the text fields and the
 * item template. Game code asks CheckTask whether a removed element counts toward a goal, then
 * runs Increment as a coroutine to bump that goal's counter and report both counters to
 * LevelStats. Moves are kept in _moveVal, while the label is refreshed after a delay, and
 * IsComplete reads each item's own completion flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using utils;

class TasksPanel : ExtMonoBeh
{
    private Text _lvlName;
    private Text _moves;
    private GameTaskItem _sample;
    private readonly List<GameTaskItem> _tasks = new List<GameTaskItem>();
    /// <summary>
    /// Progress counters, one per goal; LevelStats receives only these two slots.
    /// </summary>
    private readonly int[] _taskVal = new int[2];
    /// <summary>
    /// Remaining moves, shown by _moves; LoadLevel overwrites it from "steps".
    /// </summary>
    private int _moveVal = 100;

    private void Awake()
    {
        _lvlName = this.GetChild<Text>("txt_name");
        _moves = this.GetChild<Text>("txt_move_val");
        _sample = this.GetChild<GameTaskItem>("item");
    }

    public void LoadLevel(JSONNode level)
    {
        // The level name comes from the first quest whose Level equals this id, and is empty when
        // none matches.
        var lvlId = level.GetKey("id", string.Empty);
        var quest = DataStorage.Quests.Values.FirstOrDefault(x => x.Level == lvlId);
        _lvlName.text = quest != null ? Lang.Get(quest.Chain.Localized.Name) : string.Empty;
        var tasks = level.GetArray("targets");
        Helper.ResizePool(_tasks, _sample, tasks.Count, null);
        _taskVal[0] = _taskVal[1] = 0;
        // Bounded by both counts, so the loop stays inside _tasks even if the pool size differs
        // from the target count.
        for (var i = 0; i < tasks.Count && i < _tasks.Count; i++)
        {
            _tasks[i].Setup(tasks[i]);
            _taskVal[i] = 0;
        }

        // Falls back to 100 moves when the level has no "steps" entry.
        _moveVal = level.GetInt("steps", 100);
        _moves.text = _moveVal.ToString();
    }

    public Transform GetTaskPlace(int task)
    {
        return _tasks[task].transform;
    }

    public Transform GetMovesPlace()
    {
        return _moves.transform;
    }

    public bool CheckTask(int task, Elements stone)
    {
        // A hidden panel, an index past the item list, a hidden item or a finished goal never
        // accepts an element.
        if (!Visible || task >= _tasks.Count || !_tasks[task].Visible || _tasks[task].IsComplete)
            return false;
        // Each goal kind accepts exactly one element kind; any unlisted goal falls through to
        // false.
        switch (_tasks[task].Target)
        {
            case Targets.CollectBlue:
                return stone == Elements.Blue;
            case Targets.CollectRed:
                return stone == Elements.Red;
            case Targets.CollectBrown:
                return stone == Elements.Brown;
            case Targets.CollectGreen:
                return stone == Elements.FirstColor;
            case Targets.CollectYellow:
                return stone == Elements.Yellow;
            case Targets.CollectBox:
                return stone == Elements.Box1Hp;
            case Targets.CollectPotion:
                return stone == Elements.Potion;
            case Targets.DestroyChain:
                return stone == Elements.Chain1Hp;
            case Targets.DestroyBush:
                return stone == Elements.Bush1Hp;
            case Targets.DestroyNut:
                return stone == Elements.Nut;
            case Targets.DestroyIce:
                return stone == Elements.Ice1Hp;
            case Targets.DestroyGranite:
                return stone == Elements.Granite1Hp;
            case Targets.DestroyHoney:
                return stone == Elements.Honey;
            case Targets.CollectIncMoves:
                return stone == Elements.IncMove;
            case Targets.CollectGreenBox:
                return stone == Elements.FirstColorBox;
            case Targets.CollectYellowBox:
                return stone == Elements.YellowBox1Hp;
            case Targets.CollectRedBox:
                return stone == Elements.RedBox1Hp;
            case Targets.CollectBrownBox:
                return stone == Elements.BrownBox1Hp;
            case Targets.CollectBlueBox:
                return stone == Elements.BlueBox1Hp;
            case Targets.DestroyDirth:
                return stone == Elements.LastColorBox;
            case Targets.CollectJem:
                return stone == Elements.DirthJem;
            case Targets.Flower:
                return stone == Elements.Flower;
            case Targets.Ginseng:
                return stone == Elements.Ginseng;
            case Targets.CollectStatue:
                return stone == Elements.Statue;
        }

        return false;
    }

    public IEnumerator Increment(int task, Elements stone)
    {
        // Waits 1.3 seconds before counting, so the on-screen number changes later than the
        // element is removed.
        yield return new WaitForSeconds(1.3f);
        // A statue counts double: two statues raise the counter from 0 to 4.
        _taskVal[task] += stone == Elements.Statue ? 2 : 1;
        _tasks[task].SetVal(_taskVal[task]);
        LevelStats.UpdateTasks(_taskVal[0], _taskVal[1]);
    }

    public int TaskCount => _tasks.Count;
    public int TaskVal(int task)
    {
        return _taskVal[task];
    }

    public int MovesCount => _moveVal;
    public void IncMoves(int add, float delay)
    {
        // The count changes at once but the label only after the delay: with 10 moves, IncMoves(5,
        // 0.5f) makes MovesCount 15 immediately and the label shows 15 half a second later.
        _moveVal += add;
        StartCoroutine(UpdateMoves(_moveVal, delay));
    }

    IEnumerator UpdateMoves(int val, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Each coroutine writes the value captured at its call, so the label ends with whichever
        // one finishes last.
        _moves.text = val.ToString();
    }

    public void DecMoves()
    {
        // Stops at zero and ignores calls while hidden, so moves never drop below zero through
        // this path.
        if (Visible && _moveVal > 0)
            IncMoves(-1, 0f);
    }

    public bool IsComplete()
    {
        if (!Visible)
            return false;
        // An empty goal list counts as not complete; otherwise any unfinished item clears the
        // result.
        var res = _tasks.Count > 0;
        for (var i = 0; i < _tasks.Count; i++)
        {
            if (_tasks[i].IsComplete)
                continue;
            res = false;
            break;
        }

        return res;
    }
}
