/*
 * Switches the game to a named scene. If a different scene is active, the target is loaded
 * additively; once that load completes, DoUpdate unloads the old scene, activates the new one and
 * shows the startup screen. If the target is already active, only the screen switch happens and
 * the step finishes at once. Scene names are compared lowercased.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using utils;

/// <summary>
/// Действие загружает новую сцену
/// </summary>
internal class TutorLoadScene : TutorAction
{
    private readonly string _sceneName;
    private readonly string _startupScreen;

    private bool _finished;

    private Scene _curScene;
    private AsyncOperation _async;

    public TutorLoadScene(JSONNode node)
    {
        _sceneName = node.GetKey("Scene", string.Empty).ToLowerInvariant();
        _startupScreen = node.GetKey("Screen", string.Empty);
    }

    public override void DoStart()
    {
        if (SceneManager.GetActiveScene().name.ToLowerInvariant() != _sceneName)
        {
            ScreenManager.StartupScreen = _startupScreen;
            _curScene = SceneManager.GetActiveScene();
            _async = SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Additive);
        }
        else
        {
            if (!string.IsNullOrEmpty(_startupScreen))
            {
                ScreenManager.CurManager.SwitchScreen(_startupScreen);
            }
            _finished = true;
        }
    }

    public override bool IsFinished()
    {
        if (_finished)
        {
            // Finishing also makes the camera zoom visible again, which covers the already-active
            // branch where DoUpdate has nothing to do.
            CameraZoom.Instance.Visible = true;
        }
        return _finished;
    }

    public override void DoUpdate()
    {
        // Polled every frame; _async is cleared first so the unload, activation and screen switch
        // run only once.
        if (_async != null && _async.isDone)
        {
            _async = null;
            SceneManager.UnloadSceneAsync(_curScene);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(_sceneName));
            if (!string.IsNullOrEmpty(_startupScreen))
            {
                ScreenManager.CurManager.SwitchScreen(_startupScreen);
            }
            CameraZoom.Instance.Visible = true;
            _finished = true;
        }
    }
}
