using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Flies its object from one place to another (a collected stone to its goal, a reward to its slot) and reports the
/// arrival through OnAction with the index given to Setup.
/// </summary>
public class FlyRewardItem : MonoBehaviour
{
    /// <summary>
    /// Seconds a flight takes at speed 1.
    /// </summary>
    private const float FlyTime = 0.6f;

    public UnityAction<int, GameObject> OnAction;

    private Vector3 _from;
    private Transform _to;
    private int _index;
    private float _speedK;
    private float _progress = -1f;

    /// <summary>
    /// Starts at from and flies to to, following it if it moves; speedK above 1 flies faster.
    /// </summary>
    public void Setup(Transform from, Transform to, int index, float speedK = 1f)
    {
        _from = from.position;
        _to = to;
        _index = index;
        _speedK = speedK;
        _progress = 0f;
        transform.position = _from;
    }

    private void Update()
    {
        if (_progress < 0f)
            return;
        _progress += Time.deltaTime * _speedK / FlyTime;
        if (_progress < 1f && _to)
        {
            transform.position = Vector3.Lerp(_from, _to.position, _progress);
            return;
        }

        _progress = -1f;
        if (_to)
            transform.position = _to.position;
        if (OnAction != null)
            OnAction(_index, gameObject);
    }
}
