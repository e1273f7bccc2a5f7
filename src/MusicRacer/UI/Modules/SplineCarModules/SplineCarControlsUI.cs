/*
 * Turns player input into the car's sideways slide offset. ControlUI reads the saved control type,
 * activates either tap or tilt control, and on each frame pushes that control's current offset to
 * the SplineCar. Tilt control scales the device's x acceleration; tap control moves one slide step
 * per press. Both clamp to the car's slide range, and their setters also push the value to the car
 * at once.
 */
using MusicRacer.Characters;
using MusicRacer.Managers;
using UnityEngine;

namespace MusicRacer.UI.Modules.SplineCarModules
{
    public class AccelControl : MonoBehaviour, ISlideInput
    {
        [SerializeField] private ControlUI controlUI = default;
        /// <summary>
        /// Multiplier for the tilt reading; with sens 4, slideLen 1 and a tilt of 0.1 the offset is
        /// 0.4 before clamping.
        /// </summary>
        [SerializeField] private float sens = 4f;

        private float _currSlideOffset;
        public float CurrSlideOffset
        {
            get => _currSlideOffset;
            private set
            {
                _currSlideOffset = value;
                if (controlUI != null && controlUI.Module.SplineCarObj != null)
                {
                    controlUI.Module.SplineCarObj.SetSlideOffset(_currSlideOffset);
                }
            }
        }

        void Start()
        {
            // Tilt play has no touches, so the screen is kept awake while this control exists.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        void Update()
        {
            // Reads the car's fields directly, so a car must already be assigned.
            SplineCar car = controlUI.Module.SplineCarObj;
            float axis =  Input.acceleration.x;
            CurrSlideOffset = Mathf.Clamp(axis * sens * car.slideLen, car.slideMin, car.slideMax);
        }

        private void OnDestroy()
        {
            // Gives the sleep timeout back to the system once tilt control is gone.
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public class ControlUI : MonoBehaviour
    {
        [SerializeField] private SplineCarUIModule module = default;
        [SerializeField] private TapsJoystickControl tapsControl = default;
        [SerializeField] private AccelControl accelControl = default;

        public SplineCarUIModule Module { get => module; set => module = value; }
        /// <summary>
        /// Stays null when the saved control type is unknown, which stops the per-frame push below.
        /// </summary>
        ISlideInput activeControl;

        void Start()
        {
            activeControl = SelectControl();
        }

        void Update()
        {
            if(activeControl != null)
            {
                module.SplineCarObj.SetSlideOffset(activeControl.CurrSlideOffset);
            }
        }

        ISlideInput SelectControl()
        {
            // A missing setting falls back to tap control.
            string controlType = PlayerPrefs.GetString("ControlCurrent", "ControlTaps");
            if (controlType == "ControlTaps")
            {
                tapsControl.gameObject.SetActive(true);
                return tapsControl;
            }
            else if (controlType == "ControlTilt")
            {
                accelControl.gameObject.SetActive(true);
                return accelControl;
            }

            return null;
        }
    }

    public class TapsJoystickControl : MonoBehaviour, ISlideInput
    {
        [SerializeField] private ControlUI controlUI = default;
        [SerializeField] private string horizontalAxis = "Horizontal";

        private float _currSlideOffset;
        public float CurrSlideOffset
        {
            get=>_currSlideOffset;
            private set
            {
                _currSlideOffset = value;
                if(controlUI != null && controlUI.Module.SplineCarObj != null)
                {
                    controlUI.Module.SplineCarObj.SetSlideOffset(_currSlideOffset);
                }
            }
        }

        public void MoveLeft()
        {
            SplineCar car = controlUI.Module.SplineCarObj;
            CurrSlideOffset = Mathf.Clamp(CurrSlideOffset - car.slideLen, car.slideMin, car.slideMax);
        }

        public void MoveRight()
        {
            SplineCar car = controlUI.Module.SplineCarObj;
            CurrSlideOffset = Mathf.Clamp(CurrSlideOffset + car.slideLen, car.slideMin, car.slideMax);
        }

        /// <summary>
        /// Sign of the previous frame's axis, used to detect a change of direction.
        /// </summary>
        float lastAxis;

        void Update()
        {
            float axis = Input.GetAxisRaw(horizontalAxis);
            // Reduces the axis to -1, 0 or 1, so only a change of direction counts and not its
            // size.
            axis = axis<0?-1:axis>0?1:0;
            // Moves only on the frame the direction changes; holding a key gives one step, e.g. 0
            // to 1 calls MoveRight once and later frames at 1 do nothing.
            if(axis != lastAxis)
            {
                if (axis < 0)
                {
                    MoveLeft();
                }
                else if (axis > 0f)
                {
                    MoveRight();
                }
            }
            lastAxis = axis;
        }
    }
}
