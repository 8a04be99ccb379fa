/*
 * Message window loaded from Resources. Both buttons share one handler that either quits the
 * application or runs an optional callback and then destroys the window.
 */
using UnityEngine;
using UnityEngine.UI;
using utils;

public class LostConnectionWnd : MonoBehaviour
{
    public BtnComponent OkButton;
    public BtnComponent CloseButton;
    public Text TextFragment;

    bool _quit;
    UnityEngine.Events.UnityAction _action;

    void Awake()
    {
        OkButton.OnClickAction = OnClickButton;
        CloseButton.OnClickAction = OnClickButton;
    }

    void Update()
    {

    }

    void OnClickButton()
    {
        // With the quit flag set, the window is never destroyed here; the application quits
        // instead.
        if (_quit)
            Application.Quit();
        else
        {
            if (_action != null)
                _action();

            Destroy(gameObject);
        }
    }

    public void SetText(string langKey)
    {
        TextFragment.text = Lang.Get(langKey);
    }

    public static void CreateWindow(Transform parent, string langKey, bool quit = false)
    {
        // Each call creates a new copy under parent and resets its local position, scale and
        // rotation, so it sits at the parent's origin.
        var window = Instantiate(Resources.Load<LostConnectionWnd>("Screens/lost_connection"));
        window.transform.parent = parent;
        window.transform.localPosition = Vector3.zero;
        window.transform.localScale = Vector3.one;
        window.transform.localEulerAngles = Vector3.zero;

        window.SetText(langKey);
        // The quit flag comes from the caller, and no callback is set.
        window._quit = quit;
    }

    public static void CreateWindow(Transform parent, string langKey, UnityEngine.Events.UnityAction action)
    {
        var window = Instantiate(Resources.Load<LostConnectionWnd>("Screens/lost_connection"));
        window.transform.parent = parent;
        window.transform.localPosition = Vector3.zero;
        window.transform.localScale = Vector3.one;
        window.transform.localEulerAngles = Vector3.zero;

        window.SetText(langKey);
        // The callback variant never quits; the action runs before the window is destroyed.
        window._quit = false;
        window._action = action;
    }
}
