// Stand-in for the Unity engine: Rect, an axis-aligned 2D rectangle.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A mutable rectangle given by its minimum corner (x, y) and its size.</summary>
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Read-only in this stub, like xMax, yMin and yMax below; in Unity all four are settable,
        /// and setting xMin moves the left edge while keeping xMax.
        /// </summary>
        public float xMin
        {
            get { return x; }
        }

        public float xMax
        {
            get { return x + width; }
        }

        public float yMin
        {
            get { return y; }
        }

        public float yMax
        {
            get { return y + height; }
        }

        public static bool operator ==(Rect lhs, Rect rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Rect lhs, Rect rhs)
        {
            return !lhs.Equals(rhs);
        }

        public bool Equals(Rect other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        }

        public override bool Equals(object other)
        {
            return other is Rect && Equals((Rect)other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, width, height);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
