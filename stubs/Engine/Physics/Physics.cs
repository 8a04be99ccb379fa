// Stand-in for the Unity engine: colliders and ray casts against their world-aligned boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A shape that rays can hit. Every collider is treated as the world-aligned box around its shape: a plain
    /// Collider is a unit box centred on its object (scaled with it), a BoxCollider its own box.
    /// </summary>
    public class Collider : Component
    {
        private bool _enabled = true;

        internal Collider()
        {
        }

        /// <summary>A disabled collider is not hit by rays.</summary>
        public bool enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>The world-aligned box around the collider.</summary>
        public Bounds bounds
        {
            get { return WorldBox(LocalCenter, LocalSize); }
        }

        internal virtual Vector3 LocalCenter
        {
            get { return Vector3.zero; }
        }

        internal virtual Vector3 LocalSize
        {
            get { return Vector3.one; }
        }

        /// <summary>True when the collider is enabled and its object active in the scene.</summary>
        internal bool CanBeHit
        {
            get { return _enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        // The box around the eight corners of the local box carried into the world by the object's transform.
        private Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Vector3 half = size / 2f;
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    center.x + ((i & 1) == 0 ? -half.x : half.x),
                    center.y + ((i & 2) == 0 ? -half.y : half.y),
                    center.z + ((i & 4) == 0 ? -half.z : half.z));
                Vector3 p = t.TransformPoint(corner);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) / 2f, max - min);
        }

        /// <summary>Casts a ray against this collider only; false when it misses within maxDistance or the collider can't be hit.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!CanBeHit)
                return false;
            return Intersect(ray, maxDistance, out hitInfo);
        }

        /// <summary>Where the ray first meets the box within maxDistance; a ray that starts inside meets it at distance 0.</summary>
        internal bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Bounds box = bounds;
            float near = 0f;
            float far = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = Axis(ray.origin, axis);
                float dir = Axis(ray.direction, axis);
                float lo = Axis(box.min, axis);
                float hi = Axis(box.max, axis);
                if (Math.Abs(dir) < 1e-12f)
                {
                    if (origin < lo || origin > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - origin) / dir;
                float t2 = (hi - origin) / dir;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                    return false;
            }
            hit = new RaycastHit(this, ray.GetPoint(near), near);
            return true;
        }

        private static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }

    /// <summary>A box collider: its box is centred at center and size big, in the object's own space.</summary>
    public sealed class BoxCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private Vector3 _size = Vector3.one;

        private BoxCollider()
        {
        }

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Vector3 size
        {
            get { return _size; }
            set { _size = value; }
        }

        internal override Vector3 LocalCenter
        {
            get { return _center; }
        }

        internal override Vector3 LocalSize
        {
            get { return _size; }
        }
    }

    /// <summary>What a ray cast hit: the collider, the point and the distance along the ray.</summary>
    public struct RaycastHit
    {
        private Collider _collider;
        private Vector3 _point;
        private float _distance;

        internal RaycastHit(Collider collider, Vector3 point, float distance)
        {
            _collider = collider;
            _point = point;
            _distance = distance;
        }

        public Collider collider
        {
            get { return _collider; }
        }

        public Transform transform
        {
            get { return _collider != null ? _collider.transform : null; }
        }

        public Vector3 point
        {
            get { return _point; }
        }

        public float distance
        {
            get { return _distance; }
        }
    }

    /// <summary>Ray casts against every collider in the scene that is enabled and active.</summary>
    public static class Physics
    {
        /// <summary>The nearest hit within maxDistance; false when the ray hits nothing.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        /// <summary>Every hit within maxDistance, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject root in EngineHost.Roots())
                foreach (Collider collider in root.GetComponentsInChildren<Collider>(false))
                    if (collider.CanBeHit && collider.Intersect(ray, maxDistance, out RaycastHit hit))
                        hits.Add(hit);
            // OrderBy is stable: colliders at the same distance stay in scene order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}
