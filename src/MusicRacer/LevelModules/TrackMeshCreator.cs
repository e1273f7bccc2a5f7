/*
 * Builds a mesh for one stretch of the track by sweeping a 2D profile along the given points,
 * using each point's tangent as the profile's x axis and its normal as y. Vertex positions are
 * relative to points[startIndex], the point TrackSegmentCreator places the segment at.
 */
using MathUtilsUnity;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    /// <summary>
    /// Attached to mesh object, creates mesh from pipline with profile.
    /// </summary>
    public class TrackMeshCreator : MonoBehaviour, ITrackMeshCreator
    {
        public Transform[] contourGizmo;
        public Vector2[] contour;
        public float[] uv_x;

        public Mesh CreateMesh(Vector3d[] points, Vector3d[] normals, Vector3d[] tangents, int startIndex, int endIndex, bool calculateBounds = true, bool calculateNormals = true)
        {
            Mesh mesh = new Mesh();
            // With one point (endIndex equal to startIndex) the segment has no triangles.
            var pointCount = endIndex - startIndex + 1;
            Vector3[] verts = new Vector3[contour.Length * pointCount];
            Vector2[] uvs = new Vector2[verts.Length];
            int[] triangles = new int[(contour.Length - 1) * 2 * 3 * pointCount];
            int vertInd = 0;
            for (int i = startIndex; i <= endIndex; i++)
            {
                // UV y runs from 0 to 1 over the segment: startIndex 10 and endIndex 14 give 5
                // points, and point 12 gets 2/4 = 0.5; Max keeps a single point from dividing by
                // zero.
                float curvPos = (float)(i - startIndex) / Mathf.Max(pointCount - 1, 1);
                for (int j = 0; j < contour.Length; j++)
                {
                    // Subtracting the start point in double before the float cast keeps vertex
                    // coordinates small.
                    verts[vertInd] = (Vector3)(points[i] + tangents[i] * contour[j].x + normals[i] * contour[j].y - points[startIndex]);
                    // uv_x needs at least contour.Length entries.
                    uvs[vertInd].x = uv_x[j];
                    uvs[vertInd].y = curvPos;
                    vertInd++;
                }
            }
            int triInd = 0;
            vertInd = 0;
            for (int i = startIndex; i < endIndex; i++)
            {
                for (int j = 0; j < contour.Length - 1; j++)
                {
                    // Each pair of neighbouring contour vertices and the matching pair on the next
                    // ring form a quad of two triangles.
                    triangles[triInd] = vertInd;
                    triangles[triInd + 1] = vertInd + contour.Length;
                    triangles[triInd + 2] = vertInd + contour.Length + 1;
                    triangles[triInd + 3] = vertInd;
                    triangles[triInd + 4] = vertInd + contour.Length + 1;
                    triangles[triInd + 5] = vertInd + 1;
                    triInd += 6;
                    vertInd++;
                }
                // Skips the ring's last vertex, which has no j + 1 neighbour, so the profile is
                // not closed back to its first vertex.
                vertInd++;
            }
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            if (calculateBounds)
                mesh.RecalculateBounds();
            if (calculateNormals)
                mesh.RecalculateNormals();

            return mesh;
        }

        private void Awake()
        {
            // When transforms are set in the inspector, their local x and y replace contour.
            if (contourGizmo != null && contourGizmo.Length > 0)
            {
                contour = new Vector2[contourGizmo.Length];
                for (int i = 0; i < contourGizmo.Length; i++)
                    contour[i] = new Vector2(contourGizmo[i].localPosition.x, contourGizmo[i].localPosition.y);
            }
        }
    }
}
