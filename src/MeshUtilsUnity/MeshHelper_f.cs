using System.Collections.Generic;
using UnityEngine;

namespace MeshUtilsUnity
{
    /// <summary>
    /// Builds and transforms MeshData_f. The factories fill all five arrays. Nothing here calls the
    /// engine, so every member may run on worker threads.
    /// </summary>
    public static class MeshHelper_f
    {
        /// <summary>
        /// A triangular prism: the top face at y = 0 and the sides down to y = -1, on an equilateral
        /// footprint of side 1.04 (0.90 deep) centred on the origin, so that copies 0.52 apart with
        /// every other one turned 180° about Y tile a row. Faces have their own vertices.
        /// </summary>
        public static MeshData_f CreateTetra()
        {
            Vector3 a = new Vector3(-0.52f, 0f, -0.3f), b = new Vector3(0f, 0f, 0.6f), c = new Vector3(0.52f, 0f, -0.3f);
            Vector3 down = Vector3.down;
            var vertices = new List<Vector3> { a, b, c };
            var triangles = new List<int> { 0, 1, 2 };
            Vector3[] top = { a, b, c };
            for (int i = 0; i < 3; i++)
            {
                Vector3 p = top[i], q = top[(i + 1) % 3];
                int s = vertices.Count;
                vertices.AddRange(new[] { p, p + down, q + down, q });
                triangles.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
            }
            return Create(vertices.ToArray(), triangles.ToArray());
        }

        /// <summary>A unit quad in the XY plane, centred on the origin and facing -Z.</summary>
        public static MeshData_f CreateQuad()
        {
            var vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f) };
            var md = Create(vertices, new[] { 0, 1, 2, 0, 2, 3 });
            md.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
            return md;
        }

        /// <summary>
        /// A vertical band on a circle of the given radius around the Y axis, from angle 0 (on +Z)
        /// to angleRad, height high, in dens segments that share their edge vertices.
        /// </summary>
        public static MeshData_f CreateArc_shared(float radius, float height, float angleRad, int dens)
        {
            var vertices = new Vector3[(dens + 1) * 2];
            var uv = new Vector2[vertices.Length];
            var triangles = new int[dens * 6];
            for (int i = 0; i <= dens; i++)
            {
                float t = (float)i / dens, angle = t * angleRad;
                var p = new Vector3(Mathf.Sin(angle) * radius, 0f, Mathf.Cos(angle) * radius);
                vertices[i * 2] = p;
                vertices[i * 2 + 1] = p + Vector3.up * height;
                uv[i * 2] = new Vector2(t, 0f);
                uv[i * 2 + 1] = new Vector2(t, 1f);
                if (i == dens) break;
                int s = i * 2;
                triangles[i * 6] = s; triangles[i * 6 + 1] = s + 1; triangles[i * 6 + 2] = s + 3;
                triangles[i * 6 + 3] = s; triangles[i * 6 + 4] = s + 3; triangles[i * 6 + 5] = s + 2;
            }
            var md = Create(vertices, triangles);
            md.uv = uv;
            return md;
        }

        static MeshData_f Create(Vector3[] vertices, int[] triangles)
        {
            var md = new MeshData_f
            {
                vertices = vertices,
                triangles = triangles,
                normals = new Vector3[vertices.Length],
                uv = new Vector2[vertices.Length],
                colors = new Color[vertices.Length],
            };
            for (int i = 0; i < vertices.Length; i++)
            {
                md.uv[i] = new Vector2(vertices[i].x, vertices[i].z);
                md.colors[i] = Color.white;
            }
            CalculateNormals(md.vertices, md.triangles, md.normals);
            return md;
        }

        public static void Translate(MeshData_f md, Vector3 offset)
        {
            for (int i = 0; i < md.vertices.Length; i++) md.vertices[i] += offset;
        }

        public static void Scale(MeshData_f md, Vector3 scale)
        {
            for (int i = 0; i < md.vertices.Length; i++) md.vertices[i] = Vector3.Scale(md.vertices[i], scale);
            CalculateNormals(md.vertices, md.triangles, md.normals);
        }

        public static void Rotate(MeshData_f md, Quaternion rotation)
        {
            for (int i = 0; i < md.vertices.Length; i++) md.vertices[i] = rotation * md.vertices[i];
            for (int i = 0; i < md.normals.Length; i++) md.normals[i] = rotation * md.normals[i];
        }

        /// <summary>
        /// Joins the meshes into one. ends[i] is the exclusive end vertex index of meshes[i] in the
        /// result.
        /// </summary>
        public static MeshData_f Combine(IList<MeshData_f> meshes, out int[] ends)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uv = new List<Vector2>();
            var colors = new List<Color>();
            var triangles = new List<int>();
            ends = new int[meshes.Count];
            for (int m = 0; m < meshes.Count; m++)
            {
                int offset = vertices.Count;
                vertices.AddRange(meshes[m].vertices);
                normals.AddRange(meshes[m].normals);
                uv.AddRange(meshes[m].uv);
                colors.AddRange(meshes[m].colors);
                foreach (int t in meshes[m].triangles) triangles.Add(t + offset);
                ends[m] = vertices.Count;
            }
            return new MeshData_f
            {
                vertices = vertices.ToArray(),
                normals = normals.ToArray(),
                uv = uv.ToArray(),
                colors = colors.ToArray(),
                triangles = triangles.ToArray(),
            };
        }

        /// <summary>One mesh per triangle, each with its own three vertices.</summary>
        public static List<MeshData_f> DetachTriangles(MeshData_f md)
        {
            var result = new List<MeshData_f>();
            for (int t = 0; t < md.triangles.Length; t += 3)
            {
                var part = new MeshData_f
                {
                    vertices = new Vector3[3],
                    normals = new Vector3[3],
                    uv = new Vector2[3],
                    colors = new Color[3],
                    triangles = new[] { 0, 1, 2 },
                };
                for (int k = 0; k < 3; k++)
                {
                    int i = md.triangles[t + k];
                    part.vertices[k] = md.vertices[i];
                    part.normals[k] = md.normals != null && i < md.normals.Length ? md.normals[i] : Vector3.up;
                    part.uv[k] = md.uv != null && i < md.uv.Length ? md.uv[i] : Vector2.zero;
                    part.colors[k] = md.colors != null && i < md.colors.Length ? md.colors[i] : Color.white;
                }
                result.Add(part);
            }
            return result;
        }

        public static Bounds GetBounds(Vector3[] vertices)
        {
            if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted vertex normals of the triangles, written into outNormals.</summary>
        public static void CalculateNormals(Vector3[] vertices, int[] triangles, Vector3[] outNormals)
        {
            for (int i = 0; i < outNormals.Length; i++) outNormals[i] = Vector3.zero;
            for (int t = 0; t + 2 < triangles.Length; t += 3)
            {
                int a = triangles[t], b = triangles[t + 1], c = triangles[t + 2];
                Vector3 n = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                outNormals[a] += n;
                outNormals[b] += n;
                outNormals[c] += n;
            }
            for (int i = 0; i < outNormals.Length; i++) outNormals[i] = outNormals[i].normalized;
        }
    }
}
