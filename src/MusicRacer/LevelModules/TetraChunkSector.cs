/*
 * Builds the terrain chunk for one grid cell, identified by Key. Init pops a chunk object from the
 * pool and displaces the template's heights on a lowest-priority background task through the
 * grid's generator. It then adds the object work to the grid's SectorsQueue as an action. A pooled
 * object gets only new vertices and normals. Without one, a new object is instantiated with its
 * own mesh and material. CanBeDestroyed stays false until that queued action has run;
 * DestroySector waits for the task and returns the object to the pool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Grids;
using MeshUtilsUnity;
using MathUtilsUnity;
using FeedbackSystem;

namespace MusicRacer.LevelModules
{
    public class TetraChunkSector : ISector2d
    {
        private ObjectPool<TetraChunkGo> pool;
        /// <summary>
        /// Shared template that is only read here; the r and b channels of its colours hold
        /// per-vertex sample coordinates for Displace.
        /// </summary>
        MeshData_f template;
        Vector3 offset;

        TetraChunkGo tetraChunk;

        private Task meshTask;

        private TetraChunkSector()
        {
        }

        public TetraChunkSector(ObjectPool<TetraChunkGo> pool, MeshData_f template, TetraGrid grid)
        {
            this.pool = pool;
            this.template = template;
            TetraGrid_module = grid;
            // The grid offset is copied once, at construction.
            offset = grid.offset;
        }

        public void Init()
        {
            CanBeDestroyed = false;
            // A null from Pop selects the branch that builds a new object instead of reusing one.
            tetraChunk = pool.Pop();

            meshTask = Task.Factory.StartNew(() =>
            {
                if (tetraChunk == null)
                {
                    MeshData_f md = CreateMesh();
                    TetraGrid_module.SectorsQueue.Add(() => { CreateGoFromMesh(md); });
                }
                else
                {
                    // Only y is replaced by Displace, so x and z keep the template values, and the
                    // clone keeps the shared template unchanged.
                    Vector3[] vertices_f = (Vector3[]) template.vertices.Clone();
                    Displace(vertices_f);

                    Vector3[] normals = new Vector3[vertices_f.Length];
                    // Normals use the template's triangles, while CreateGoFromPool keeps the
                    // pooled mesh's own triangles, so the two must match.
                    MeshHelper_f.CalculateNormals(vertices_f, template.triangles, normals);

                    TetraGrid_module.SectorsQueue.Add(() => { CreateGoFromPool(vertices_f, normals); });
                }
            }, Task.Factory.CancellationToken, TaskCreationOptions.None, PriorityScheduler.Lowest);
        }

        public void DestroySector()
        {
            // Waiting keeps the background task from still displacing vertices when the chunk goes
            // back to the pool.
            meshTask.Wait();
            if (tetraChunk != null)
            {
                pool.Push(tetraChunk);
            }
        }


        private MeshData_f CreateMesh()
        {
            var md = new MeshData_f(template);
            Displace(md.vertices);
            MeshHelper_f.CalculateNormals(md.vertices, md.triangles, md.normals);
            return md;
        }

        private void Displace(Vector3[] outVertices)
        {
            for (int i = 0; i < template.vertices.Length; i++)
            {
                // Vertices at or below -0.01 count as bottom vertices and take bottomVertexHei;
                // the rest sample the generator at the colour-based and position-based coordinates
                // offset by Key.
                if (template.vertices[i].y > -0.01f)
                {
                    float x = template.colors[i].r + Key.x;
                    float z = template.colors[i].b + Key.y;
                    float xx = template.vertices[i].x + Key.x;
                    float zz = template.vertices[i].z + Key.y;
                    outVertices[i].y = TetraGrid_module.Generator.GetHei(x, z, xx, zz);
                }
                else
                {
                    outVertices[i].y = TetraGrid_module.bottomVertexHei;
                }
            }
        }

        private void CreateGoFromMesh(MeshData_f md)
        {
            tetraChunk = GameObject.Instantiate(TetraGrid_module.TetraChunkGoPrefab);
            tetraChunk.name = "TetraChunkGo";
            tetraChunk.Coords = TetraGrid_module.Coords;
            tetraChunk.PosInCoords = new Vector3d(Key.x, offset.y, Key.y);

            tetraChunk.Mf.mesh = md.ToMesh();
            tetraChunk.Mf.mesh.MarkDynamic();

            Bounds bounds = tetraChunk.Mf.mesh.bounds;
            // Extents grow by a million units both up and down, so culling never rejects the chunk
            // because of its height.
            bounds.extents += Vector3.up * 1000000f;
            tetraChunk.Mf.mesh.bounds = bounds;

            // The chunk gets its own material copy, so the fade values set below apply to it
            // alone.
            tetraChunk.Mr.material = new Material(tetraChunk.Mr.sharedMaterial);
            tetraChunk.Mr.material.SetFloat("_FadeRadius0", TetraGrid_module.fadeRadius0);
            tetraChunk.Mr.material.SetFloat("_FadeRadius1", TetraGrid_module.fadeRadius1);
            tetraChunk.Mr.material.SetFloat("_FadeHeight", TetraGrid_module.fadeHeight);

            tetraChunk.Sector = this;

            tetraChunk.UpdateMaterial();
            // Only now is the object fully set up, so the sector may be destroyed.
            CanBeDestroyed = true;
        }

        private void CreateGoFromPool(Vector3[] vertices, Vector3[] normals)
        {
            // The pooled mesh is reused; its triangles, uv and colours are left as they were.
            Mesh m = tetraChunk.Mf.mesh;
            m.vertices = vertices;
            m.normals = normals;

            Bounds bounds = tetraChunk.Mf.mesh.bounds;
            bounds.extents += Vector3.up * 1000000f;
            tetraChunk.Mf.mesh.bounds = bounds;

            tetraChunk.PosInCoords = new Vector3d(Key.x, offset.y, Key.y);

            tetraChunk.Mr.material.SetFloat("_FadeRadius0", TetraGrid_module.fadeRadius0);
            tetraChunk.Mr.material.SetFloat("_FadeRadius1", TetraGrid_module.fadeRadius1);
            tetraChunk.Mr.material.SetFloat("_FadeHeight", TetraGrid_module.fadeHeight);
            tetraChunk.Sector = this;

            tetraChunk.UpdateMaterial();
            CanBeDestroyed = true;
        }

        public Vector2 Key { get; set; }
        public float LastAliveTime { get; set; }
        public LinkedListNode<ISector2d> Node { get; set; }
        public bool CanBeDestroyed { get; set; }
        public TetraGrid TetraGrid_module { get; private set; }
    }
}
