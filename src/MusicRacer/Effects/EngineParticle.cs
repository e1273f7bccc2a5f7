/*
 * Scales a particle system's start speed by a spectrum source each frame and lets callers tint its
 * renderer material. Awake caches the main module; Update sets startSpeed to spectrum_sum times
 * multiplier, e.g. 2 times 3 gives 6, only once SpectrumFlowMonoBeh is assigned and a
 * ParticleSystem was found.
 */
using UnityEngine;

namespace MusicRacer.Effects
{
    public class EngineParticle : MonoBehaviour, SoundUtils.ISpectrumObserver
    {
        public float multiplier;

        private ParticleSystem particles;
        private ParticleSystem.MainModule p_mainModule;

        private SoundUtils.SpectrumFlow _spectrumFlowMonoBeh;
        public SoundUtils.SpectrumFlow SpectrumFlowMonoBeh
        {
            get { return _spectrumFlowMonoBeh; }
            set { _spectrumFlowMonoBeh = value; }
        }


        public void SetColor(string paramName, Color color)
        {
            // Reading material gives this renderer its own copy, so other renderers sharing it
            // keep their colors.
            GetComponent<ParticleSystemRenderer>().material.SetColor(paramName, color);
        }

        private void Awake()
        {
            particles = GetComponent<ParticleSystem>();
            if (particles != null)
            {
                p_mainModule = particles.main;
            }
        }

        private void Update()
        {
            if (_spectrumFlowMonoBeh != null && particles != null)
            {
                p_mainModule.startSpeed = _spectrumFlowMonoBeh.spectrum_sum * multiplier;
            }
        }
    }
}
