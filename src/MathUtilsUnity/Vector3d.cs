/*
 * Supplies double-precision vector and quaternion arithmetic alongside Unity's float types, plus
 * double forms of a few Mathf helpers and an x-z projection of Vector3. Vector3d converts
 * implicitly both ways with Vector3, so values can flow into engine APIs, losing precision on the
 * way to float.
 */
using System;
using UnityEngine;

namespace MathUtilsUnity
{
    /// <summary>
    /// Double-precision vector for positions along long tracks, where float loses precision.
    /// Converts implicitly to and from Vector3.
    /// </summary>
    [Serializable]
    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3d zero { get { return new Vector3d(0, 0, 0); } }
        public static Vector3d up { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d forward { get { return new Vector3d(0, 0, 1); } }
        public static Vector3d right { get { return new Vector3d(1, 0, 0); } }

        public double Magnitude { get { return Math.Sqrt(x * x + y * y + z * z); } }

        /// <summary>Zero for a zero vector.</summary>
        public Vector3d Normalized
        {
            get
            {
                double m = Magnitude;
                // Magnitudes at or below 1e-12 count as zero, so near-zero vectors also come back
                // as zero instead of being divided by a tiny number.
                return m > 1e-12 ? this / m : zero;
            }
        }

        public void Set(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3d Scale(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector3d Lerp(Vector3d a, Vector3d b, double t)
        {
            // t is clamped to [0, 1], so Lerp(a, b, 1.5) returns b and never extrapolates.
            t = Math.Max(0, Math.Min(1, t));
            return a + (b - a) * t;
        }

        public static Vector3d Floor(Vector3d v)
        {
            return new Vector3d(Math.Floor(v.x), Math.Floor(v.y), Math.Floor(v.z));
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.x, -a.y, -a.z); }
        public static Vector3d operator *(Vector3d a, double d) { return new Vector3d(a.x * d, a.y * d, a.z * d); }
        /// <summary>
        /// The float factor widens to double before multiplying, so results match the double
        /// overload.
        /// </summary>
        public static Vector3d operator *(Vector3d a, float d) { return new Vector3d(a.x * d, a.y * d, a.z * d); }
        public static Vector3d operator *(Vector3d a, Vector3d b) { return Scale(a, b); }
        public static Vector3d operator /(Vector3d a, double d) { return new Vector3d(a.x / d, a.y / d, a.z / d); }
        public static Vector3d operator /(Vector3d a, float d) { return new Vector3d(a.x / d, a.y / d, a.z / d); }

        public static Vector3d operator *(Quaternion q, Vector3d v)
        {
            // The rotation runs in single precision: v is narrowed to Vector3, rotated by Unity's
            // Quaternion, and widened back.
            return (Vector3d)(q * (Vector3)v);
        }

        /// <summary>
        /// This conversion is implicit, so any Vector3d passed where a Vector3 is expected silently
        /// drops to float precision.
        /// </summary>
        public static implicit operator Vector3(Vector3d v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }
        public static implicit operator Vector3d(Vector3 v) { return new Vector3d(v.x, v.y, v.z); }

        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    /// <summary>Double-precision rotation; angles are in radians.</summary>
    public struct QuaternionD
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public QuaternionD(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static QuaternionD AngleAxis(double angle, Vector3d axis)
        {
            // The axis is normalised here, so callers may pass any nonzero length. For example,
            // angle π about (0, 2, 0) gives about (0, 1, 0, 0).
            Vector3d n = axis.Normalized;
            double s = Math.Sin(angle * 0.5);
            return new QuaternionD(n.x * s, n.y * s, n.z * s, Math.Cos(angle * 0.5));
        }

        public static Vector3d operator *(QuaternionD q, Vector3d v)
        {
            // v' = v + 2w (u x v) + 2 u x (u x v), with u the vector part.
            Vector3d u = new Vector3d(q.x, q.y, q.z);
            // The expansion is a pure rotation only for a unit-length q, such as AngleAxis builds
            // from a nonzero axis.
            Vector3d t = Vector3d.Cross(u, v) * 2.0;
            return v + t * q.w + Vector3d.Cross(u, t);
        }
    }

    /// <summary>The double versions of the Mathf members that the game calls.</summary>
    public static class Mathd
    {
        /// <summary>
        /// Multiply degrees by this before calling AngleAxis, which takes radians.
        /// </summary>
        public const double Deg2Rad = Math.PI / 180.0;

        public static double Abs(double v) { return Math.Abs(v); }
        public static double Min(double a, double b) { return Math.Min(a, b); }
        public static double Max(double a, double b) { return Math.Max(a, b); }
        /// <summary>
        /// The cast truncates toward zero after the ceiling, so 2.1 gives 3 and -2.9 gives -2.
        /// </summary>
        public static int CeilToInt(double v) { return (int)Math.Ceiling(v); }

        public static double PingPong(double t, double length)
        {
            // r is t wrapped into [0, 2·length), also for negative t. With length 3: t = 7 gives r
            // = 1 and result 1; t = 4 gives r = 4 and result 2; t = -1 gives r = 5 and result 1.
            double r = t - Math.Floor(t / (length * 2)) * length * 2;
            return length - Math.Abs(r - length);
        }
    }

    public static class Vector3Ext
    {
        /// <summary>
        /// Drops y and keeps x and z, the shape Grid2d reads with z in the y slot.
        /// </summary>
        public static Vector2 Get_xz(this Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }
    }
}
