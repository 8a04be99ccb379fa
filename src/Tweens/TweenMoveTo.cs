using UnityEngine;

/// <summary>
/// Moves the target's world position from where it is when the tween starts to the goal.
/// </summary>
public class TweenMoveTo : Tween
{
    private readonly Transform _target;
    private readonly Vector3 _to;
    private Vector3 _from;

    public TweenMoveTo(float time, Transform target, Vector3 to) : base(time)
    {
        _target = target;
        _to = to;
    }

    protected override bool LostTarget
    {
        get { return !_target; }
    }

    protected override void Begin()
    {
        _from = _target.position;
    }

    protected override void Apply(float k)
    {
        _target.position = _from + (_to - _from) * k;
    }
}
