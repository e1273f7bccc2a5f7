/*
 * Builds one sector mesh of alternating tetrahedra and hands it to a Grid2d whose TetraChunkSector
 * cells share that mesh, an object pool and this module. Init must run before Update or
 * DestroyModule, because it creates the grid, pool, queue and generator link. On high or medium
 * quality, each frame centres the grid on the observer's x/z coordinate position so sectors update
 * around it. On about half the frames it also drains part of SectorsQueue. Vertex colours carry
 * each tetrahedron's centre in x/z for the sector material.
 */
using System;
using MusicRacer.Managers;
using SoundUtils;
using System.Collections.Generic;
using Grids;
using ActionTimelines;
using UnityEngine;
using MusicRacer.Logic;
using MathUtilsUnity;
using MeshUtilsUnity;
using CoordinatesAnchor;

namespace MusicRacer.LevelModules
{

    public class TetraGrid : MonoBehaviour
    {
        #region Fields and props

        public int gridSizeX;
        public int gridSizeZ;
        public Vector2 sectorSize;
        public float sectorLifetime;

        public Vector3 offset;


        public Vector2 sectorLocalSize;

        public int sectorDensX;
        public int sectorDensZ;
        public float height;
        public float bottomVertexHei;

        public float fadeRadius0;
        public float fadeRadius1;
        public float fadeHeight;

        [SerializeField]
        private TetraChunkGo tetraChunkGoPrefab;
        [SerializeField]
        private SpectrumFlow spectrumFlow;



        private MeshData_f sectorMesh;
        private Grid2d grid;
        private ObjectPool<TetraChunkGo> pool;
        private string currQuality;


        /// <summary>
        /// Set from outside every frame; only its x and z reach the grid.
        /// </summary>
        public Vector3d ObserverPositionInCoords { get; set; }

        public CoordsSystem Coords { get; set; }

        public ActionQueue SectorsQueue { get; private set; }

        public TetraChunkGo TetraChunkGoPrefab { get { return tetraChunkGoPrefab; } }

        public SpectrumFlow SpectrumFlowComponent { get { return spectrumFlow; } }

        public int Seed { get; set; }

        [SerializeField]
        private MonoBehaviour generatorComponent;
        private ITetraChunkGenerator generator;
        /// <summary>
        /// The setter pushes this module and the current Seed into the generator, so Seed must be
        /// set before assigning Generator, or the generator keeps the older seed.
        /// </summary>
        public ITetraChunkGenerator Generator
        {
            get { return generator; }
            set
            {
                generator = value;
                generator.TetraGrid_module = this;
                generator.Seed = Seed;
            }
        }

        #endregion



        #region Init

        public void Init()
        {
            // Quality is read once here; a later quality change does not affect Update.
            currQuality = QualityManager.CurrQuality;
            SectorsQueue = new ActionQueue(30, 1);

            if (Generator == null)
            {
                // Falls back to the serialized component, cast to the interface; a component that
                // does not implement it throws here.
                Generator = (ITetraChunkGenerator)generatorComponent;
            }

            MeshData_f sample0 = MeshHelper_f.CreateTetra();
            MeshData_f sample1 = MeshHelper_f.CreateTetra();
            // The second tetrahedron is turned 180° so neighbours alternate orientation when
            // tiled.
            MeshHelper_f.Rotate(sample1, Quaternion.AngleAxis(180, Vector3.up));

            sectorMesh = CreateSample(sample0, sample1, height, sectorDensX, sectorDensZ, sectorSize, sectorLocalSize);


            // The factory lambda reads the pool field each time it runs, not when the grid is
            // built.
            grid = new Grid2d(() => new TetraChunkSector(pool, sectorMesh, this), gridSizeX, gridSizeZ, sectorSize);
            grid.GridSizeX = gridSizeX;
            grid.SectorSize = sectorSize;
            grid.SectorLifetime = sectorLifetime;
            pool = new ObjectPool<TetraChunkGo>();
        }

        public void DestroyModule()
        {
            // Sectors are destroyed before the pool is cleared and the game object removed.
            grid.DestroySectors();
            pool.Clear();
            Destroy(this.gameObject);
        }

        #endregion




        void Update()
        {
            if (currQuality == "QualityHigh" || currQuality == "QualityMedium")
            {
                Vector2 observerPosition2d = new Vector2(
                    (float)ObserverPositionInCoords.x,
                    (float)ObserverPositionInCoords.z);

                // Half of the grid's world extent: 8 sectors of size 10 give 40 per axis.
                Vector2 sizeHalf = new Vector2(gridSizeX * sectorSize.x, gridSizeZ * sectorSize.y) * 0.5f;

                // Shifts the observer so the grid is centred on it: observer (100, 50) with a zero
                // offset gives (60, 10).
                Vector2 obsPosOffsetted = observerPosition2d - sizeHalf + offset.Get_xz();

                float time = Time.time;

                grid.UpdateSectors(obsPosOffsetted, time);


                // Random.Range with int bounds excludes the maximum, so this is 0 or 1 and the
                // queue advances on about half the frames.
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    SectorsQueue.UpdateActionQueue();
                }
            }
        }


