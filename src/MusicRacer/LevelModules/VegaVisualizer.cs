/*
 * Draws the current audio spectrum as line shapes and a row of quads that follow a target. Awake
 * lays out pointsCount points spaced by step along x and builds one combined quad mesh with its
 * own material copy. Each LateUpdate places the object ahead of the target at ground level, then
 * smooths and windows the spectrum. It eases a 512-bin buffer toward it and sums the bins into
 * point heights. The heights go to four line renderers and the material and are then cleared, and
 * particle speeds follow the spectrum sum.
 */
using System.Collections.Generic;
using UnityEngine;

using MathUtilsUnity;
using SoundUtils;

using MusicRacer.Effects;


namespace MusicRacer.LevelModules
{
    public class VegaVisualizer : MonoBehaviour
    {
        public SpectrumFlow spectrumFlow;

        public LineRenderer lineRenderer0;
        public LineRenderer lineRenderer1;
        public LineRenderer lineRenderer2;
        public LineRenderer lineRenderer3;

        public MeshFilter centerMF0;
        public MeshFilter centerMF1;
        public MeshRenderer centerMR0;
        public MeshRenderer centerMR1;

        public ParticleSystem particles0; //forward
        public ParticleSystem particles1; //backward
        public float particlesCoeff;

        /// <summary>
        /// Eased spectrum kept across frames; its 512 bins set how many values are copied from
        /// spectrum_norm.
        /// </summary>
        private float[] spectrum_curr;
        private float[] spectrum_targ;

        /// <summary>
        /// Point heights are rebuilt from zero each frame: summed by the bin loop, drawn, copied to
        /// centerHei, then reset.
        /// </summary>
        private Vector3[] points;
        private float[] centerHei;

        public float step;
        public float smooth;

        public int pointsCount;

        public Vector3 centerScale;
        public Material centerMaterial;
        public SpectrumColorReaction spectrumReaction;

        private void Awake()//задаем точки для отрисовки
        {
            // spectrumFlow.spectrum_norm must hold at least 512 values, as LateUpdate copies that
            // many.
            this.spectrum_curr = new float[512];
            this.spectrum_targ = new float[spectrum_curr.Length];//аналаз спектра

            this.points = new Vector3[pointsCount];

            for (int i = 0; i < points.Length; i++)
            {
                points[i].z = 0;
                points[i].x = i * step;
            }

            this.centerHei = new float[pointsCount];

            CreateCenter();
        }

        public float coeff = 1000;

        public Transform target;
        public float offset;

        private Material centerMaterialInstance;

        private void LateUpdate()
        {
            // Only x and z follow the target; y is pinned to 0.
            Vector3 newPos = target.position + Vector3.forward * offset;
            newPos.y = 0;
            this.transform.position = newPos;

            System.Array.Copy(spectrumFlow.spectrum_norm, this.spectrum_targ, this.spectrum_targ.Length);
            ArrayUtils.GaussSmooth(spectrum_targ, 5);

            // Easing fraction per frame; Lerp clamps it to 1 when smooth × deltaTime is larger.
            float k = this.smooth * Time.deltaTime;
            // With 64 points each point receives 8 bins, each weighted 64/512 = 0.125, so the
            // summed heights stay comparable for any pointsCount.
            float mult = (float)points.Length / (float)spectrum_curr.Length;

            float invN_Minus1 = 1.0f / (spectrum_curr.Length - 1);

            for (int i = 0; i < spectrum_curr.Length; i++)
            {
                // Averages each bin with its Hamming-windowed value, then scales by coeff.
                spectrum_targ[i] = (spectrum_targ[i] + spectrum_targ[i] * TrackAnalyzer.GetWindow_Hamming(i, invN_Minus1)) * 0.5f * coeff;

                this.spectrum_curr[i] = Mathf.Lerp(this.spectrum_curr[i], this.spectrum_targ[i], k);
                // Maps a bin to a point by proportion: with 64 points, bin 256 goes to (256/512) ×
                // 63 = 31.5, truncated to 31.
                int index = (int)((float)i / spectrum_curr.Length * (points.Length - 1));

                this.points[index].y += this.spectrum_curr[i] * mult;
            }

            this.lineRenderer0.SetPositions(this.points);
            this.lineRenderer1.SetPositions(this.points);
            this.lineRenderer2.SetPositions(this.points);
            this.lineRenderer3.SetPositions(this.points);

            for (int i = 0; i < points.Length; i++)
            {
                // Heights are doubled for the material; zeroing here leaves the points ready for
                // the next frame's sums.
                centerHei[i] = points[i].y * 2;

                points[i].y = 0f;
            }
            centerMaterialInstance.SetFloatArray("_Spectrum_512", centerHei);

            var main = this.particles0.main;
            main.startSpeed = this.spectrumFlow.spectrum_sum * particlesCoeff;
            main = this.particles1.main;
            // particles1 gets the same speed negated, so the two systems move in opposite
            // directions.
            main.startSpeed = -this.spectrumFlow.spectrum_sum * particlesCoeff;
        }

        private void CreateCenter()
        {
            Vector3 off = new Vector3(-0.5f, 0, -0.5f);
            MeshUtilsUnity.MeshData_f quad = MeshUtilsUnity.MeshHelper_f.CreateQuad();
            MeshUtilsUnity.MeshHelper_f.Translate(quad, off);
            MeshUtilsUnity.MeshHelper_f.Scale(quad, centerScale);
            MeshUtilsUnity.MeshHelper_f.Rotate(quad, Quaternion.AngleAxis(-90, Vector3.right));

            quad.colors = new Color[quad.vertices.Length];

            List<MeshUtilsUnity.MeshData_f> meshes = new List<MeshUtilsUnity.MeshData_f>();


            for (int i = 0; i < this.pointsCount; i++)
            {
                MeshUtilsUnity.MeshData_f q = new MeshUtilsUnity.MeshData_f(quad);

                Vector3 pos = new Vector3(i * step, 0f, 0f);

                MeshUtilsUnity.MeshHelper_f.Translate(q, pos);


                // Each quad's vertices carry its index i in the red channel, which tells the quads
                // apart inside the one combined mesh.
                for (int j = 0; j < q.colors.Length; j++) { q.colors[j].r = i; }
               
                meshes.Add(q);
            }

            int[] _lengths;
            // All quads are merged into one mesh, which both mesh filters share.
            Mesh mesh = MeshUtilsUnity.MeshHelper_f.Combine(meshes, out _lengths).ToMesh();
            // Bounds are set by hand as a cube of side step × pointsCount centered on the mesh
            // origin.
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * step * pointsCount);

            centerMF0.mesh = mesh;
            centerMF1.mesh = mesh;

            // One material copy serves both renderers and spectrumReaction, so the height array
            // and the color reaction act on the same instance and leave the asset unchanged.
            this.centerMaterialInstance = new Material(centerMaterial);
            this.centerMR0.sharedMaterial = centerMaterialInstance;
            this.centerMR1.sharedMaterial = centerMaterialInstance;

            this.spectrumReaction.useTargetMaterial = true;
            this.spectrumReaction.TargetMaterial = centerMaterialInstance;
        }    
    }
}
