/*
 * Builds a track spline from audio amplitudes and answers point and frame queries on it.
 * GeneratePoints turns amplitudes into speeds, integrates bent and raised steps into control
 * points, and stretches the last outroLen points. It then caches Catmull-Rom times, derives frame
 * vectors, builds a z-to-index lookup and samples a denser point list with its own frames. The
 * getters evaluate the curve at a fraction t of its whole length using the cached times, so
 * GeneratePoints must run first.
 */
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

using MathUtilsUnity;
using Splines;

namespace MusicRacer.LevelModules
{
    public class FreeSplineBuilder : MonoBehaviour, ISplineBuilder
    {
        #region ISplineBuilder implementation
        public Vector3d[] Points { get; private set; }
        public Vector3d[] Normals { get; private set; }
        public Vector3d[] Tangents { get; private set; }
        public Vector3d[] Bitangents { get; private set; }
        /// <summary>
        /// Denser samples of the same curve: smoothIters per control segment plus the end point,
        /// each with frame vectors in the lists below.
        /// </summary>
        public List<Vector3d> Points_hires { get; private set; }
        public List<Vector3d> Normals_hires { get; private set; }
        public List<Vector3d> Tangents_hires { get; private set; }
        public List<Vector3d> Bitangents_hires { get; private set; }
        /// <summary>
        /// For each whole z from 0 to the last point's z, the index of a control point at that z.
        /// </summary>
        public int[] Points_index_z { get; private set; }
        #endregion
        /// <summary>
        /// Samples per control segment; the inner loop runs while j &lt; smoothIters, so a fraction
        /// rounds up, e.g. 1.5 gives 2 samples spaced by two thirds of the segment.
        /// </summary>
        public double smoothIters = 1; //иттерации для плавности
        public float maxHeight = 150f;
        public float twistStep;

        /// <summary>
        /// Amplitudes per control point; with 2, 1000 amplitudes give 500 points, and any remainder
        /// is dropped.
        /// </summary>
        public int downscale = 2; //сокращает в два раза количество точек
        public float frequency = 0.005f;
        public float amplitude = 20f;

        public AnimationCurve outroCurve; 

        public float minSpeed = 0.1f;
        public float speedCoeff = 12f;

        public Vector3d biScale;
        public AnimationCurve biDrop;

        public int outroLen = 100;
        public float outroCoeff = 1f;

        /// <summary>
        /// Hash of the amplitudes given to GeneratePoints, used as the noise seed and returned by
        /// GetSeed.
        /// </summary>
        private int seed;

        /// <summary>
        /// Catmull-Rom parameter per control point, filled by CalculateTimes and read by every
        /// curve evaluation.
        /// </summary>
        private double[] times;

