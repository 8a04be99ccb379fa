using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Moves this object along a path: the children of SplineRoot, in order, are its points. A run
/// (DoWork) takes Duration seconds from the first point to the last at an even speed along the path,
/// then calls OnActionEnd. The position along the path is a fraction, 0 at the first point and 1 at
/// the last, and is set in world space, so the object's parent does not matter.
/// </summary>
public class SplineController : MonoBehaviour
{
    public GameObject SplineRoot;
    public float Duration = 10f;

    public UnityAction OnActionEnd;

    private readonly List<Vector3> _points = new List<Vector3>();
    private float _position;
    private bool _isWork;

    /// <summary>
    /// Starts a run from the first point.
    /// </summary>
    public void DoWork()
    {
        _isWork = true;
        SetCurrentPosition(0);
    }

    /// <summary>
    /// The object's position along the path, 0..1.
    /// </summary>
    public float GetCurPos()
    {
        return _position;
    }

    /// <summary>
    /// Puts the object at the given fraction of the path (clamped to 0..1); a running run goes on
    /// from there.
    /// </summary>
    public void SetCurrentPosition(float position)
    {
        _position = Mathf.Clamp01(position);
        ReadPoints();
        if (_points.Count > 0)
        {
            transform.position = GetPoint(_position);
        }
    }

    private void Update()
    {
        if (!_isWork)
        {
            return;
        }

        _position = Duration > 0f ? Mathf.Clamp01(_position + Time.deltaTime / Duration) : 1f;
        if (_points.Count > 0)
        {
            transform.position = GetPoint(_position);
        }

        if (_position >= 1f)
        {
            _isWork = false;
            if (OnActionEnd != null)
            {
                OnActionEnd();
            }
        }
    }

    /// <summary>
    /// The path points are read from SplineRoot's children each time a position is set, so points
    /// moved in the scene are followed.
    /// </summary>
    private void ReadPoints()
    {
        _points.Clear();
        if (SplineRoot == null)
        {
            return;
        }

        Transform root = SplineRoot.transform;
        for (int i = 0; i < root.childCount; i++)
        {
            _points.Add(root.GetChild(i).position);
        }
    }

    /// <summary>
    /// The point at the given fraction of the path's length.
    /// </summary>
    private Vector3 GetPoint(float position)
    {
        float length = 0f;
        for (int i = 1; i < _points.Count; i++)
        {
            length += Vector3.Distance(_points[i - 1], _points[i]);
        }

        float distance = position * length;
        for (int i = 1; i < _points.Count; i++)
        {
            float segment = Vector3.Distance(_points[i - 1], _points[i]);
            if (distance <= segment && segment > 0f)
            {
                return Vector3.Lerp(_points[i - 1], _points[i], distance / segment);
            }
            distance -= segment;
        }

        return _points[_points.Count - 1];
    }
}
