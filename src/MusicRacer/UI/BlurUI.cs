/*
 * Toggle bound to the PlayerPrefs int "BlurOn", where 1 means on and a missing key reads as off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class BlurUI : SettingsElemUI
    {
        [SerializeField]
        private Toggle toggle;


        public override void Refresh()
        {
            base.Refresh();
            bool isOn = PlayerPrefs.GetInt("BlurOn", 0) == 1;
            toggle.isOn = isOn;
            // Invoked directly so the value is written back even when isOn did not change.
            toggle.onValueChanged.Invoke(isOn);
        }

        private void Start()
        {
            toggle.onValueChanged.AddListener(OnValueChanged);
            Refresh();
        }

        private void OnValueChanged(bool state)
        {
            PlayerPrefs.SetInt("BlurOn", state ? 1 : 0);
            PlayerPrefs.Save();
        }

    }
}
