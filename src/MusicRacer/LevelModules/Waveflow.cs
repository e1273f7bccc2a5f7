/*
 * Draws a ring of concentric arcs built once at Start, keeps it under the camera, and each frame
 * streams a smoothed, bass-damped copy of the spectrum plus radius limits to its material. Awake
 * must run before Update because it sets up the material copy and the colour reaction, and Coords
 * must be assigned before the first frame with a camera.
 */
using MeshUtilsUnity;
using MusicRacer.Effects;
using SoundUtils;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class Waveflow : MonoBehaviour
    {
        public int arcsCount = 20;
        public int arcDens = 64;
        public float arcTrisHei = 1f;
        public float radius_min = 240;
        public float radius_max = 1050;
        public float radius_max_offsetted = 1400;
        public float fillingAngle = 200;

        public float dampSpeed = 15f;

        public Vector3 offset;

        public float multiplier = 1f;

        public SpectrumFlow spectrumFlow;

        public SpectrumColorReaction spectrumColorReaction;


        public Camera cam;


        private float[] radiuses;
        private float[] spectrum;

        #region Coords

        public CoordinatesAnchor.CoordsSystem Coords { get; set; }

        #endregion

        private MeshRenderer mr;


        private void Awake()
        {
            mr = GetComponent<MeshRenderer>();
            // Assigns a separate material copy so the per-frame shader values affect only this
            // renderer.
            mr.material = new Material(mr.sharedMaterial);

            spectrumColorReaction.SpectrumFlowMonoBeh = spectrumFlow;
        }

        private void Start()
        {
            CreateMeshes();
        }


        void Update()
        {
            if (cam == null) return;


            Vector3 pos = cam.transform.position + offset;
            // Follows the camera in x/z but keeps a fixed height of offset.y.
            pos.y = offset.y;
            transform.position = pos;

            mr.material.SetVector("_Offset", (Vector3)Coords.Offset);

            // discretization
            Quaternion rot = transform.rotation;
            float discrSpd = arcDens * 0.5f;
            // Quantizes the quaternion's y component in steps of 2/arcDens (1/32 for 64) and
            // writes it directly into the rotation.
            rot.y = Mathf.Floor(cam.transform.rotation.y * discrSpd) / discrSpd;
            transform.rotation = rot;

            if (spectrum == null || spectrum.Length == 0)
            {
                // Sized once from the first spectrum read.
                spectrum = new float[spectrumFlow.spectrum_norm.Length];
            }

            float[] currSpectrum = spectrumFlow.spectrum_norm;
            for (int i = 0; i < currSpectrum.Length; i++)
            {
                float prev = spectrum[i];
                spectrum[i] -= dampSpeed * Time.deltaTime;
                spectrum[i] = Mathf.Max(spectrum[i], currSpectrum[i] * BassDamp((float)i / currSpectrum.Length) * multiplier);

                // Falls by dampSpeed per second, is lifted by the new value, then averaged with
                // last frame: 0.5 minus 15·0.02 gives 0.2, a new 0.3 wins, average 0.4.
                spectrum[i] = (spectrum[i] + prev) * 0.5f;
            }


            mr.material.SetFloatArray("_Spectrum_512", spectrum);
            mr.material.SetFloat("_Radius_min", radius_min);
            // The shader receives radius_max_offsetted, not radius_max.
            mr.material.SetFloat("_Radius_max", radius_max_offsetted);
        }


        /// <summary>
        /// Weight for a normalized bin position x: about 0.645 at 0, about 0.911 at 0.1, near 1
        /// above that, so the lowest bins are scaled down.
        /// </summary>
        float BassDamp(float x)
        {
            return -Mathf.Pow(x + 1000f, -x * 2f - 0.15f) + 1f;
        }



        private void CreateMeshes()
        {
            MeshData_f[] arcs = new MeshData_f[arcsCount];
            radiuses = new float[arcsCount];

            for (int i = 0; i < arcs.Length; i++)
            {
                float t = (float)i / arcs.Length;
                // t stops below 1, so 20 arcs from 240 to 1050 reach 1009.5 at most.
                float radius = Mathf.Lerp(radius_min, radius_max, t);
                radiuses[i] = radius;
                MeshData_f m = MeshHelper_f.CreateArc_shared(radius, arcTrisHei, fillingAngle * Mathf.Deg2Rad, arcDens);
                // Centres the arc around the forward axis.
                MeshHelper_f.Rotate(m, Quaternion.AngleAxis(-fillingAngle / 2f, Vector3.up));

                // Alternates a small twist by (-1)^i: 200/64/4 ≈ 0.78° one way for even arcs and
                // the other way for odd arcs.
                MeshHelper_f.Rotate(m, Quaternion.AngleAxis(fillingAngle / arcDens / 4f * Mathf.Pow(-1, i), Vector3.up));

                arcs[i] = m;
            }

            Mesh mesh = MeshHelper_f.Combine(arcs, out int[] ends).ToMesh();

            var bounds = mesh.bounds;
            // Inflates the bounds hugely so camera culling never drops the mesh.
            bounds.max += (Vector3.one * 10000000000f);
            bounds.min += (Vector3.one * -10000000000f);
            mesh.bounds = bounds;

            GetComponent<MeshFilter>().mesh = mesh;
        }
    }
}
