using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the live tweens and timers from the engine's frame loop. Its object is made on the first
/// DoAlive and kept across scene loads; a scene that starts calls RemoveAll to drop what the last
/// one left running.
/// </summary>
public class TimersManager : MonoBehaviour
{
    private const string ObjectName = "[TimersManager]";

    private static readonly List<Tween> _tweens = new List<Tween>();
    private static TimersManager _instance;

    /// <summary>
    /// Stops every running tween and timer; none of their callbacks is called.
    /// </summary>
    public static void RemoveAll()
    {
        foreach (Tween tween in _tweens.ToArray())
        {
            tween.Stop();
        }
        _tweens.Clear();
    }

    internal static void Add(Tween tween)
    {
        if (!_instance)
        {
            RemoveAll();
            GameObject go = new GameObject(ObjectName);
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<TimersManager>();
        }
        tween.AliveFrame = Time.frameCount;
        _tweens.Add(tween);
    }

    private void Update()
    {
        if (_instance != this)
        {
            return;
        }

        // Tweens started during this loop (by callbacks) wait for the next frame.
        foreach (Tween tween in _tweens.ToArray())
        {
            if (tween.IsDone || tween.AliveFrame == Time.frameCount)
            {
                continue;
            }
            try
            {
                tween.Step(tween.IsFixed ? Time.fixedDeltaTime : Time.deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                tween.Stop();
            }
        }
        _tweens.RemoveAll(tween => tween.IsDone);
    }
}
