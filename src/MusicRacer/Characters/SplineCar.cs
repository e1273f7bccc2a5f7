/*
 * Drives the visible model of a spline racer. A state machine, put into the CarIntro state during
 * Awake, is advanced each frame. Each frame the model container is also eased sideways toward the
 * clamped slide offset and tilted by its sideways speed or position. Start hands every child
 * CarWheel a reference to this car and the configured radius, and the spectrum sum, when a
 * spectrum component is set, is passed to the displacement effect each frame.
 */
using MathUtilsUnity;
using StateMachines;
using UnityEngine;

namespace MusicRacer.Characters
{
    public class SplineCar : SplineRacer
    {
        [SerializeField]
        private Vector3 rotationVector = Vector3.up;
        [SerializeField]
        private float rotationCoeff;
        [SerializeField]
        private bool useLocalPosToRotation = false;
        [SerializeField]
        private float localRotationSpeed = 8;
        [SerializeField]
        private float wheelRadius = 0;
        
        public string Codename;

        private StateMachine _carStateMachine;

        public StateMachine CarStateMachine
        {
            get => _carStateMachine;
        }

        private float targetSlideOffset;
        private Vector3 currLocalVel;
        private Vector3 contStartLocalOffset;
        /// <summary>
        /// The base class receives the raw value; only the copy kept here for easing is clamped to
        /// slideMin..slideMax.
        /// </summary>
        public override void SetSlideOffset(float f)
        {
            base.SetSlideOffset(f);
            f = Mathf.Clamp(f, slideMin, slideMax);
            targetSlideOffset = f;
        }

        private float targLocalVel_x;
        
        void Awake ()
        {
            // Built in Awake so CarStateMachine is already non-null when other components run
            // their Start.
            _carStateMachine = new StateMachine();
            _carStateMachine.State = new CarIntro(this);
        }

        // Start is called before the first frame update
        void Start()
        {
            contStartLocalOffset = modelContainer.localPosition;

            var wheels = GetComponentsInChildren<CarWheel>();
            foreach (var w in wheels)
            {
                w.Car = this;
                w.Radius = wheelRadius;
                
            }
        }

        // Update is called once per frame
        void Update()
        {
            _carStateMachine.UpdateMachine();

            var localPos = new Vector3(targetSlideOffset, 0, 0) + contStartLocalOffset;
            
            // slideSpeed is the SmoothDamp smoothing time, and currLocalVel carries the damping
            // velocity from frame to frame.
            modelContainer.localPosition = Vector3.SmoothDamp(modelContainer.localPosition, localPos, ref currLocalVel, slideSpeed);
            
            // Low-pass filter on the sideways velocity; with a speed of 8 at 60 fps each frame
            // covers about 13% of the gap.
            targLocalVel_x = Mathf.Lerp(targLocalVel_x, currLocalVel.x, localRotationSpeed*Time.deltaTime);

            float tilt = targLocalVel_x;

            // Position-based tilt uses the container's local x, which includes the starting
            // offset, divided by slideLen.
            if (useLocalPosToRotation)
                tilt = modelContainer.localPosition.x / slideLen;
            // For example tilt 0.5, coefficient 20 and an up axis give a 10 degree local yaw; the
            // angles are assigned each frame, not accumulated.
            modelContainer.localEulerAngles = rotationVector * tilt * rotationCoeff;


            if (SpectrumFlowComponent != null)
            {
                displaceEffect.UpdateSpectrum(SpectrumFlowComponent.spectrum_sum);
            }
        }
    }
}
