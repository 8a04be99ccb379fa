/*
 * Shows the "story_line" window for a character and text. Its next-click handler hides the window,
 * and the step counts as finished exactly when the window is no longer visible.
 */
using UnityEngine.Events;
using utils;

/// <summary>
/// Действие выводит истори с печатаньеи букв фразы и баннерами
/// </summary>
internal class TutorStory : TutorAction
{
    private readonly string _pers;
    private readonly string _text;

    private StoryLineWnd _wnd;

    public TutorStory(JSONNode node)
    {
        _pers = node.GetKey("Pers", string.Empty);
        _text = node.GetKey("Text", string.Empty);
    }

    public override void DoStart()
    {
        base.DoStart();
        
        _wnd = ScreenManager.CurManager.GetScreen<StoryLineWnd>("story_line");
        _wnd.Setup(_pers, _text);
        _wnd.SetHandler(OnNextClick);
        
        _wnd.OnShow();
    }

    private void OnNextClick()
    {
        _wnd.Visible = false;
    }

    public override bool IsFinished()
    {
        // Relies on DoStart having run, since _wnd is only assigned there.
        return !_wnd.Visible;
    }
}
