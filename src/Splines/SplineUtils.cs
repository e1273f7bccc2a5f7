using System;
using MathUtilsUnity;

namespace Splines
{
    public static class SplineUtils
    {
        /// <summary>
        /// The knot time after prevTime for the centripetal parametrisation: the square root of the
        /// distance between the two points.
        /// </summary>
        public static double GetCatmulRomTime(double prevTime, ref Vector3d p0, ref Vector3d p1)
        {
            return prevTime + Math.Sqrt((p1 - p0).Magnitude);
        }

        /// <summary>
        /// Centripetal Catmull-Rom through all the points with their knot times; t in [0, 1] spans the
        /// whole array and is clamped. The end segments repeat their end point.
        /// </summary>
        public static Vector3d GetCatmulRomSmooth(double t, Vector3d[] points, double[] times)
        {
            int n = points.Length;
            if (n == 1) return points[0];
            t = Math.Max(0, Math.Min(1, t));
            double time = times[0] + t * (times[n - 1] - times[0]);
            int i = Array.BinarySearch(times, time);
            if (i < 0) i = ~i - 1;
            i = Math.Max(0, Math.Min(i, n - 2));

            Vector3d p1 = points[i], p2 = points[i + 1];
            double t1 = times[i], t2 = times[i + 1];
            if (t2 - t1 < 1e-12) return p1;
            Vector3d p0 = i > 0 ? points[i - 1] : p1;
            Vector3d p3 = i + 2 < n ? points[i + 2] : p2;
            double t0 = i > 0 ? times[i - 1] : t1 - (t2 - t1);
            double t3 = i + 2 < n ? times[i + 2] : t2 + (t2 - t1);

            Vector3d a1 = Mix(p0, p1, t0, t1, time);
            Vector3d a2 = Mix(p1, p2, t1, t2, time);
            Vector3d a3 = Mix(p2, p3, t2, t3, time);
            Vector3d b1 = Mix(a1, a2, t0, t2, time);
            Vector3d b2 = Mix(a2, a3, t1, t3, time);
            return Mix(b1, b2, t1, t2, time);
        }

        static Vector3d Mix(Vector3d a, Vector3d b, double ta, double tb, double t)
        {
            if (tb - ta < 1e-12) return a;
            return a * ((tb - t) / (tb - ta)) + b * ((t - ta) / (tb - ta));
        }

        /// <summary>
        /// A point of the smooth curve through the array, t in [0, 1] over the whole array: uniform
        /// cubic interpolation (Catmull-Rom with uniform knots) between neighbouring points.
        /// </summary>
        public static Vector3d GetCubicSmooth(Vector3d[] points, double t)
        {
            int n = points.Length;
            if (n == 1) return points[0];
            t = Math.Max(0, Math.Min(1, t)) * (n - 1);
            int i = Math.Min((int)Math.Floor(t), n - 2);
            double u = t - i;
            Vector3d p0 = points[Math.Max(i - 1, 0)], p1 = points[i], p2 = points[i + 1], p3 = points[Math.Min(i + 2, n - 1)];
            double u2 = u * u, u3 = u2 * u;
            return (p1 * 2.0 + (p2 - p0) * u + (p0 * 2.0 - p1 * 5.0 + p2 * 4.0 - p3) * u2 + (p1 * 3.0 - p0 - p2 * 3.0 + p3) * u3) * 0.5;
        }
    }
}
