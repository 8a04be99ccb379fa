using System;
using UnityEngine;

/// <summary>
/// The effect of a boost in use: it flies from where it was put to the chosen stone, hides on arrival and then
/// calls back, which applies the boost.
/// </summary>
public class BoostFx : ExtMonoBeh
{
    private const float FlyTime = 0.5f;

    private Vector3 _from;
    private Transform _to;
    private Action _onArrive;
    private float _time = -1f;

    public void Setup(Transform from, Transform to, Action onArrive)
    {
        Visible = true;
        _from = from.position;
        _to = to;
        _onArrive = onArrive;
        _time = 0f;
        transform.position = _from;
    }

    private void Update()
    {
        if (_time < 0f)
            return;
        _time += Time.deltaTime;
        if (_time < FlyTime && _to)
        {
            transform.position = Vector3.Lerp(_from, _to.position, _time / FlyTime);
            return;
        }

        _time = -1f;
        Visible = false;
        var onArrive = _onArrive;
        _onArrive = null;
        if (onArrive != null)
            onArrive();
    }
}
