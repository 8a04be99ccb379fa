/*
 * Enables or disables camera movement through CameraZoom. If no camera instance exists yet,
 * DoUpdate retries every frame, and the step finishes only once the flag has been applied.
 */
using utils;

/// <summary>
/// Действие отменяющее возможность камеры пользователей двигаться
/// </summary>
internal class TutorLockCamera : TutorAction
{
    private readonly bool _locked;

    private bool _isFinished;

    public TutorLockCamera(JSONNode node)
    {
        _locked = node.GetBool("Lock", false);
    }

    public override void DoStart()
    {
        base.DoStart();
        // Tries immediately so the step can finish in the same frame when the camera already
        // exists.
        DoUpdate();
    }

    public override void DoUpdate()
    {
        base.DoUpdate();
        if (CameraZoom.Instance != null)
        {
            CameraZoom.Instance.Enabled = !_locked;
            _isFinished = true;
        }
    }

    public override bool IsFinished()
    {
        return _isFinished;
    }
}