        /// <summary>
        /// Needs at least two points and Points.Length &gt; outroLen: the outro reads Points[outro
        /// - 1], and the frame arrays copy their second-to-last entry.
        /// </summary>
        public void GeneratePoints(float[] amplitudes)//генерирует точки по амплитуде, задает скорости и вообще, основной метод для генерации дорожки
        {
            Points = new Vector3d[amplitudes.Length / downscale];
            Bitangents = new Vector3d[Points.Length];
            Normals = new Vector3d[Points.Length];

            float[] speeds = new float[Points.Length];

            seed = ArrayUtils.GetHash(amplitudes);//сид для шума, используется хэш амплитуд

            FastNoiseF noise = new FastNoiseF(seed);
            noise.SetFractalOctaves(2);
            noise.SetInterp(FastNoiseF.Interp.Quintic);

            float maxAmplitude = Mathf.Max(amplitudes);//максимальная амплитуда

            for (int i = 0; i < speeds.Length; i++)
            {
                // Reads every downscale-th amplitude; e.g. 0.02 over a max of 0.4 gives 0.05,
                // raised to minSpeed 0.1, then × speedCoeff 12 gives speed 1.2.
                float pseudoAmpl = amplitudes[i * downscale] / maxAmplitude;//амплитуда в точке
                speeds[i] = Mathf.Clamp(pseudoAmpl, minSpeed, 1f);//обрезает, так как in может превосходить max при попадании значения < min
                speeds[i] *= speedCoeff;//множитель
            }

            double current_z = 0;//накапливатель

            for (int i = 1; i < Points.Length; i++)//генерит позицию трека
            {
                // Noise is read by distance travelled, not by index, so the sideways bend follows
                // track length.
                float xOffset = noise.GetPerlinFractal(0f, (float)(current_z * frequency)) * amplitude;//генерация x смещения - на проседание трека
                // Rise from the raw amplitude just before this one; e.g. 0.30 then 0.32 with
                // maxHeight 150 gives yOffset 3.
                float yOffset = (amplitudes[i * downscale] - amplitudes[(i * downscale) - 1]) * maxHeight;//высота - смещение выше в зависимости от изменения амплитуды для каждой из равномерно распределенных точек
                Vector3d delta = new Vector3d(xOffset, yOffset, 1f);
                // z is 1 before normalizing, so every step has a forward part, and its length
                // becomes the point's speed whatever the bend and rise.
                delta = delta.Normalized * speeds[i];//позиции - из нормированной дельты и скорости
                // biScale then stretches each axis, so step lengths no longer equal the speeds;
                // current_z grows by the scaled length.
                delta = Vector3d.Scale(delta, biScale);//масштабирование трека перед окончательной точкой

                Points[i] = Points[i - 1] + delta;  //заполнение точек - интеграл от скоростей
                current_z += delta.Magnitude;//положение по оси z - пройденное расстояние
            }

            // The last outroLen points are laid along the last regular step, keeping its
            // direction, with distance grown by outroCurve.
            int outro = Points.Length - outroLen;
            Vector3d out_delta = Points[outro] - Points[outro - 1];
            for (int i = outro + 1; i < Points.Length; i++)
            {
                float t = (float)(i- outro) / outroLen;
                // Example: with outroLen 100, point outro + 50 has t = 0.5 and lies 50 steps out,
                // times 1 + curve(0.5) × outroCoeff; t stays below 1.
                Points[i] = Points[outro] + out_delta * (i - outro) * (1 + outroCurve.Evaluate(t) * outroCoeff);
            }

            // Times depend on the final control points, so they are computed after the outro moves
            // them and before any sampling below.
            CalculateTimes();//кэшируем значения

            for (int i = 0; i < Bitangents.Length - 1; i++)// Bitangents
            {
                // The unit direction to the next point; the last entry copies the one before, as
                // it has no next point.
                Bitangents[i] = (Points[i + 1] - Points[i]).Normalized; //в качестве производной берется направление к следующей точке!!!
            }
            Bitangents[Bitangents.Length - 1] = Bitangents[Bitangents.Length - 2];

            for (int i = 0; i < Normals.Length - 1; i++)//Normals
            {
                // The twist angle is bitangent.x × twistStep, so the road rolls more where the
                // track heads sideways and not at all on a straight z run.
                QuaternionD rot = QuaternionD.AngleAxis(Bitangents[i].x * twistStep * Mathd.Deg2Rad, Bitangents[i]);//закручивает нормали

                // Crossing with world right gives a vector perpendicular to the bitangent; it is
                // zero when the bitangent lies along x.
                Normals[i] = (rot * (Vector3d.Cross(Bitangents[i], Vector3d.right)).Normalized);//вычисляем нормаль - перпендикуляр к биномали, умножаем на кватернион, чтобы закрутить
            }
            Normals[Normals.Length - 1] = Normals[Normals.Length - 2];

            Tangents = new Vector3d[Points.Length];
            for (int i = 0; i < Tangents.Length; i++)
            {
                // The tangent completes each frame as the negated cross of bitangent and normal;
                // the copied last normal keeps every index defined.
                Tangents[i] = -(Vector3d.Cross(Bitangents[i], Normals[i])).Normalized;
            }

            // Every point's z must lie between 0 and the last point's z, since each is used as an
            // index into this array.
            Points_index_z = new int[(int)Points[Points.Length - 1].z + 1];
            for (int i = 0; i < Points_index_z.Length; i++) { Points_index_z[i] = -1; }//инициализация отрицательных чисел в массиве для семплирования
            for (int i = 0; i < Points.Length; i++)
            {
                int z = (int)Points[i].z;
                // When several points share a whole z, the lowest one (smallest y) is kept.
                if (Points_index_z[z] == -1)
                {
                    Points_index_z[z] = i;
                }
                else
                {
                    if (Points[i].y < Points[Points_index_z[z]].y)
                    {
                        Points_index_z[z] = i;
                    }
                }
            }
            // Slot 0 is forced to the first point, so the fill below always has an index to copy.
            Points_index_z[0] = 0;
            // Empty slots take the previous slot's index; e.g. [0, -1, -1, 7] becomes [0, 0, 0,
            // 7].
            for (int i = 1; i < Points_index_z.Length; i++) { if (Points_index_z[i] == -1) { Points_index_z[i] = Points_index_z[i - 1]; } }

            //добавление точек
            Points_hires = new List<Vector3d>();

            for (int i = 0; i < Points.Length - 1; i++)
            {
                // Each control segment spans an equal share of t: with 11 points, segment 3 runs
                // from 0.3 to 0.4.
                double t0 = (double)i / (Points.Length - 1);
                double t1 = ((double)(i + 1) / (Points.Length - 1));
                double dt = (t1 - t0) / smoothIters;

                for (int j = 0; j < smoothIters; j++)
                {
                    Vector3d point = SplineUtils.GetCatmulRomSmooth(t0, Points, times);
                    Points_hires.Add(point);

                    t0 += dt;
                }

            }
            // The curve's end closes the hires points, so the last sampled point has a following
            // one for its direction.
            Points_hires.Add(SplineUtils.GetCatmulRomSmooth(1, Points, times));
            
            // Hires bitangents are differences between neighboring samples, with the last copied;
            // normals and tangents follow the same rules as for the control points.
            Bitangents_hires = new List<Vector3d>(Points_hires.Count); 
            for (int i = 0; i < Points_hires.Count - 1; i++)
            {
                Bitangents_hires.Add((Points_hires[i + 1] - Points_hires[i]).Normalized);// direction to / dt!!!
            }
            Bitangents_hires.Add(Bitangents_hires[Bitangents_hires.Count - 1]);

            Normals_hires = new List<Vector3d>(Points_hires.Count);
            for (int i = 0; i < Points_hires.Count - 1; i++)
            {
                QuaternionD rot = QuaternionD.AngleAxis(Bitangents_hires[i].x * twistStep * Mathd.Deg2Rad, Bitangents_hires[i]);

                Normals_hires.Add((rot * (Vector3d.Cross(Bitangents_hires[i], Vector3d.right)).Normalized));
            }
            Normals_hires.Add(Normals_hires[Normals_hires.Count - 1]);

            Tangents_hires = new List<Vector3d>(Points_hires.Count);
            for (int i = 0; i < Points_hires.Count - 1; i++)
            {
                Tangents_hires.Add(-(Vector3d.Cross(Bitangents_hires[i], Normals_hires[i])).Normalized);
            }
            Tangents_hires.Add(Tangents_hires[Tangents_hires.Count - 1]);
        }

