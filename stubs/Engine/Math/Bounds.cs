// Stand-in for the Unity engine: Bounds, an axis-aligned 3D box.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A mutable axis-aligned box given by its centre and its full size.</summary>
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 _center;
        private Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center
        {
            get { return _center; }
            set { _center = value; }
        }

        /// <summary>Full edge lengths, twice the extents.</summary>
        public Vector3 size
        {
            get { return _extents * 2f; }
            set { _extents = value * 0.5f; }
        }

        /// <summary>Half the edge lengths.</summary>
        public Vector3 extents
        {
            get { return _extents; }
            set { _extents = value; }
        }

        public Vector3 min
        {
            get { return _center - _extents; }
        }

        public Vector3 max
        {
            get { return _center + _extents; }
        }

        public bool Equals(Bounds other)
        {
            return _center.Equals(other._center) && _extents.Equals(other._extents);
        }

        public override bool Equals(object other)
        {
            return other is Bounds && Equals((Bounds)other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_center, _extents);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", _center, _extents);
        }
    }
}