        #region Mesh creation

        /// <summary>
        /// Tiles sectorDensX by sectorDensZ tetrahedra, fits the result to the sector size, then
        /// encodes each piece's centre in its vertex colours.
        /// </summary>
        private static MeshData_f CreateSample(MeshData_f sample0, MeshData_f sample1, float height, float sectorDensX, float sectorDensZ, Vector2 sectorSize, Vector2 sectorLocalSize)
        {
            MeshData_f sample0y = new MeshData_f(sample0);
            sample0y.colors = new Color[sample0y.vertices.Length];

            MeshData_f sample1y = new MeshData_f(sample1);
            sample1y.colors = new Color[sample1y.vertices.Length];


            // Vertices below -0.1 are the base; they are pushed down to -height. Both samples come
            // from CreateTetra, so they share a vertex count.
            for (int i = 0; i < sample0y.vertices.Length; i++)
            {
                if (sample0y.vertices[i].y < -0.1f)
                {
                    sample0y.vertices[i].y = -height;
                }
                if (sample1y.vertices[i].y < -0.1f)
                {
                    sample1y.vertices[i].y = -height;
                }
            }

            List<MeshData_f> meshes = new List<MeshData_f>();
            Vector2 distn = new Vector2(0.52f, 0.90f);
            // Shrinking each piece to 98% in x and z leaves thin gaps between neighbours.
            Vector2 scaleXz = Vector2.one * 0.98f;

            MeshHelper_f.Scale(sample0y, new Vector3(scaleXz.x, 1f, scaleXz.y));
            MeshHelper_f.Scale(sample1y, new Vector3(scaleXz.x, 1f, scaleXz.y));

            // Never reset per row: with sectorDensX 3, row 0 is A,B,A and row 1 is B,A,B; with an
            // even width every row starts with A.
            bool firstSample = true;

            for (int iz = 0; iz < sectorDensZ; iz++)
            {
                for (int ix = 0; ix < sectorDensX; ix++)
                {
                    MeshData_f m;

                    if (firstSample)
                    {
                        m = new MeshData_f(sample0y);
                        MeshHelper_f.Translate(m, new Vector3(ix * distn.x, 0f, iz * distn.y));
                    }
                    else
                    {
                        m = new MeshData_f(sample1y);
                        MeshHelper_f.Translate(m, new Vector3(ix * distn.x, 0f, iz * distn.y));
                    }

                    meshes.Add(m);
                    firstSample = !firstSample;
                }
            }

            // triangleIndexes receives the end offset of each piece's vertices in the combined
            // mesh, used for the colour pass.
            MeshData_f sumMesh = MeshHelper_f.Combine(meshes, out int[] triangleIndexes);

            Bounds bounds = MeshHelper_f.GetBounds(sumMesh.vertices);
            // Moves the minimum x and z corner to the origin so the maximum equals the extent.
            MeshHelper_f.Translate(sumMesh, new Vector3(-bounds.min.x, 0f, -bounds.min.z));

            bounds = MeshHelper_f.GetBounds(sumMesh.vertices);
            // Scales the extent to sectorSize: a max x of 2 and sectorSize.x 10 scales by 5.
            MeshHelper_f.Scale(sumMesh, new Vector3(sectorSize.x / bounds.max.x, 1f, sectorSize.y / bounds.max.z));
            MeshHelper_f.Scale(sumMesh, new Vector3(sectorLocalSize.x, 1f, sectorLocalSize.y));

            SetColorsToCentroid(sumMesh, triangleIndexes);

            return sumMesh;
        }

        /// <summary>
        /// indexes holds exclusive vertex end offsets per piece; for ends 4 and 8, vertices 0–3
        /// form one piece and 4–7 the next.
        /// </summary>
        private static void SetColorsToCentroid(MeshData_f sum, int[] indexes)
        {
            int iPrev = 0;
            int iNext = 0;
            for (int i = 0; i < indexes.Length; i++)
            {
                iNext = indexes[i];
                Vector2 sum2 = Vector2.zero;

                for (int ii = iPrev; ii < iNext; ii++)
                {
                    sum2.x += sum.vertices[ii].x;
                    sum2.y += sum.vertices[ii].z;
                }

                // Averages the piece's x/z into its centroid.
                sum2 /= iNext - iPrev;

                // Centroid x goes in red and z in blue; green and alpha are zero.
                Color c = new Color(sum2.x, 0f, sum2.y, 0f);

                for (int ii = iPrev; ii < iNext; ii++)
                {
                    sum.colors[ii] = c;
                }


                iPrev = iNext;
            }
        }

        #endregion














    }
}