        /// <summary>
        /// t runs over the whole curve, as in the sampling above: 0 is the start and 1 the end.
        /// </summary>
        public Vector3d GetPoint(double t)
        {
            return SplineUtils.GetCatmulRomSmooth(t, Points, times);
        }
        /// <summary>
        /// Applies the same twist and cross-product rule as the cached Normals, but to a bitangent
        /// sampled at t.
        /// </summary>
        public Vector3d GetNormal(double t, double delta = 0.00001)
        {
            Vector3d bi = GetBitangent(t, delta);
            QuaternionD rot = QuaternionD.AngleAxis(bi.x * twistStep * Mathd.Deg2Rad, bi);//закручивает нормали
            return rot * (Vector3d.Cross(bi, Vector3d.right)).Normalized;
        }
        /// <summary>
        /// Costs four curve evaluations: two in GetBitangent and two more through GetNormal.
        /// </summary>
        public Vector3d GetTangent(double t, double delta = 0.00001)
        {
            Vector3d bi = GetBitangent(t, delta);
            Vector3d n = GetNormal(t, delta);
            return -Vector3d.Cross(bi, n).Normalized;
        }
        /// <summary>
        /// A forward difference: the unit direction from t to t + delta, so its length does not
        /// depend on delta.
        /// </summary>
        public Vector3d GetBitangent(double t, double delta = 0.00001)
        {
            return (GetPoint(t + delta) - GetPoint(t)).Normalized;
        }
        public int GetSeed()
        {
            return seed;
        }

        /// <summary>
        /// times[0] stays 0, and each next value adds one segment's spacing, found by
        /// GetCatmulRomTime from the previous time and the segment's two endpoints.
        /// </summary>
        private void CalculateTimes()
        {
            times = new double[this.Points.Length];
            for (int i = 1; i < this.times.Length; i++)
            {
                times[i] = SplineUtils.GetCatmulRomTime(this.times[i - 1], ref Points[i - 1], ref Points[i]);
            }
        }
    }
}
