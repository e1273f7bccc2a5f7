/*
 * Turns a per-step amplitude array into a 3D track curve with z forward, y height and x sideways.
 * Louder steps move further along z and sit lower, and seeded Perlin noise sways x. GeneratePoints
 * builds the coarse point and frame arrays, a z-to-index lookup and the Catmull-Rom knot times,
 * then samples the curve into the hires lists. GetPoint and the other Get methods read the same
 * Points and times, so they work only after GeneratePoints has run.
 */
using Splines;
using MathUtilsUnity;
using UnityEngine;
using System;
using System.Collections.Generic;
using MusicRacer;

namespace MusicRacer.LevelModules
{
    /// <summary>
    /// _ _ - - _ _ _ _ -_ _ _
    /// ==============================(_z)
    /// |
    /// (_x)
    /// /
    /// (_y)
    /// </summary>
    public class OffsettedSplineBuilder : MonoBehaviour, ISplineBuilder
    {
        public Vector3d[] Points { get; private set; }
        public Vector3d[] Normals { get; private set; }
        public Vector3d[] Tangents { get; private set; }
        public Vector3d[] Bitangents { get; private set; }
        public List<Vector3d> Points_hires { get; private set; }
        public List<Vector3d> Normals_hires { get; private set; }
        public List<Vector3d> Tangents_hires { get; private set; }
        public List<Vector3d> Bitangents_hires { get; private set; }
        public int[] Points_index_z { get; private set; }

        /// <summary>
        /// Hires samples taken per coarse interval; with 101 points and 4 here, Points_hires gets
        /// 100*4+1 = 401 entries.
        /// </summary>
        public double smoothIters = 1;
        public float maxHeight = 150;
        public int outroLen = 100;
        public float outroCoeff = 1;
        public float frequency = 0.005f;
        public float amplitude = 20;
        public double skewCoeff = 4;
        public float minHeight;
        public float minSpeed = 0.1f;
        public float speedCoeff = 12;
        public AnimationCurve outroCurve;
        public int octaves = 1;

        private int seed;
        /// <summary>
        /// Catmull-Rom knot times, one per point, built by CalculateTimes and used by every spline
        /// evaluation.
        /// </summary>
        private double[] times;

