using UnityEngine;

/// <summary>
/// Shows the tutorial's slides: a slide is the prefab tutorial/slides/&lt;name&gt;, put over the
/// current screens. One slide is shown at a time; showing another (or an empty name) takes the
/// previous one away.
/// </summary>
public static class TutorialShow
{
    private const string SlidesPath = "tutorial/slides/";

    private static GameObject _slide;

    public static void ShowSlide(string slide)
    {
        if (_slide != null)
        {
            Object.Destroy(_slide);
            _slide = null;
        }
        if (string.IsNullOrEmpty(slide))
        {
            return;
        }

        GameObject prefab = ResStorage.GetPrefab(SlidesPath + slide);
        if (prefab == null)
        {
            return;
        }
        _slide = Helper.Clone(prefab, ScreenManager.CurManager.transform);
        _slide.name = slide;
    }
}
