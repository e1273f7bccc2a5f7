using MathUtilsUnity;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    /// <summary>Builds the mesh of one track segment from the spline's points and frames.</summary>
    public interface ITrackMeshCreator
    {
        Mesh CreateMesh(Vector3d[] points, Vector3d[] normals, Vector3d[] tangents, int startIndex, int endIndex, bool calculateBounds = true, bool calculateNormals = true);
    }
}