        public void GeneratePoints(float[] amplitudes)
        {
            // The noise seed is derived from the amplitude data rather than chosen at random.
            seed = ArrayUtils.GetHash(amplitudes);
            Points = new Vector3d[amplitudes.Length];
            // Requires Points.Length > outroLen >= 1, since the outro reads Points[outroStart -
            // 1].
            int outroStart = Points.Length - outroLen;
            FastNoiseF noise = new FastNoiseF(seed);
            noise.SetInterp(FastNoiseF.Interp.Quintic);
            noise.SetFractalOctaves(octaves);

            float max = Mathf.Max(amplitudes);
            float[] speeds = new float[Points.Length];
            for (int i = 0; i < speeds.Length; i++)
            {
                // Speed is the step's share of the loudest value, kept within [minSpeed, 1] and
                // scaled: with max 2, speedCoeff 12 and minSpeed 0.1, amplitude 1 gives 6, and
                // amplitude 0.1 gives 0.05, raised to 0.1, so 1.2.
                var coeff = amplitudes[i] / max;
                speeds[i] = Mathf.Clamp(coeff, minSpeed, 1);
                speeds[i] *= speedCoeff;
            }

            float z = 0;
            for (int i = 0; i < Points.Length; i++)
            {
                // Noise is sampled along z, so the sway follows distance travelled, not step
                // index.
                float x = noise.GetPerlinFractal(0, z * frequency) * amplitude;
                // Amplitude equal to max gives minHeight, and zero amplitude gives maxHeight.
                float y = (1 - amplitudes[i] / max) * (maxHeight - minHeight) + minHeight;
                Points[i].Set(x, y, z);
                z += speeds[i];
            }
            Points[Points.Length - 1] = Points[Points.Length - 2]; // fix last points
            // The outro runs straight along the last step before outroStart, stretched by
            // outroCurve: at i = outroStart + 10 with outroLen 100, t is 0.1 and the offset is dir
            // * 10 * (1 + outroCurve(0.1) * outroCoeff).
            Vector3d dir = Points[outroStart] - Points[outroStart - 1];
            for (int i = outroStart + 1; i < Points.Length; i++)
            {
                float t = (float)(i - outroStart) / outroLen;
                Points[i] = Points[outroStart] + dir * (i - outroStart) * (1 + outroCurve.Evaluate(t) * outroCoeff);
            }
            // Sized by the last point's whole z, read as the farthest z; each whole z maps to the
            // index of the lowest point whose z truncates to it.
            Points_index_z = new int[(int)Points[Points.Length - 1].z + 1];
            for (int i = 0; i < Points_index_z.Length; i++)
                Points_index_z[i] = -1;
            for (int i = 0; i < Points.Length; i++)
            {
                int pos = (int)Points[i].z;
                if (Points_index_z[pos] == -1)
                    Points_index_z[pos] = i;
                else
                {
                    if (Points[i].y < Points[Points_index_z[pos]].y) // buggy for particular curves
                        Points_index_z[pos] = i;
                }
            }
            Points_index_z[0] = 0; // fix first point
            // Whole z values that no point falls on take the previous entry's index, so every slot
            // holds a valid index.
            for (int i = 1; i < Points_index_z.Length; i++)
                if (Points_index_z[i] == -1)
                    Points_index_z[i] = Points_index_z[i - 1];

            // Knot times must exist before the hires sampling below evaluates the spline.
            CalculateTimes();

            Bitangents = new Vector3d[Points.Length];
            for (int i = 0; i < Bitangents.Length - 1; i++)
                Bitangents[i] = (Points[i + 1] - Points[i]).Normalized;
            Bitangents[Bitangents.Length - 1] = Bitangents[Bitangents.Length - 2];
            Normals = new Vector3d[Points.Length];
            for (int i = 0; i < Normals.Length; i++)
            {
                // The frame banks around the forward axis by x * skewCoeff degrees, so a sway of 5
                // with skewCoeff 4 tilts the normal by 20 degrees.
                var q = QuaternionD.AngleAxis(Points[i].x * skewCoeff * Mathd.Deg2Rad, Bitangents[i]);
                Normals[i] = q * Vector3d.Cross(Bitangents[i], Vector3d.right).Normalized;
            }
            Tangents = new Vector3d[Points.Length];
            for (int i = 0; i < Tangents.Length; i++)
            {
                Tangents[i] = -Vector3d.Cross(Bitangents[i], Normals[i]).Normalized;
            }

            // hires curve points:
            Points_hires = new List<Vector3d>();
            for (int i = 0; i < Points.Length - 1; i++)
            {
                // Interval i spans the global parameter from i/(Points.Length - 1) to
                // (i+1)/(Points.Length - 1), split into smoothIters equal steps.
                double t = (double)i / (Points.Length - 1);
                double delta = ((double)(i + 1) / (Points.Length - 1) - t) / smoothIters;
                for (int j = 0; j < smoothIters; j++)
                {
                    var p = SplineUtils.GetCatmulRomSmooth(t, Points, times);
                    Points_hires.Add(p);
                    t += delta;
                }
            }
            // The curve's end closes the hires points, so the last sampled point has a following
            // one for its direction.
            Points_hires.Add(SplineUtils.GetCatmulRomSmooth(1, Points, times));
            Bitangents_hires = new List<Vector3d>(Points_hires.Count);
            for (int i = 0; i < Points_hires.Count - 1; i++)
                Bitangents_hires.Add((Points_hires[i + 1] - Points_hires[i]).Normalized);
            // The last hires point has no successor, so it repeats the previous direction; normals
            // and tangents below end the same way.
            Bitangents_hires.Add(Bitangents_hires[Bitangents_hires.Count - 1]);
            Normals_hires = new List<Vector3d>(Points_hires.Count);
            for (int i = 0; i < Points_hires.Count - 1; i++)
            {
                var q = QuaternionD.AngleAxis(Points_hires[i].x * skewCoeff * Mathd.Deg2Rad, Bitangents_hires[i]);
                Normals_hires.Add(q * Vector3d.Cross(Bitangents_hires[i], Vector3d.right).Normalized);
            }
            Normals_hires.Add(Normals_hires[Normals_hires.Count - 1]);
            Tangents_hires = new List<Vector3d>(Points_hires.Count);
            for (int i = 0; i < Points_hires.Count - 1; i++)
            {
                Tangents_hires.Add(-Vector3d.Cross(Bitangents_hires[i], Normals_hires[i]).Normalized);
            }
            Tangents_hires.Add(Tangents_hires[Tangents_hires.Count - 1]);
        }

        public Vector3d GetPoint(double t)
        {
            return SplineUtils.GetCatmulRomSmooth(t, Points, times);
        }

        /// <summary>
        /// Gives the same banked frame as the Normals arrays, but at any t, with the forward
        /// direction taken by finite difference.
        /// </summary>
        public Vector3d GetNormal(double t, double delta = 1E-05)
        {
            var p = GetPoint(t);
            var bitan = GetBitangent(t, delta);
            var q = QuaternionD.AngleAxis(p.x * skewCoeff * Mathd.Deg2Rad, bitan);
            return q * Vector3d.Cross(bitan, Vector3d.right).Normalized;
        }

        public Vector3d GetTangent(double t, double delta = 1E-05)
        {
            var bitan = GetBitangent(t, delta);
            var normal = GetNormal(t, delta);
            return -Vector3d.Cross(bitan, normal).Normalized;
        }

        public Vector3d GetBitangent(double t, double delta = 1E-05)
        {
            // Forward difference over delta in spline parameter, not in distance.
            return (GetPoint(t + delta) - GetPoint(t)).Normalized;
        }

        public int GetSeed()
        {
            return seed;
        }

        private void CalculateTimes()
        {
            // times[0] stays 0 and each later knot builds on the previous one, so the times
            // accumulate along the points.
            times = new double[Points.Length];
            for (int i = 1; i < times.Length; i++)
                times[i] = SplineUtils.GetCatmulRomTime(times[i - 1], ref Points[i - 1], ref Points[i]);
        }
    }
}
