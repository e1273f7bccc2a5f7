/*
 * Adjusts the default generator's terrain heights so the ground follows a spline path. Heights are
 * raised by half the path's height above its minimum and capped below nearby path points. Past a
 * cutoff near the outro, they drop far down. The path arrays are read when the grid module is
 * assigned, which must happen before GetHei is called.
 */
using UnityEngine;
using MathUtilsUnity;

namespace MusicRacer.LevelModules
{
    public class TetraChunkPathCorrectedGenerator : TetraChunkDefaultGenerator
    {
        public OffsettedSplineBuilder pointsCreator;
        public double deadLineOffset;

        public float xThreshold = 8, yThreshold = 2;

        private Vector3d[] points;
        private int[] points_index_z;

        public override TetraGrid TetraGrid_module
        {
            get => base.TetraGrid_module;

            set
            {
                base.TetraGrid_module = value;
                points = pointsCreator.Points;
                points_index_z = pointsCreator.Points_index_z;
            }
        }

        public override float GetHei(float x, float z, float xx, float zz)
        {
            double res = base.GetHei(x, z, xx, zz);
            // z is truncated and clamped into the index table, e.g. z = -3 gives entry 0 and a z
            // past the end gives the last entry.
            int i = Mathf.Clamp((int) z, 0, points_index_z.Length - 1);

            if (points_index_z[i] == 0)
            {
                return 0;
            }

            // The cutoff is the z of the first outro point minus deadLineOffset, compared by its
            // integer part.
            double deadLine = points[points.Length - pointsCreator.outroLen].z - deadLineOffset;
            if (z < (int) deadLine)
            {
                int pathIndex = Mathf.Clamp(points_index_z[i], 0, points.Length - 1);

                res += (points[pathIndex].y - pointsCreator.minHeight) * 0.5f;
                // The 11 path points around the mapped index are checked; each within xThreshold
                // on x caps the height yThreshold below it, e.g. a point at y 10 with yThreshold 2
                // limits res to 8.
                for (int offset = -5; offset <= 5; offset ++)
                {
                    int neighbour = Mathf.Clamp(points_index_z[i] + offset, 0, points.Length - 1);
                    if (Mathd.Abs(points[neighbour].x - x) < xThreshold)
                    {
                        res = Mathd.Min(res, points[neighbour].y - yThreshold);
                    }
                }
            }
            else
            {
                // Vertices past the cutoff are pushed far below the level.
                res = -100000;
            }

            return (float)res;
        }
    }
}
