using System;
using UnityEngine;

/// <summary>
/// Calls back with the target after the time has passed. Without a target the callback gets null;
/// a target destroyed before then cancels the call.
/// </summary>
public class TweenWait : Tween
{
    private readonly Action<GameObject> _callback;
    private readonly GameObject _target;
    private readonly bool _hasTarget;

    public TweenWait(float time, Action<GameObject> callback, GameObject target = null) : base(time)
    {
        _callback = callback;
        _target = target;
        _hasTarget = !ReferenceEquals(target, null);
    }

    protected override bool LostTarget
    {
        get { return _hasTarget && !_target; }
    }

    protected override void Complete()
    {
        if (_callback != null)
        {
            _callback(_target);
        }
    }
}
