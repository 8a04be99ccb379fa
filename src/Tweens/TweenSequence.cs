using System.Collections.Generic;

/// <summary>
/// Runs the added tweens one after another; each reads its start values when its turn comes. A
/// sequence starts by itself (callers build it with Add and keep it only to Stop it). If one of
/// its tweens ends without finishing (its target destroyed), the rest are dropped.
/// </summary>
public class TweenSequence : Tween
{
    private readonly List<Tween> _tweens = new List<Tween>();
    private int _index;

    public TweenSequence() : base(0f)
    {
        DoAlive();
    }

    public TweenSequence Add(Tween tween)
    {
        _tweens.Add(tween);
        return this;
    }

    public override void Stop()
    {
        base.Stop();
        for (int i = _index; i < _tweens.Count; i++)
        {
            _tweens[i].Stop();
        }
    }

    internal override float Step(float dt)
    {
        while (!IsDone && _index < _tweens.Count)
        {
            Tween current = _tweens[_index];
            dt = current.Step(dt);
            if (!current.IsDone)
            {
                return 0f;
            }
            if (current.IsStopped)
            {
                Stop();
                return dt;
            }
            _index++;
        }
        // With every tween done, the base step finishes the zero-length sequence itself.
        return base.Step(dt);
    }
}
