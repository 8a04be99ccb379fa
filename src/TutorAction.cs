/// <summary>
/// One step of a tutorial stage, built from its JSON node by the action's own constructor. The
/// runner (Tutorial) calls DoStart once, then DoUpdate every frame until IsFinished answers true;
/// touches on valid objects and tutorial events reach the running step. The base members do
/// nothing, and a step that does not override IsFinished ends right after its start.
/// </summary>
public abstract class TutorAction
{
    public virtual void DoStart()
    {
    }

    public virtual void DoUpdate()
    {
    }

    public virtual bool IsFinished()
    {
        return true;
    }

    /// <summary>
    /// A touch on an object named in ScreenManager.ValidTouch.
    /// </summary>
    public virtual void OnValidTouched(string objName)
    {
    }

    public virtual void OnEvent(TutorEvent evnt)
    {
    }
}
