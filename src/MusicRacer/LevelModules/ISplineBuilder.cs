using System.Collections.Generic;
using MathUtilsUnity;

namespace MusicRacer.LevelModules
{
    /// <summary>
    /// Builds the track's spline from the track's amplitudes. The points and frames come in a
    /// coarse set and a high-resolution one; t in [0, 1] spans the whole spline.
    /// </summary>
    public interface ISplineBuilder
    {
        Vector3d[] Points { get; }
        Vector3d[] Normals { get; }
        Vector3d[] Tangents { get; }
        Vector3d[] Bitangents { get; }
        List<Vector3d> Points_hires { get; }
        List<Vector3d> Normals_hires { get; }
        List<Vector3d> Tangents_hires { get; }
        List<Vector3d> Bitangents_hires { get; }
        int[] Points_index_z { get; }

        void GeneratePoints(float[] amplitudes);
        Vector3d GetPoint(double t);
        Vector3d GetNormal(double t, double delta = 0.00001);
        Vector3d GetTangent(double t, double delta = 0.00001);
        Vector3d GetBitangent(double t, double delta = 0.00001);
        int GetSeed();
    }
}
