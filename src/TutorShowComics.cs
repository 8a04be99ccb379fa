/*
 * Loads "farm" additively, remembers its screen manager, re-activates the original scene and then
 * loads "video" additively. Once that load finishes, the original scene is unloaded and "video"
 * becomes active. The step finishes only when OnFinish is called, which restores the remembered
 * manager as current.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using utils;

/// <summary>
/// Действие запускает комиксы после загрузки сцены фермы
/// </summary>
internal class TutorShowComics : TutorAction
{
    private bool _finished;
    private AsyncOperation _asyncFarm;
    private AsyncOperation _async;
    private Scene _curScene;
    private ScreenManager _farmContext;

    public TutorShowComics(JSONNode node)
    {
    }

    public override void DoStart()
    {
        base.DoStart();
        _curScene = SceneManager.GetActiveScene();
        _asyncFarm = SceneManager.LoadSceneAsync("farm", LoadSceneMode.Additive);
    }

    public override void DoUpdate()
    {
        if (_asyncFarm != null && _asyncFarm.isDone)
        {
            // Captured right after the farm load completes and before the video load starts;
            // OnFinish puts it back as the current manager.
            _farmContext = ScreenManager.CurManager;
            SceneManager.SetActiveScene(_curScene);
            _async = SceneManager.LoadSceneAsync("video", LoadSceneMode.Additive);

            _asyncFarm = null;
        }
        if (_async != null && _async.isDone)
        {
            _async = null;
            SceneManager.UnloadSceneAsync(_curScene);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("video"));
        }
    }

    public override bool IsFinished()
    {
        return _finished;
    }

    public void OnFinish()
    {
        ScreenManager.CurManager = _farmContext;
        _finished = true;
    }
}
