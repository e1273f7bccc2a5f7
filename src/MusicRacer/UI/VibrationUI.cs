/*
 * Binds the vibration toggle to the "VibrationOn" preference, which defaults to on.
 */
using UnityEngine;

namespace MusicRacer.UI
{
    public class VibrationUI : SettingsElemUI
    {
        [SerializeField] private UnityEngine.UI.Toggle toggle = default;

        public override void Refresh()
        {
            base.Refresh();

            // Only a stored 1 counts as on; any other stored number turns it off.
            var state = PlayerPrefs.GetInt("VibrationOn", 1) == 1;

            toggle.isOn = state;
            toggle.onValueChanged.Invoke(state);
        }

        void Start()
        {
            toggle.onValueChanged.AddListener(OnValueChanged);

            Refresh();
        }

        void OnValueChanged(bool state)
        {
            PlayerPrefs.SetInt("VibrationOn", state?1:0);
            PlayerPrefs.Save();
        }
    }
}
