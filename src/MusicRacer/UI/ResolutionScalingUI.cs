/*
 * Controls the render resolution as a fraction from 0.2 to 1 of MainManager.Resolution, saved as a
 * PlayerPrefs float. Every change resizes the screen, saves the value and updates the label.
 */
using MusicRacer.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class ResolutionScalingUI : SettingsElemUI
    {
        [SerializeField] private Text valueText = default;

        private float currValue;

        public override void Refresh()
        {
            base.Refresh();

            // The default scale targets about 250 DPI: at 500 DPI it is 0.5, while at 200 DPI the
            // result 1.25 is clamped to 1.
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

            float width = MainManager.Resolution.width;
            float height = MainManager.Resolution.height;
            // Sizes are truncated, so 1080 × 0.5 gives 540; the screen stays fullscreen.
            Screen.SetResolution((int)(width * currValue), (int)(height * currValue), true);

            PlayerPrefs.SetFloat("ResolutionScaling", currValue);
            PlayerPrefs.Save();

            UpdateLabel();
        }

        void UpdateLabel()
        {
            valueText.text = Mathf.Ceil(currValue * 100f).ToString() + "%";
        }
    }
}
