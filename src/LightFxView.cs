/*
 * Draws a line effect between two points as a row of cloned tiles, with one end object placed at
 * each point. Setup moves the object to the start, turns it to face the end and scales it along
 * local Y so the visible tiles span the distance exactly.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightFxView : ExtMonoBeh
{
    private readonly List<Transform> _pool = new List<Transform>();
    [SerializeField] private GameObject _tile;
    [SerializeField] private GameObject _shar0;
    [SerializeField] private GameObject _shar1;
    [SerializeField] private float _magicSize = 103.67f;
    private Transform _self;
    private void Awake()
    {
        _self = transform;
    }

    public void Setup(Vector3 from, Vector3 to, float sz)
    {
        // The rotation is cleared first so that _self.up, and the angle measured from it, do not
        // depend on the previous call.
        _self.localEulerAngles = new Vector3(0,0,0);
        // The 0.1 floor keeps the tile count division and the scale division away from zero.
        if (sz < 0.1f) sz = 0.1f;
        var delta = to - from;
        var dirUp = _self.up;
        var angCos = Vector3.Dot(dirUp, delta.normalized);
        var normal = Vector3.Cross(_self.up, delta);
        var rotation = (Mathf.Acos(angCos) * 180 / Mathf.PI);
        // For example, a distance of 260 with sz 100 gives count 3 and a Y scale of 260 / 300,
        // about 0.867. A zero distance still gets one tile, with scale 0.
        var count = Mathf.RoundToInt(delta.magnitude / sz);
        if (count < 1) count = 1;
        ResizePool(count);
        Pos = from;
        // Acos gives an angle from 0 to 180 degrees, and the sign of the cross product's z
        // component picks the turning direction. Any NaN or infinity falls back to no rotation.
        if (!float.IsNaN(rotation) &&
            !float.IsInfinity(rotation) &&
            !float.IsNaN(normal.z) &&
            !float.IsInfinity(normal.z))
        {
            _self.localEulerAngles = new Vector3(0, 0, rotation * Mathf.Sign(normal.z));
        }
        else
        {
            _self.localEulerAngles = new Vector3(0, 0, 0);
        }
        _self.localScale = new Vector3(1, delta.magnitude / (count * sz), 1);
        _shar0.transform.position = from;
        _shar1.transform.position = to;
    }

    /// <summary>
    /// The pool only grows. Tiles beyond sz are hidden, not destroyed, and reused by later calls.
    /// </summary>
    private void ResizePool(int sz)
    {
        // The template is active only while it is being cloned and is hidden afterwards, so the
        // template itself never shows in the line.
        _tile.SetActive(true);
        while (_pool.Count < sz)
        {
            var elem = Helper.Clone(_tile);
            // Each clone is offset by _magicSize times its index along local up, which stacks the
            // tiles into a column.
            elem.transform.localPosition += Vector3.up * _magicSize*_pool.Count;
            _pool.Add(elem.transform);
        }
        _tile.SetActive(false);
        for (int i = 0; i < _pool.Count; i++)
        {
            _pool[i].gameObject.SetActive(sz > i);
        }
    }

    public Vector3 Pos
    {
        get { return _self.position; }
        set { _self.position = value; }
    }
}
