/*
 * Dropdown choosing the control scheme stored under "ControlCurrent": index 0 is "ControlTilt" and
 * index 1 is "ControlTaps".
 */
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class ControlUI : SettingsElemUI
    {

        [SerializeField]
        private Dropdown dropdown;


        public override void Refresh()
        {
            base.Refresh();
            var val = PlayerPrefs.GetString("ControlCurrent");
            // Missing or unrecognised values default to index 1, so taps is shown and saved.
            var ind = 1;
            if(val == "ControlTilt")
            {
                ind = 0;
            }
            else if(val == "ControlTaps")
            {
                ind = 1;
            }
            dropdown.value = ind;
            // The explicit invoke persists the choice even when setting value did not change the
            // index and so fired no event.
            dropdown.onValueChanged.Invoke(ind);
        }

        private void Start()
        {
            dropdown.onValueChanged.AddListener(OnValueChanged);
            Refresh();
        }

        private void OnValueChanged(int index)
        {
            string value = null;

            if(index == 0)
            {
                value = "ControlTilt";
            }
            else if(index == 1)
            {
                value = "ControlTaps";
            }

            PlayerPrefs.SetString("ControlCurrent", value);
            PlayerPrefs.Save();
        }

    }
}
