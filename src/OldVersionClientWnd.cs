/*
 * Tells an outdated client to update: the window loaded from Screens/new_version either opens the
 * store page and quits, or just quits.
 */
using UnityEngine;
using UnityEngine.Events;

public class OldVersionClientWnd : MonoBehaviour
{
    public BtnComponent OkButton;
    public BtnComponent CloseButton;

    private void Start()
    {
        OkButton.OnClickAction = new UnityAction(() =>
        {
            string url = "https://play.google.com/store/apps/details?id=com.example.app";

            string stringForOpen = string.Empty;
            stringForOpen = url;

            Application.OpenURL(stringForOpen);
            Application.Quit();
        });
        CloseButton.OnClickAction = new UnityAction(() =>
        {
            Application.Quit();
        });
    }

    private void Update()
    {
    }

    /// <summary>
    /// The loaded prefab is parented, then reset to zero position and unit scale so it sits at the
    /// parent's origin at its own size.
    /// </summary>
    public static void CreateWindow(Transform parent)
    {
        var go = Instantiate(Resources.Load<OldVersionClientWnd>("Screens/new_version"));
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
    }
}
