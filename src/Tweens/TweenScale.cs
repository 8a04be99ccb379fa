using UnityEngine;

/// <summary>
/// Scales the target's local scale from what it is when the tween starts to the same scale on
/// every axis.
/// </summary>
public class TweenScale : Tween
{
    private readonly Transform _target;
    private readonly Vector3 _to;
    private Vector3 _from;

    public TweenScale(float time, Transform target, float scale) : base(time)
    {
        _target = target;
        _to = Vector3.one * scale;
    }

    protected override bool LostTarget
    {
        get { return !_target; }
    }

    protected override void Begin()
    {
        _from = _target.localScale;
    }

    protected override void Apply(float k)
    {
        _target.localScale = _from + (_to - _from) * k;
    }
}
