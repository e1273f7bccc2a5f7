using MusicRacer.Characters;
using MusicRacer.Managers;
using MusicRacer.UI.Modules.SplineCarModules;
using SoundUtils;
using StateMachines;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    /// <summary>
    /// Mirrors the stored ad-personalisation consent in a toggle. A stored 1 means consent; 0 or a
    /// missing key means none.
    /// </summary>
    public class PersonalizedAdsUI : SettingsElemUI
    {
        [SerializeField] private Toggle toggle = default;

        public override void Refresh()
        {
            base.Refresh();

            int pref = PlayerPrefs.GetInt("GDPR_Consent", -1);
            // Any other stored value leaves the toggle as it was.
            if (pref == 0 || pref == -1)
            {
                toggle.isOn = false;
            }
            else if (pref == 1)
            {
                toggle.isOn = true;
            }

            // Firing the listener writes the shown state back, so a missing key is stored as 0
            // after the first refresh.
            toggle.onValueChanged.Invoke(toggle.isOn);
        }

        void Start()
        {
            toggle.onValueChanged.AddListener(OnValueChanged);

            Refresh();
        }

        void OnValueChanged(bool state)
        {
            int val = 0;
            if (state)
            {
                val = 1;
            }
            else
            {
                val = 0;
            }

            PlayerPrefs.SetInt("GDPR_Consent", val);
            PlayerPrefs.Save();
        }
    }

    public class QualityUI : SettingsElemUI
    {
        [SerializeField] private Dropdown dropdown = default;

        public override void Refresh()
        {
            base.Refresh();

            string current = PlayerPrefs.GetString("QualityCurrent");

            // An empty or unknown stored name falls back to index 1, medium.
            int value = 1;
            if (current == "QualityHigh")
            {
                value = 0;
            }
            else if (current == "QualityMedium")
            {
                value = 1;
            }
            else if (current == "QualityLow")
            {
                value = 2;
            }
            else if (current == "QualityMinimal")
            {
                value = 3;
            }

            dropdown.value = value;
        }

        void Start()
        {
            dropdown.onValueChanged.AddListener(OnValueChanged);

            Refresh();
        }

        /// <summary>
        /// Index order must match the dropdown's options, from high at 0 to minimal at 3.
        /// </summary>
        void OnValueChanged(int index)
        {
            string quality = null;
            if (index == 0)
            {
                quality = "QualityHigh";
            }
            else if (index == 1)
            {
                quality = "QualityMedium";
            }
            else if (index == 2)
            {
                quality = "QualityLow";
            }
            else if (index == 3)
            {
                quality = "QualityMinimal";
            }

            QualityManager.SetQuality(quality);
        }
    }

    public class ResolutionScalingUI : SettingsElemUI
    {
        [SerializeField] private Text valueText = default;

        private float currValue;

        public override void Refresh()
        {
            base.Refresh();

            // The default scale aims at about 250 dpi. A 500-dpi screen starts at 0.5 and a
            // 200-dpi one at 1. A dpi of 0 gives infinity, which is clamped to 1.
            float middleVal = Mathf.Clamp(250f / MainManager.ScreenDPI, 0.2f, 1f);

            float val = PlayerPrefs.GetFloat("ResolutionScaling", middleVal);
            
            currValue = val;
            
            SetValue(currValue);
        }

        public void ChangeValue(float delta)
        {
            SetValue(currValue + delta);
        }

        void Start()
        {
            Refresh();
        }

        void SetValue(float f)
        {
            currValue = Mathf.Clamp(f, 0.2f, 1f);

            // Scaling always starts from the resolution captured in MainManager.Awake, so repeated
            // changes don't compound.
            float width = MainManager.Resolution.width;
            float height = MainManager.Resolution.height;
            Screen.SetResolution((int)(width * currValue), (int)(height * currValue), true);

            PlayerPrefs.SetFloat("ResolutionScaling", currValue);
            PlayerPrefs.Save();

            UpdateLabel();
        }

        void UpdateLabel()
        {
            // Rounds up, so a scale of 0.333 shows as 34%.
            valueText.text = Mathf.Ceil(currValue * 100f).ToString() + "%";
        }
    }
}
