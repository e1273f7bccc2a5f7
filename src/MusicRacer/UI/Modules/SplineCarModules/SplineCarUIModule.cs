/*
 * Per-car UI module holding inspector-tuned camera, noise, shake and intro settings plus
 * references to the UI screens, exposed through read-only properties. It runs its own state
 * machine, which starts in an Intro state lasting _introLen. The camera target offset is the
 * starting offset scaled by a factor saved in PlayerPrefs under CameraDistance.
 */
using Cinemachine;
using MusicRacer.Characters;
using StateMachines;
using UnityEngine;

namespace MusicRacer.UI.Modules.SplineCarModules
{
    public class SplineCarUIModule : UIModuleBase
    {
        /// <summary>
        /// Set right after Instantiate by SoundGroupUIFabric_0, which is before this module's Start
        /// runs.
        /// </summary>
        public SplineCar SplineCarObj { get; set; }

        [SerializeField]
        private CinemachineVirtualCamera _virtualCamera;
        public float RotSmooth { get { return _rotSmooth; } }
        [SerializeField]
        private Vector3 _targLocalPos = new Vector3(0,2.17f, -4.8f);
        [SerializeField]
        private Vector3 _targLocalRot = new Vector3(10,0,0);
        [SerializeField]
        private Vector2 _viewCenter;

        private Camera _cam;
        /// <summary>
        /// When the camera is not cached yet, this looks it up first.
        /// </summary>
        public Camera Cam { get { if (_cam == null) { FindCam(); } return _cam; } }
        public CinemachineVirtualCamera VirtualCamera{ get { return _virtualCamera; } }
        public Vector2 ViewCenter { get { return _viewCenter; } }
        public float TimeOffset { get { return _timeOffset_sec; } }
        public float TimeOffset1 { get { return _timeOffset1_sec; } }
        public float NormVelCompensator { get { return _normVelCompensator; } }

        [SerializeField]
        private float _rotSmooth;
        public float NoiseAmpl { get { return _noiseAmpl; } }
        public float NoiseFreq { get { return _noiseFreq; } }
        public OrbitalCameraUI OrbitalCameraUI;
        public float MaxNoiseFreq;
        public float MaxNoiseAmpl;
        
        public float ShakeLow { get { return _shakeLow; } }
        public float ShakeMedium { get { return _shakeMedium; } }
        public float ShakeHigh { get { return _shakeHigh; } }
        public float ShakeVeryHigh { get { return _shakeVeryHigh; } }
        public Vector3 TargLocalPos { get { return _targLocalPos; } }
        public Vector3 TargLocalRot { get { return _targLocalRot; } }
        public AnimationCurve IntroCurve { get { return _introCurve; } }
        public MainUI MainUIObj { get { return mainUI; } }
        public PauseUI PauseUIObj { get { return pauseUI; } }
        public ScreenshotMenuUI ScreenshotMenuUIObj { get { return screenshotMenuUI; } }
        public EndScreenUI EndScreenUIObj { get { return endScreenUI; } }
        public ControlUI ControlUIObj { get { return controlUI; } }
        public bool CanRotate { get; set; }
        [SerializeField]
        private float _timeOffset_sec;
        [SerializeField]
        private float _timeOffset1_sec;
        [SerializeField]
        private float _normVelCompensator;
        [SerializeField]
        private float _noiseAmpl;
        [SerializeField]
        private float _noiseFreq;
        [SerializeField]
        private float _shakeLow;
        [SerializeField]
        private float _shakeMedium;
        [SerializeField]
        private float _shakeHigh;
        [SerializeField]
        private float _shakeVeryHigh;

        [SerializeField]
        AnimationCurve _introCurve;

        [SerializeField]
        private float _introLen;

        [SerializeField]
        private MainUI mainUI;
        [SerializeField]
        private ControlUI controlUI;
        [SerializeField]
        private PauseUI pauseUI;
        [SerializeField]
        private ScreenshotMenuUI screenshotMenuUI;
        [SerializeField]
        EndScreenUI endScreenUI;

        StateMachine stateMachine;
        /// <summary>
        /// Unscaled camera offset captured in Start; zero until then.
        /// </summary>
        private Vector3 startTargLocalPos;


        /// <summary>
        /// Re-reads the saved factor, so the caller writes CameraDistance to PlayerPrefs first.
        /// </summary>
        public void UpdateCameraDistance()
        {
            var newDist = GetCameraDistance();
            SetCameraDistance(newDist);
        }
        
        public void SetCameraDistance(float distance)
        {
            // For example a start offset of (0, 2.17, -4.8) with distance 1.5 gives (0, 3.255,
            // -7.2). Called before Start, this scales a zero vector, and Start would then capture
            // that zero as the base.
            _targLocalPos = startTargLocalPos * distance;
            // The virtual camera moves at once only after Start has installed a state; the call
            // made from Start itself only updates _targLocalPos.
            if ((stateMachine != null) && (stateMachine.State != null))
                _virtualCamera.transform.localPosition = _targLocalPos;
        }

        public float GetCameraDistance()
        {
            // Defaults to 1, which keeps the inspector offset unchanged; nothing here writes this
            // preference.
            var dist = PlayerPrefs.GetFloat("CameraDistance", 1f);
            return dist;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Captured before UpdateCameraDistance replaces _targLocalPos with a scaled copy.
            startTargLocalPos = _targLocalPos;
            
            UpdateCameraDistance();
            
            stateMachine = new StateMachine();

            var intro = new Intro(this);
            intro.IntroLen = _introLen;
            
            stateMachine.State = intro;
        }

        // Update is called once per frame
        void Update()
        {
            // stateMachine is created in Start, which Unity runs before the first Update.
            stateMachine.UpdateMachine();
        }

        private void FindCam()
        {
            // Needs a CinemachineBrain that can output this virtual camera; if none is found the
            // brain is null and this line throws.
            _cam = CinemachineCore.Instance.FindPotentialTargetBrain(VirtualCamera).OutputCamera;
        }
    }
}
