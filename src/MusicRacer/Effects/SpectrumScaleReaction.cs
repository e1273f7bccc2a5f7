/*
 * Scales its transform with the music's spectrum sum. The base scale is read at Start. Each frame
 * the target scale is base + axis × sum × coeff, and the transform eases toward it.
 */
using UnityEngine;
using SoundUtils;

namespace MusicRacer.Effects
{
    public class SpectrumScaleReaction : MonoBehaviour, ISpectrumObserver
    {
        [SerializeField]
        private SpectrumFlow _spectrumFlowMonoBeh;

        public SpectrumFlow SpectrumFlowMonoBeh
        {
            get { return _spectrumFlowMonoBeh; }
            set { _spectrumFlowMonoBeh = value; }
        }

        public float smooth = 0.1f;
        public float coeff;
        public Vector3 axis;

        private Transform tr;

        private Vector3 baseScale;
        private Vector3 targScale;

        private void Awake() { tr = transform; }
        private void Start() { baseScale = tr.localScale; }

        private void Update()
        {
            if(SpectrumFlowMonoBeh == null) return;

            float sum = _spectrumFlowMonoBeh.spectrum_sum;
            targScale = baseScale + axis * sum * coeff;
            // Example: smooth 0.1 at 60 fps closes about 0.17% of the gap per frame; Lerp clamps
            // its factor at 1.
            tr.localScale = Vector3.Lerp(tr.localScale, targScale, smooth * Time.deltaTime);
        }
    }
}
