// Stand-in for the Unity engine: Quaternion, a rotation.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A rotation stored as a unit quaternion (x, y, z vector part, w scalar part). Euler angles
    /// are in degrees and follow Unity's order: z first, then x, then y.
    /// </summary>
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity
        {
            get { return new Quaternion(0f, 0f, 0f, 1f); }
        }

        /// <summary>The rotation as Euler angles in degrees, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get { return ToEulerDegrees(this); }
            set { this = Euler(value); }
        }

        /// <summary>Rotation of angle degrees around axis.</summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            double half = angle * Mathf.Deg2Rad * 0.5;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        /// <summary>Rotates z degrees around z, then x degrees around x, then y degrees around y.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion qx = AngleAxis(x, new Vector3(1f, 0f, 0f));
            Quaternion qy = AngleAxis(y, new Vector3(0f, 1f, 0f));
            Quaternion qz = AngleAxis(z, new Vector3(0f, 0f, 1f));
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        /// <summary>The opposite rotation.</summary>
        public static Quaternion Inverse(Quaternion q)
        {
            float norm = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (norm <= 0f)
            {
                return identity;
            }
            return new Quaternion(-q.x / norm, -q.y / norm, -q.z / norm, q.w / norm);
        }

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        /// <summary>Applies rhs first, then lhs.</summary>
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y - lhs.x * rhs.z + lhs.y * rhs.w + lhs.z * rhs.x,
                lhs.w * rhs.z + lhs.x * rhs.y - lhs.y * rhs.x + lhs.z * rhs.w,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        /// <summary>Rotates a point.</summary>
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // v' = v + 2w (q x v) + 2 q x (q x v), with q the vector part.
            Vector3 q = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = Vector3.Cross(q, point) * 2f;
            return point + t * rotation.w + Vector3.Cross(q, t);
        }

        /// <summary>True when both describe nearly the same rotation.</summary>
        public static bool operator ==(Quaternion a, Quaternion b)
        {
            return Math.Abs(Dot(a, b)) > 1f - 1e-6f;
        }

        public static bool operator !=(Quaternion a, Quaternion b)
        {
            return !(a == b);
        }

        public bool Equals(Quaternion other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        }

        public override bool Equals(object other)
        {
            return other is Quaternion && Equals((Quaternion)other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z, w);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }

        private static Quaternion Normalized(Quaternion q)
        {
            float length = (float)Math.Sqrt(Dot(q, q));
            if (length < 1e-8f)
            {
                return identity;
            }
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        private static Vector3 ToEulerDegrees(Quaternion q)
        {
            q = Normalized(q);
            // Entries of the rotation matrix R = Ry * Rx * Rz that the angles are read from.
            double m02 = 2.0 * (q.x * q.z + q.w * q.y);
            double m22 = 1.0 - 2.0 * (q.x * q.x + q.y * q.y);
            double m10 = 2.0 * (q.x * q.y + q.w * q.z);
            double m11 = 1.0 - 2.0 * (q.x * q.x + q.z * q.z);
            double m12 = 2.0 * (q.y * q.z - q.w * q.x);
            double sinX = Math.Clamp(-m12, -1.0, 1.0);
            double ax = Math.Asin(sinX);
            double ay;
            double az;
            if (Math.Abs(sinX) < 0.999999)
            {
                ay = Math.Atan2(m02, m22);
                az = Math.Atan2(m10, m11);
            }
            else
            {
                // Gimbal lock: y and z turn around the same axis, so all of it goes to y.
                double m00 = 1.0 - 2.0 * (q.y * q.y + q.z * q.z);
                double m20 = 2.0 * (q.x * q.z - q.w * q.y);
                ay = Math.Atan2(-m20, m00);
                az = 0.0;
            }
            return new Vector3(WrapDegrees(ax), WrapDegrees(ay), WrapDegrees(az));
        }

        private static float WrapDegrees(double radians)
        {
            double degrees = radians * (180.0 / Math.PI);
            degrees %= 360.0;
            if (degrees < 0.0)
            {
                degrees += 360.0;
            }
            float result = (float)degrees;
            return result >= 360f ? 0f : result;
        }
    }
}
