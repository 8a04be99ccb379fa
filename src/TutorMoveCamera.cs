/*
 * Animates the camera linearly from its current position and zoom to a target over a duration.
 * When "Pers" names a character, the target is recomputed so that the character ends up where the
 * screen centre currently meets the ground. Init waits for a visible CameraZoom instance, so
 * DoUpdate keeps retrying it before any animation runs.
 */
using UnityEngine;
using utils;

/// <summary>
/// Действие двигает камеру 
/// </summary>
internal class TutorMoveCamera : TutorAction
{
    private Vector3 _pos;
    private readonly float _zoom;
    private readonly string _pers;
    private readonly float _duration;

    private bool _isFinished;

    private Vector3 _from;
    private float _time;
    private float _startZoom;

    private bool _inited;

    public TutorMoveCamera(JSONNode node)
    {
        _pos = node.GetVector("Pos", Vector3.zero);
        _zoom = node.GetFloat("Zoom", 19.0f);
        _duration = node.GetFloat("Duration", 1f);
        _pers = node.GetKey("Pers", string.Empty).ToLowerInvariant();
    }

    public override void DoStart()
    {
        base.DoStart();

        Init();
    }

    private void Init()
    {
        if (_inited)
        {
            return;
        }

        if (CameraZoom.Instance != null && CameraZoom.Instance.Visible)
        {
            _from = CameraZoom.Instance.Pos;

            if (!string.IsNullOrEmpty(_pers))
            {
                // A ray through the viewport centre; the ground point it hits is what the camera
                // currently looks at.
                Ray ray = CameraZoom.Instance.Camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
                RaycastHit hitInfo;
                if (FarmContext.Ground.Raycast(ray, out hitInfo, 2000))
                {
                    // Shifts the camera by the offset from that ground point to the character,
                    // e.g. camera (0,10,0), hit (0,0,5), character (4,0,5) gives target (4,10,0).
                    _pos = _from + CharManager.Get(_pers).transform.position - hitInfo.point;
                }
            }

            _startZoom = CameraZoom.Instance != null ? CameraZoom.Instance.Zoom : _zoom;
            
            _inited = true;
        }
    }

    public override void DoUpdate()
    {
        base.DoUpdate();

        if (!_inited)
        {
            Init();
            return;
        }

        if (CameraZoom.Instance != null && CameraZoom.Instance.Visible)
        {
            _time += Time.deltaTime;

            // On overrun the exact target values are set, so the final frame lands precisely on
            // them.
            if (_time > _duration)
            {
                _time = _duration;
                _isFinished = true;
                CameraZoom.Instance.Pos = _pos;
                CameraZoom.Instance.Zoom = _zoom;
            }
            else
            {
                // The fraction is elapsed time over duration, e.g. 0.25 s of 1 s places the camera
                // a quarter of the way.
                CameraZoom.Instance.Pos = Vector3.Lerp(_from, _pos, _time/_duration);
                CameraZoom.Instance.Zoom = Mathf.Lerp(_startZoom, _zoom, _time/_duration);
            }
        }
    }

    public override bool IsFinished()
    {
        return _isFinished;
    }
}
