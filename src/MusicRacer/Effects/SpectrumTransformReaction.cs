/*
 * Spins its transform at a rate set by the spectrum sum. A target rotation starts from the
 * rotation at Start. Each frame it turns by sum × coeff × sign × deltaTime degrees about axis, in
 * its own frame, and the transform eases toward it by the fixed fraction smooth.
 */
using UnityEngine;
using SoundUtils;

namespace MusicRacer.Effects
{
    public class SpectrumTransformReaction : MonoBehaviour, ISpectrumObserver
    {
        public SpectrumFlow SpectrumFlowMonoBeh
        {
            get;
            set;
        }


        public float smooth = 0.1f;
        public float coeff;
        public Vector3 axis;
        public bool randRotationDirection;
        float sign = 1.0f;

        private Transform tr;
        private Quaternion targRotation;


        private void Awake()
        {
            tr = transform;

            if (randRotationDirection)
            {
                // Random.Range with ints excludes the upper bound, so this picks 0 or 1 and about
                // half the objects spin the other way.
                if(Random.Range(0, 2) == 0)
                {
                    sign = -1.0f;
                }
            }
            

        }
        private void Start() { targRotation = tr.rotation; }

        private void Update()
        {
            if(SpectrumFlowMonoBeh == null) return;

            float sum = SpectrumFlowMonoBeh.spectrum_sum;
            targRotation *= Quaternion.AngleAxis(sum * coeff * sign * Time.deltaTime, axis);
            tr.rotation = Quaternion.Lerp(tr.rotation, targRotation, smooth);
        }
    }
}
