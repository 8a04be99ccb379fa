using System.Collections.Generic;
using UnityEngine;
using utils;

/// <summary>
/// The runner of the farm tutorial. The script (db/tutorial) lists, for each phase of the main
/// tutorial and for each side tutorial, its stages; a stage is a list of steps (TutorAction) run
/// in order: each step's DoStart, then its DoUpdate every frame until it is finished. The runner
/// lives on a hidden object kept across scenes and is driven by its Update. After the loading, a
/// user whose main tutorial is not done goes on from the saved position (User.TutorPos): the saved
/// stage after its state is restored, or else the phase's first stage.
/// </summary>
public class Tutorial : MonoBehaviour
{
    private const string ScriptPath = "db/tutorial";

    private static Tutorial _instance;

    private readonly Dictionary<TutorPhase, List<TutorStage>> _phases = new Dictionary<TutorPhase, List<TutorStage>>();

    private readonly Dictionary<DopTutors, List<TutorStage>> _dopTutors = new Dictionary<DopTutors, List<TutorStage>>();

    /// <summary>
    /// The stages now running (a phase's or a side tutorial's); null when nothing runs.
    /// </summary>
    private List<TutorStage> _stages;

    private int _stageIndex;

    private List<TutorAction> _actions;

    private int _actionIndex;

    private bool _actionStarted;

    /// <summary>
    /// Counts every change of the running stage, so the runner knows when a step has moved the
    /// tutorial elsewhere (jump, new phase, stop) and must not step past the new current step.
    /// </summary>
    private int _switches;

    private DopTutors _dopTutor = DopTutors.None;

    private bool _resumeChecked;

    public static Tutorial Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("Tutorial");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<Tutorial>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// True while the user's saved tutorial phase is one still to be played: neither none (no
    /// tutorial) nor Complete. While it is true the tutorial, not the loading scene, opens the first
    /// scene.
    /// </summary>
    public bool IsMainTutorial
    {
        get
        {
            TutorPhase phase = DataStorage.User.TutorPos.Phase;
            return phase != TutorPhase.none && phase != TutorPhase.Complete;
        }
    }

    /// <summary>
    /// The phase of the main tutorial last started.
    /// </summary>
    public TutorPhase CurPhase { get; private set; }

    private TutorAction CurAction
    {
        get
        {
            return _actions != null && _actionIndex < _actions.Count ? _actions[_actionIndex] : null;
        }
    }

    private void Awake()
    {
        JSONNode json = ResStorage.GetJson(ScriptPath);
        JSONArray phases = json.GetArray("Phases");
        for (int i = 0; i < phases.Count; i++)
        {
            _phases[phases[i].GetEnum("Phase", TutorPhase.none)] = LoadStages(phases[i]);
        }
        JSONArray dopTutors = json.GetArray("DopTutors");
        for (int i = 0; i < dopTutors.Count; i++)
        {
            _dopTutors[dopTutors[i].GetEnum("Type", DopTutors.None)] = LoadStages(dopTutors[i]);
        }
    }

    private static List<TutorStage> LoadStages(JSONNode node)
    {
        List<TutorStage> stages = new List<TutorStage>();
        JSONArray array = node.GetArray("Stages");
        for (int i = 0; i < array.Count; i++)
        {
            stages.Add(new TutorStage(array[i]));
        }
        return stages;
    }

    private void Update()
    {
        if (_stages == null)
        {
            Resume();
        }

        // Steps that end at once are run in the same frame, up to the first one still working.
        while (CurAction != null)
        {
            TutorAction action = CurAction;
            int switches = _switches;
            if (!_actionStarted)
            {
                _actionStarted = true;
                action.DoStart();
            }
            else
            {
                action.DoUpdate();
            }

            if (switches != _switches)
            {
                continue;
            }
            if (!action.IsFinished())
            {
                return;
            }
            NextAction();
        }
    }

    /// <summary>
    /// Once the data is loaded, a main tutorial not yet done goes on where the user left it (not in
    /// the match-3 editor, which the loading opens itself).
    /// </summary>
    private void Resume()
    {
        if (_resumeChecked || !DataStorage.Loaded)
        {
            return;
        }
        _resumeChecked = true;
        if (!IsMainTutorial || theGame.Startup.LoadLevelAfterAuth == "m3_editor")
        {
            return;
        }

        TutorialPos pos = DataStorage.User.TutorPos;
        StartPhase(pos.Phase, pos.Stage);
        if (!string.IsNullOrEmpty(pos.Stage) && _actions != null)
        {
            // The saved scene, camera, valid touches and farm flags come back before the stage runs.
            TutorSave restore = new TutorSave(new JSONNode());
            restore.Load();
            _actions.Insert(0, restore);
        }
    }

