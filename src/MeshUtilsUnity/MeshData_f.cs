/*
 * Holds a mesh's vertex, normal, uv, colour and triangle arrays as plain fields, so they can be
 * edited apart from a Unity Mesh. An instance can be filled from a Mesh or deep-copied from
 * another instance, and it can be written back to a new or existing Mesh.
 */
using UnityEngine;

namespace MeshUtilsUnity
{
    public class MeshData_f
    {
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uv;
        public Color[] colors;
        public int[] triangles;

        public MeshData_f()
        {
        }

        public MeshData_f(Mesh m)
        {
            vertices = m.vertices;
            normals = m.normals;
            uv = m.uv;
            colors = m.colors;
            triangles = m.triangles;
        }

        /// <summary>
        /// Each array is cloned, so edits to the copy leave the source's arrays untouched; every
        /// array in md must be non-null, or Clone throws.
        /// </summary>
        public MeshData_f(MeshData_f md)
        {
            vertices = (Vector3[]) md.vertices.Clone();
            normals = (Vector3[]) md.normals.Clone();
            uv = (Vector2[]) md.uv.Clone();
            colors = (Color[]) md.colors.Clone();
            triangles = (int[]) md.triangles.Clone();
        }


        public Mesh ToMesh()
        {
            return new Mesh
            {
                vertices = vertices,
                normals = normals,
                uv = uv,
                colors = colors,
                triangles = triangles
            };
        }

        public void ToMesh(Mesh m)
        {
            // Vertices are assigned before triangles so the new triangle indices are checked
            // against the new vertex count.
            m.vertices = vertices;
            m.normals = normals;
            m.uv = uv;
            m.colors = colors;
            m.triangles = triangles;
        }
    }
}
