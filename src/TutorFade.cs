/*
 * Tutorial step that drives the "fade" screen from one opacity to another over a duration. When
 * "Wait" is set, the step stays unfinished until the screen's completion handler hides it;
 * otherwise it reports finished straight after starting.
 */
using UnityEngine;
using UnityEngine.Events;
using utils;

/// <summary>
/// Действие fade делает затемнение или уменьшения затемнения
/// </summary>
internal class TutorFade : TutorAction
{
    private readonly float _duration;
    private readonly float _from;
    private readonly float _to;
    private readonly bool _wait;

    private bool _isFinished;
    private FadeWnd _wnd;

    public TutorFade(JSONNode node)
    {
        _duration = node.GetFloat("Duration", 1f);
        _from = node.GetFloat("From", 1f);
        _to = node.GetFloat("To", 0f);
        _wait = node.GetBool("Wait", false);
    }

    public override void DoStart()
    {
        base.DoStart();

        _wnd = ScreenManager.CurManager.GetScreen<FadeWnd>("fade");
        // Duration is converted from seconds to whole milliseconds, e.g. 1.5 becomes 1500, and the
        // from/to pair is passed as one ';'-joined string.
        _wnd.SetShowParams(_from + ";" + _to, (int)(_duration*1000));
        _wnd.OnShow();
        _wnd.SetHandler(OnFadeFinish);

        _isFinished = !_wait;
    }

    private void OnFadeFinish()
    {
        _wnd.Visible = false;
        _isFinished = true;
    }

    public override bool IsFinished()
    {
        return _isFinished;
    }
}
