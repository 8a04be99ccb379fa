/*
 * Screen manager for the comics scene. Start registers it as the current manager and static
 * instance, wires the next and close buttons and hides the farm scene root. Finishing, by the
 * close button or the static OnFinishComics, sets a static flag. The next Update turns that flag
 * into a fade screen switch and a coroutine. After half a second the coroutine shows the fade,
 * unloads this scene and makes the farm scene active again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

class ComicsContext : ScreenManager {
	[SerializeField] private AudioSource[] _sounds;
    [SerializeField] private Button _buttonNext;
    [SerializeField] private Button _buttonClose;

    /// <summary>
    /// The flag is static so OnFinishComics can be called without an instance. Update uses it once
    /// and clears it.
    /// </summary>
    private static bool _finished;
    private Animator _animator;

	public static ComicsContext Instance { get; private set; }

	private void Start()
    {
        ScreenManager.CurManager = this;
        Instance = this;
        
        _buttonClose.onClick.AddListener(OnFinishComics);
        _buttonNext.onClick.AddListener(OnNextClick);
        _buttonNext.gameObject.SetActive(false);

        _animator = GetChild<Animator>("comics_0");

        if (FarmContext.FarmScene != null)
        {
            FarmContext.FarmScene.SetActive(false);
        }
    }

    public void ShowButton(bool show)
    {
        _buttonNext.gameObject.SetActive(show);
    }

    private void OnNextClick()
    {
        _buttonNext.gameObject.PlaySound(string.Empty, "popup_select");
        // Sets the "tap" bool on the animator found under comics_0.
        _animator.SetBool("tap", true);
    }

    protected override void OnSwitchScreen()
    {
        _animator.StopPlayback();
        base.OnSwitchScreen();
    }

    private void Update()
    {
        if (!_finished)
        {
            return;
        }

        _finished = false;
        SwitchScreen("fade 0;1 500");
        StartCoroutine(SwitchScene());
    }

    public void ShowButton(int showButton)
    {
        _buttonNext.gameObject.SetActive(true);
    }

    private IEnumerator SwitchScene()
    {
        yield return new WaitForSeconds(0.5f);

        FadeWnd fade = ScreenManager.CurManager.GetScreen<FadeWnd>("fade");
        fade.SetShowParams("1;1", 0);
        fade.OnShow();
        CameraZoom.Instance.Visible = true;

        // The static instance is cleared before unloading, so PlaySound and StopSound no longer
        // reach this scene's object.
        Instance = null;
        SceneManager.UnloadSceneAsync(gameObject.scene);
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("farm"));
        if (FarmContext.FarmScene != null)
        {
            FarmContext.FarmScene.SetActive(true);
        }
    }

    public static void OnFinishComics()
    {
        _finished = true;
        Tutorial.Instance.OnComicsFinished();
    }

    public static void PlaySound(int idx, ulong delay = 0)
    {
        Instance._sounds[idx].Play(delay);
    }

    public static void StopSound(int idx)
    {
        Instance._sounds[idx].Stop();
    }
}
