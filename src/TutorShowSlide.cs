/*
 * Shows the named slide on start, then waits: the step finishes only when OnValidTouched reports a
 * valid touch, whatever the touched object's name.
 */
using utils;

/// <summary>
/// Действие показывает слайд из фабрики
/// </summary>
internal class TutorShowSlide : TutorAction
{
    private readonly string _slide;

    private bool _isFinished;

    public TutorShowSlide(JSONNode node)
    {
        _slide = node.GetKey("Slide", string.Empty);
    }

    public override void DoStart()
    {
        base.DoStart();
        TutorialShow.ShowSlide(_slide);
    }

    public override bool IsFinished()
    {
        return _isFinished;
    }

    public override void OnValidTouched(string objName)
    {
        base.OnValidTouched(objName);

        _isFinished = true;
    }
}
