/*
 * Tints materials with a gradient colour driven by an audio spectrum level. Each frame t eases
 * toward SpectrumFlow.spectrum_sum * tCoeff at lerpSpeed. SetColor writes gradient.Evaluate(t) *
 * multiplier to the shader property named colorName. It writes either to one target material, or
 * to the renderer's material instances and, optionally, its shared material. Awake resolves the
 * renderer and property ID before Start gathers the materials and sets the first colour.
 */
using UnityEngine;
using SoundUtils;

namespace MusicRacer.Effects
{
    public class SpectrumColorReaction : MonoBehaviour, ISpectrumObserver
    {
        public Renderer Rend { get; private set; }
        public SpectrumFlow SpectrumFlowMonoBeh
        {
            get => _spectrumFlowComponent;
            set => _spectrumFlowComponent = value;
        }

        public Gradient gradient;
        public float tCoeff = 1;
        public float multiplier = 1;

        public string colorName;
        public float lerpSpeed;
        public bool useSharedMaterial;
        public bool useTargetMaterial;

        [SerializeField] private SpectrumFlow _spectrumFlowComponent;

        public Material TargetMaterial { get => targetMaterial; set => targetMaterial = value; }
        [SerializeField] private Material targetMaterial;
        
        private int colorID;
        private float t;
        private Material[] materials;
        private Material sharedMaterial;

        private void Awake()
        {
            Rend = GetComponent<Renderer>();
            // The property ID is resolved once, so SetColor does no string lookup each frame.
            colorID = Shader.PropertyToID(colorName);
        }

        private void Start()
        {
            // In target-material mode, Start gathers no materials and sets no colour, so the first
            // colour appears on the first Update.
            if (useTargetMaterial) return;
            
            // The shared material is taken before reading Renderer.materials, which creates
            // per-renderer instances, so only this object's colours change.
            if (useSharedMaterial)
                sharedMaterial = Rend.sharedMaterial;
            materials = Rend.materials;

            if (SpectrumFlowMonoBeh != null)
                t = SpectrumFlowMonoBeh.spectrum_sum * tCoeff;

            SetColor();
        }

        private void Update()
        {
            if (SpectrumFlowMonoBeh != null)
            {
                // t moves lerpSpeed * deltaTime of the gap each frame; with lerpSpeed 4 and
                // deltaTime 0.02, t goes from 0 toward a target of 1 by 0.08.
                t = Mathf.Lerp(t,
                    SpectrumFlowMonoBeh.spectrum_sum * tCoeff,
                    lerpSpeed * Time.deltaTime);

                if (useTargetMaterial)
                {
                    SetColor();
                    return;
                }

                if (Rend != null)
                {
                    SetColor();
                }
            }
        }

        private void SetColor()
        {
            if (useTargetMaterial)
            {
                // TargetMaterial must be assigned whenever useTargetMaterial is set.
                TargetMaterial.SetColor(colorID, gradient.Evaluate(t) * multiplier);
            }
            else
            {
                // materials stays null until Start has run outside target mode.
                if (materials != null)
                    for (int i = 0; i < materials.Length; i++)
                        materials[i].SetColor(colorID, gradient.Evaluate(t) * multiplier);
                
                if (useSharedMaterial)
                    sharedMaterial.SetColor(colorID, gradient.Evaluate(t) * multiplier);
            } 
        }
    }
}