    /// <summary>
    /// Runs a phase of the main tutorial from the named stage, or from its first stage when the
    /// name is empty. A phase without stages in the script stops the runner.
    /// </summary>
    public void StartPhase(TutorPhase phase, string stage)
    {
        CurPhase = phase;
        _dopTutor = DopTutors.None;
        List<TutorStage> stages;
        _phases.TryGetValue(phase, out stages);
        Run(stages, stage);
    }

    /// <summary>
    /// Runs a side tutorial, unless the user has already completed it.
    /// </summary>
    public void RunDopTutor(DopTutors tutor)
    {
        List<TutorStage> stages;
        if (IsDopTutorCompleted(tutor) || !_dopTutors.TryGetValue(tutor, out stages))
        {
            return;
        }
        _dopTutor = tutor;
        Run(stages, string.Empty);
    }

    /// <summary>
    /// Ends the task hint: the side tutorial now running stops where it is.
    /// </summary>
    public void FinishTaskHint()
    {
        if (_dopTutor != DopTutors.None)
        {
            _dopTutor = DopTutors.None;
            Stop();
        }
    }

    /// <summary>
    /// Goes on with the named stage of the running tutorial.
    /// </summary>
    public void Jump(string stage)
    {
        int index = _stages != null ? _stages.FindIndex(x => x.Name == stage) : -1;
        if (index < 0)
        {
            Helper.LogError("Tutorial: no stage '" + stage + "' to jump to");
            return;
        }
        BeginStage(index);
    }

    public TutorStage GetCurStage()
    {
        return _stages != null && _stageIndex < _stages.Count ? _stages[_stageIndex] : null;
    }

    public TutorStage GetNextStage()
    {
        return _stages != null && _stageIndex + 1 < _stages.Count ? _stages[_stageIndex + 1] : null;
    }

    /// <summary>
    /// Marks a phase of the main tutorial done; if it is the one running, the runner stops (the
    /// caller starts the next phase and saves the position).
    /// </summary>
    public static void SetPhaseCompleted(TutorPhase phase)
    {
        if (Instance._stages != null && Instance._dopTutor == DopTutors.None && Instance.CurPhase == phase)
        {
            Instance.Stop();
        }
    }

    /// <summary>
    /// Marks a side tutorial done for good, so it is not run again.
    /// </summary>
    public static void SetDopTutorCompleted(DopTutors tutor)
    {
        PlayerPrefs.SetInt(DopTutorKey(tutor), 1);
        PlayerPrefs.Save();
    }

    private static bool IsDopTutorCompleted(DopTutors tutor)
    {
        return PlayerPrefs.GetInt(DopTutorKey(tutor), 0) == 1;
    }

    private static string DopTutorKey(DopTutors tutor)
    {
        return "dop_tutor_" + tutor;
    }

    /// <summary>
    /// A touch on a valid object goes to the running step.
    /// </summary>
    public void OnValidTouchTouched(string objName)
    {
        if (_actionStarted && CurAction != null)
        {
            CurAction.OnValidTouched(objName);
        }
    }

    /// <summary>
    /// Called by the comics scene when the player closes the comics: ends the step showing them.
    /// </summary>
    public void OnComicsFinished()
    {
        TutorShowComics comics = CurAction as TutorShowComics;
        if (comics != null)
        {
            comics.OnFinish();
        }
    }

    private void Run(List<TutorStage> stages, string stage)
    {
        _stages = stages;
        if (_stages == null)
        {
            Stop();
            return;
        }
        int index = string.IsNullOrEmpty(stage) ? 0 : _stages.FindIndex(x => x.Name == stage);
        if (index < 0)
        {
            Helper.LogError("Tutorial: no stage '" + stage + "' in phase " + CurPhase);
            index = 0;
        }
        BeginStage(index);
    }

    private void BeginStage(int index)
    {
        if (index >= _stages.Count)
        {
            Stop();
            return;
        }
        _stageIndex = index;
        _actions = _stages[index].CreateActions();
        _actionIndex = 0;
        _actionStarted = false;
        _switches++;
        if (_actions.Count == 0)
        {
            BeginStage(index + 1);
        }
    }

    private void NextAction()
    {
        _actionIndex++;
        _actionStarted = false;
        if (_actionIndex >= _actions.Count)
        {
            BeginStage(_stageIndex + 1);
        }
    }

    private void Stop()
    {
        _stages = null;
        _actions = null;
        _switches++;
    }
}
