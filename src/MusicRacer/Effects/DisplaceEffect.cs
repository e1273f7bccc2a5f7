/*
 * Drives shader floats for a displacement "blow" and a dissolve on every child MeshRenderer. Start
 * hides the renderers and gives each one a displacement cap, with wheels getting a tenth. It then
 * copies each distinct shared mesh once and bakes per-triangle centroids into vertex colors and
 * per-triangle random vectors into tangents, one mesh per frame, before showing the renderers
 * again. Every frame UpdateEffects decays the blow, floors it with a spectrum-driven value, eases
 * the dissolve and writes the results to all materials. Blow, UpdateSpectrum and SetDissolveState
 * are the inputs, and OnDestroy destroys the mesh copies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MusicRacer.Effects
{
    using MusicRacer.Characters;
    using System.Threading.Tasks;
    using System;

    using MeshUtilsUnity;

    public class DisplaceEffect : MonoBehaviour
    {
        /// <summary>
        /// Used both as the value Blow sets and as each renderer's displacement cap in blowCoeffs.
        /// </summary>
        public float dispBlow = 0.01f;
        public float dispDampCoeff;
        public bool dissolveState;
        public float dissolveSpeed;
        /// <summary>
        /// With dissolveState true, dissolveCurr eases toward dissolveMin; with false, toward
        /// dissolveMax.
        /// </summary>
        public float dissolveMin = -10;
        public float dissolveMax = 10;
        public float dissolveCurr;
        /// <summary>
        /// Written unchanged to the _UseDissolve material property every frame.
        /// </summary>
        public float useDissolve;

        public float dispSpectrumCoeff = 1f;
        public float dispSpectrumThreshold = 1f;
        public float dispSpectrumMax = 1f;

        public bool canDetachTriangles;

        private bool _detachTriangles;
        /// <summary>
        /// The setter forces false unless canDetachTriangles is already true, so canDetachTriangles
        /// must be set first. The value is read only while Start builds the mesh copies.
        /// </summary>
        public bool DetachTriangles
        {
            get { return _detachTriangles; }
            set
            {
                _detachTriangles = value;
                if (!canDetachTriangles)
                {
                    _detachTriangles = false;
                }
            }
        }

        float dispCoeff;

        float dispCoeffTarget;

        MeshRenderer[] renderers;

        float spectrum_sum;
        float[] blowCoeffs;
        /// <summary>
        /// Mesh copies created in SetColorsToCentroid; this component owns them and destroys them
        /// in OnDestroy.
        /// </summary>
        readonly List<Mesh> meshCopies = new List<Mesh>();

        public void UpdateSpectrum(float spectrum_sum)
        {
            this.spectrum_sum = spectrum_sum;
        }
        

        /// <summary>
        /// Only raises the target. UpdateEffects decays it back toward 0 and eases dispCoeff after
        /// it.
        /// </summary>
        public void Blow()
        {
            dispCoeffTarget = dispBlow;
        }

        public void SetDissolveState(bool state)
        {
            dissolveState = state;
        }
        /// <summary>
        /// Coroutine-based; Unity stops it if this GameObject is deactivated or destroyed before
        /// the delay ends.
        /// </summary>
        public void SetDissolveState(bool state, float delay)
        {
            StartCoroutine(SetDissolveStateDelayed(state, delay));
        }
        System.Collections.IEnumerator SetDissolveStateDelayed(bool state, float delay)
        {
            yield return new WaitForSeconds(delay);
            SetDissolveState(state);
        }

        /// <summary>
        /// renderers and blowCoeffs are assigned before the first yield, so Update already has both
        /// arrays when it starts running during mesh processing.
        /// </summary>
        IEnumerator Start()
        {
            renderers = GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }

            blowCoeffs = new float[renderers.Length];
            for (int i = 0; i < blowCoeffs.Length; i++)
                blowCoeffs[i] = dispBlow;

            for (int i = 0; i < renderers.Length; i++)
            {
                // Wheels get a tenth of the cap, e.g. dispBlow 0.01 gives 0.001.
                if (renderers[i].GetComponentInParent<MusicRacer.Characters.CarWheel>() != null)
                    blowCoeffs[i] = dispBlow * .1f;

            }

            // Waits for all meshes to be processed, which takes one frame per distinct mesh, while
            // the renderers stay hidden.
            yield return SetColorsToCentroid();

            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = true;
            }

            UpdateEffects();
        }

        private void OnDestroy()
        {
            foreach (var mesh in meshCopies)
                Destroy(mesh);
        }

        void Update()
        {
            UpdateEffects();
        }

        void UpdateEffects()
        {
            // Worked example with dispDampCoeff 5 and deltaTime 0.02: the target lerps with t =
            // 0.2, so a blow of 0.01 falls to 0.008. dispCoeff lerps with t = 0.1 from 0 toward
            // 0.008, giving 0.0008.
            dispCoeffTarget = Mathf.Lerp(dispCoeffTarget, 0, dispDampCoeff * Time.deltaTime * 2f);
            dispCoeff = Mathf.Lerp(dispCoeff, dispCoeffTarget, dispDampCoeff * Time.deltaTime);
            // Spectrum floor: spectrum_sum 3, coefficient 1 and threshold 1 give 2, which is
            // capped to dispSpectrumMax 1. Below the threshold the value is negative and has no
            // effect.
            dispCoeff = Mathf.Max(dispCoeff, Mathf.Min(dispSpectrumMax, spectrum_sum * dispSpectrumCoeff - dispSpectrumThreshold));

            dissolveCurr = Mathf.Lerp(dissolveCurr, dissolveState ? dissolveMin : dissolveMax, dissolveSpeed * Time.deltaTime);

            for (int i = 0; i < renderers.Length; i++)
            {
                // Renderer.materials returns this renderer's own material instances, so the values
                // do not go into the shared material assets.
                var mats = renderers[i].materials;
                for (int j = 0; j < mats.Length; j++)
                {

                    // The per-renderer cap applies after the spectrum floor, so even a floor of 1
                    // is limited to blowCoeffs[i].
                    float tmpDispCoeff = Mathf.Min(dispCoeff, blowCoeffs[i]);

                    mats[j].SetFloat("_DispCoeff", tmpDispCoeff);
                    mats[j].SetFloat("_Dissolve", dissolveCurr);
                    mats[j].SetFloat("_UseDissolve", useDissolve);
                }
            }
        }


        /// <summary>
        /// Groups filters by shared mesh so each distinct mesh is copied and processed once, then
        /// handed to every filter that used it.
        /// </summary>
        IEnumerator SetColorsToCentroid()
        {
            var submeshes = GetComponentsInChildren<MeshFilter>();

            Dictionary<Mesh, List<MeshFilter>> sharedMeshes = new Dictionary<Mesh, List<MeshFilter>>();
            for (int i = 0; i < submeshes.Length; i++)
            {
                Mesh mesh = submeshes[i].sharedMesh;
                if (mesh == null) continue;
                if (!sharedMeshes.ContainsKey(mesh))
                {
                    List<MeshFilter> list = new List<MeshFilter>();
                    list.Add(submeshes[i]);
                    sharedMeshes.Add(mesh, list);
                }
                else
                {
                    sharedMeshes[mesh].Add(submeshes[i]);
                }
            }

            foreach (var sharedMesh in sharedMeshes)
            {
                var meshFilter = sharedMesh.Value[0];
                // MeshFilter.mesh makes an instance copy for this filter. The same copy is then
                // assigned to the other filters in the group.
                var mesh = meshFilter.mesh;
                meshCopies.Add(mesh);

                mesh.name = UnityEngine.Random.value.ToString();

                if (DetachTriangles)
                {
                    ProcessMeshDetached(mesh);
                }
                else
                {
                    ProcessMesh(mesh);
                }

                for (int i = 1; i < sharedMesh.Value.Count; i++)
                {
                    sharedMesh.Value[i].mesh = mesh;
                }

                // Spreads the work over frames, one mesh per frame.
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// For each triangle, writes its centroid as the vertex color (alpha 0) and one random
        /// vector as the tangent of its three vertices.
        /// </summary>
        void ProcessMesh(Mesh mesh)
        {
            var tris = mesh.triangles;
            var vertices = mesh.vertices;
            var colors = new Color[mesh.vertexCount];

            var tangents = new Vector4[mesh.vertexCount];
            // Random vectors are drawn here on the main thread because UnityEngine.Random cannot
            // be called from the Parallel.For worker threads.
            Vector3[] randVectors = new Vector3[tris.Length / 3];
            for (int i = 0; i < randVectors.Length; i++)
            {
                randVectors[i] = UnityEngine.Random.insideUnitSphere;
            }

            System.Threading.Tasks.Parallel.For(0, tris.Length / 3,
                    (int j) =>
                    {
                        int ind1 = tris[j * 3 + 0];
                        int ind2 = tris[j * 3 + 1];
                        int ind3 = tris[j * 3 + 2];

                        // Example: a triangle at (0,0,0), (3,0,0) and (0,3,0) gets color
                        // (1,1,0,0).
                        Color col = new Color(
                            (vertices[ind1].x + vertices[ind2].x + vertices[ind3].x) / 3f,
                            (vertices[ind1].y + vertices[ind2].y + vertices[ind3].y) / 3f,
                            (vertices[ind1].z + vertices[ind2].z + vertices[ind3].z) / 3f,
                            0f);
                        colors[ind1] = col;
                        colors[ind2] = col;
                        colors[ind3] = col;

                        // The Vector3 to Vector4 conversion sets w to 0.
                        var rndVec = (Vector4)randVectors[j];
                        tangents[ind1] = rndVec;
                        tangents[ind2] = rndVec;
                        tangents[ind3] = rndVec;
                    });

            mesh.colors = colors;
            mesh.tangents = tangents;
        }

        /// <summary>
        /// Runs the mesh through MeshHelper_f.DetachTriangles and Combine, computes colors and
        /// tangents on the result, and writes it back into the same mesh with ToMesh.
        /// </summary>
        void ProcessMeshDetached(Mesh mesh)
        {
            Debug.Log(mesh);
            var src = new MeshData_f(mesh);
            int[] combineMap;
            var preMesh = MeshHelper_f.Combine(MeshHelper_f.DetachTriangles(src), out combineMap);
            var tris = preMesh.triangles;
            var vertices = preMesh.vertices;

            Vector3[] randVectors = new Vector3[tris.Length / 3];
            for (int i = 0; i < randVectors.Length; i++)
            {
                randVectors[i] = UnityEngine.Random.insideUnitSphere;
            }

            var colors = new Color[preMesh.vertices.Length];
            var tangents = new Vector4[preMesh.vertices.Length];

            System.Threading.Tasks.Parallel.For(0, tris.Length / 3,
                    (int j) =>
                    {
                        int ind1 = tris[j * 3 + 0];
                        int ind2 = tris[j * 3 + 1];
                        int ind3 = tris[j * 3 + 2];

                        Color col = new Color(
                            (vertices[ind1].x + vertices[ind2].x + vertices[ind3].x) / 3f,
                            (vertices[ind1].y + vertices[ind2].y + vertices[ind3].y) / 3f,
                            (vertices[ind1].z + vertices[ind2].z + vertices[ind3].z) / 3f,
                            0f);
                        colors[ind1] = col;
                        colors[ind2] = col;
                        colors[ind3] = col;

                        var rndVec = (Vector4)randVectors[j];
                        tangents[ind1] = rndVec;
                        tangents[ind2] = rndVec;
                        tangents[ind3] = rndVec;
                    });

            preMesh.colors = colors;

            preMesh.ToMesh(mesh);
            // The tangents are sized to preMesh's vertex count, so they are assigned after ToMesh
            // has written preMesh into mesh.
            mesh.tangents = tangents;
        }

    }
}
