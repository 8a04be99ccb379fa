using UnityEngine;

/// <summary>
/// The trail of a stone pulled into a bomb: it runs from its effect's place to the bomb in the time the stone takes
/// to get there.
/// </summary>
public class ComboFx : ExtMonoBeh
{
    private const float FlyTime = 0.2f;

    private Vector3 _from;
    private Vector3 _to;
    private float _time = -1f;

    public void Setup(Vector3 to)
    {
        // The effect is pooled and moved between uses, so the trail starts again from its centre.
        transform.localPosition = Vector3.zero;
        _from = transform.position;
        _to = to;
        _time = 0f;
    }

    private void Update()
    {
        if (_time < 0f)
            return;
        _time += Time.deltaTime;
        transform.position = Vector3.Lerp(_from, _to, Mathf.Clamp01(_time / FlyTime));
        if (_time >= FlyTime)
            _time = -1f;
    }
}
