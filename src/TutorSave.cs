/*
 * Tutorial checkpoint with two modes. Started normally, it snapshots tutorial and farm state into
 * the user's tutorial position and saves the game, finishing at once. That state covers touches,
 * phase, stage, camera, craft and soil flags, movement and scene. After Load, DoStart only reads
 * the saved position, and DoUpdate restores it. DoUpdate first loads the saved scene if another is
 * active, then waits for a farm context with a visible camera before applying the values.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using utils;

/// <summary>
/// Действие сохраняет текущее состояние игры
/// </summary>
internal class TutorSave : TutorAction
{
    private TutorialPos _pos;
    private AsyncOperation _async;
    private Scene _curScene;
    /// <summary>
    /// Starts true so a new instance acts as a save step; Load flips it to restore mode.
    /// </summary>
    private bool _isFinished = true;

    public TutorSave(JSONNode node)
    {
    }

    public override void DoStart()
    {
        base.DoStart();

        if (!_isFinished)
        {
            _pos = DataStorage.User.TutorPos;
            return;
        }

        FarmWnd t_farm = ScreenManager.CurManager.GetScreen<FarmWnd>();
        SoilNode t_soilNode = t_farm.GetNode("seed").GetComponent<SoilNode>();
        CraftNode t_craftNode = t_farm.GetNode("craft").GetComponent<CraftNode>();

        TutorialPos t_pos = new TutorialPos();

        t_pos.ValidTouches = ScreenManager.ValidTouch;
        t_pos.Phase = Tutorial.Instance.CurPhase;
        t_pos.Stage = Tutorial.Instance.GetCurStage().Name;

        t_pos.CameraLock = !Camera.main.GetComponent<CameraZoom>().Enabled;
        t_pos.CameraPos = Camera.main.transform.position;
        t_pos.CameraZoom = Camera.main.fieldOfView;

        t_pos.CraftTutorMode = t_craftNode.IsTutorial;

        t_pos.DragCraftState = t_soilNode.DragEnable;
        t_pos.TapCraftState = t_soilNode.TapEnable;

        t_pos.ThingsMove = !FarmContext.ThingsMoveDisabled;

        t_pos.Scene = SceneManager.GetActiveScene().name;

        // A save without a stage name is still written; the missing name is only logged.
        if(string.IsNullOrEmpty(t_pos.Stage))
            Helper.LogError("Next Stage don't have 'Name' for Tutorial Save");

        DataStorage.User.TutorPos = t_pos;
        DataStorage.User.SaveGame(false);
    }

    public override bool IsFinished()
    {
        return _isFinished;
    }

    public void Load()
    {
        _isFinished = false;
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        if (_isFinished)
        {
            return;
        }

        // After the scene load finishes and the scene is activated, _async is null again, so a
        // later frame reaches the name check, finds a match and applies the save.
        if (_async == null)
        {
            // The active scene name is compared with the saved scene name ignoring case.
            if (!string.Equals(SceneManager.GetActiveScene().name, _pos.Scene, System.StringComparison.OrdinalIgnoreCase))
            {
                _curScene = SceneManager.GetActiveScene();
                _async = SceneManager.LoadSceneAsync(_pos.Scene, LoadSceneMode.Additive);
            }
            else if (ScreenManager.CurManager is FarmContext && CameraZoom.Instance != null &&
                     CameraZoom.Instance.Visible)
            {
                ApplySave();
                _isFinished = true;
            }
        }
        else if (_async != null && _async.isDone)
        {
            _async = null;
            SceneManager.UnloadSceneAsync(_curScene);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(_pos.Scene));
        }
    }

    private void ApplySave()
    {
        FarmWnd t_farm = ScreenManager.CurManager.GetScreen<FarmWnd>();
        SoilNode t_soilNode = t_farm.GetNode("seed").GetComponent<SoilNode>();
        CraftNode t_craftNode = t_farm.GetNode("craft").GetComponent<CraftNode>();

        CameraZoom.Instance.Enabled = !_pos.CameraLock;

        // Camera position and zoom are restored only when the saved position lies more than 10
        // units from the origin; otherwise the current camera is kept.
        if (_pos.CameraPos.magnitude > 10)
        {
            CameraZoom.Instance.Pos = _pos.CameraPos;
            CameraZoom.Instance.Zoom = _pos.CameraZoom;
        }

        t_craftNode.SetTutorialMode(_pos.CraftTutorMode);

        // One saved flag drives dragging on both the soil and the craft node.
        t_soilNode.SetDragEnable(_pos.DragCraftState);
        t_craftNode.SetDragEnable(_pos.DragCraftState);

        t_soilNode.SetTapEnable(_pos.TapCraftState);

        ScreenManager.ValidTouch = _pos.ValidTouches;

        FarmContext.ThingsMoveDisabled = !_pos.ThingsMove;
    }
}
