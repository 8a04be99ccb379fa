using System;
using UnityEngine;

/// <summary>
/// Base of the project's tweens: a change that runs for a time on the engine's clock, driven each
/// frame by TimersManager once DoAlive has handed it over. The first step comes on the frame after
/// DoAlive; a tween whose target is destroyed ends quietly, without its last step or callback.
/// </summary>
public abstract class Tween
{
    // Steps summed as floats fall a hair short of the duration (10 * 0.02 < 0.2), so a tween
    // this close to its end counts as done.
    private const float EndTolerance = 0.0001f;

    private readonly float _duration;
    private float _elapsed;
    private bool _started;
    private bool _alive;
    private Func<float, float> _easy = Linear;

    protected Tween(float duration)
    {
        _duration = Mathf.Max(0f, duration);
    }

    /// <summary>
    /// True once the tween has finished, been stopped or lost its target.
    /// </summary>
    public bool IsDone { get; private set; }

    /// <summary>
    /// A fixed tween advances by Time.fixedDeltaTime each step instead of Time.deltaTime, so it
    /// keeps pace with code that counts its own time in fixed steps.
    /// </summary>
    public bool IsFixed { get; set; }

    /// <summary>
    /// True when the tween ended without finishing (Stop, RemoveAll or a destroyed target).
    /// </summary>
    internal bool IsStopped { get; private set; }

    /// <summary>
    /// The frame in which DoAlive handed the tween over; it is not stepped in that frame.
    /// </summary>
    internal int AliveFrame { get; set; }

    /// <summary>
    /// Starts the tween. A second call, or a call on a finished tween, does nothing.
    /// </summary>
    public Tween DoAlive()
    {
        if (!_alive && !IsDone)
        {
            _alive = true;
            TimersManager.Add(this);
        }
        return this;
    }

    /// <summary>
    /// Sets the easing: a function from the share of time passed (0..1) to the share of the way
    /// done, which may leave 0..1 in between; the last step always lands on the goal.
    /// </summary>
    public Tween SetEasy(Func<float, float> easy)
    {
        _easy = easy ?? Linear;
        return this;
    }

    /// <summary>
    /// Ends the tween where it is: no further steps, no callback.
    /// </summary>
    public virtual void Stop()
    {
        IsDone = true;
        IsStopped = true;
    }

    public static float Linear(float t)
    {
        return t;
    }

    /// <summary>
    /// Overshoots the goal by about a tenth of the way, then settles back onto it.
    /// </summary>
    public static float EaseOutBack(float t)
    {
        const float overshoot = 1.70158f;
        t -= 1f;
        return 1f + (overshoot + 1f) * t * t * t + overshoot * t * t;
    }

    /// <summary>
    /// Advances the tween by dt seconds and returns the part of dt left over once it is done
    /// (all of it when it was already done), so a sequence can go on with the next one.
    /// </summary>
    internal virtual float Step(float dt)
    {
        if (IsDone)
        {
            return dt;
        }
        if (LostTarget)
        {
            Stop();
            return dt;
        }
        if (!_started)
        {
            _started = true;
            Begin();
        }

        _elapsed += dt;
        if (_elapsed < _duration - EndTolerance)
        {
            Apply(_easy(_elapsed / _duration));
            return 0f;
        }

        Apply(1f);
        IsDone = true;
        Complete();
        return Mathf.Max(0f, _elapsed - _duration);
    }

    /// <summary>
    /// True when the tween had a target and it has been destroyed.
    /// </summary>
    protected virtual bool LostTarget
    {
        get { return false; }
    }

    /// <summary>
    /// Called on the first step: the place to read start values.
    /// </summary>
    protected virtual void Begin()
    {
    }

    /// <summary>
    /// Sets the target for the share k of the way (1 at the end).
    /// </summary>
    protected virtual void Apply(float k)
    {
    }

    /// <summary>
    /// Called once after the last step.
    /// </summary>
    protected virtual void Complete()
    {
    }
}
