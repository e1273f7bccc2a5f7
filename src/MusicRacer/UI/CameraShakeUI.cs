/*
 * Dropdown for camera shake strength, stored as a string under "ShakeCurrent". Indices 0 to 3 map
 * to "ShakeVeryHigh", "ShakeHigh", "ShakeMedium" and "ShakeLow", and Refresh and OnValueChanged
 * must keep the same order.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class CameraShakeUI : SettingsElemUI
    {

        [SerializeField]
        private Dropdown dropdown;


        public override void Refresh()
        {
            base.Refresh();
            var val = PlayerPrefs.GetString("ShakeCurrent");
            // A missing or unrecognised value defaults to index 1, so it is shown and saved as
            // "ShakeHigh".
            var ind = 1;
            if(val == "ShakeVeryHigh")
            {
                ind = 0;
            }
            else if(val == "ShakeHigh")
            {
                ind = 1;
            }
            else if(val == "ShakeMedium")
            {
                ind = 2;
            }
            else if(val == "ShakeLow")
            {
                ind = 3;
            }
            dropdown.value = ind;
            // Forces OnValueChanged even when the index is unchanged, so the shown level is always
            // saved.
            dropdown.onValueChanged.Invoke(ind);
        }

        private void Start()
        {
            // The listener is added before Refresh so that Refresh's forced invoke reaches
            // OnValueChanged.
            dropdown.onValueChanged.AddListener(OnValueChanged);
            Refresh();
        }

        private void OnValueChanged(int index)
        {
            string value = null;

            if(index == 0)
            {
                value = "ShakeVeryHigh";
            }
            else if(index == 1)
            {
                value = "ShakeHigh";
            }
            else if(index == 2)
            {
                value = "ShakeMedium";
            }
            else if(index == 3)
            {
                value = "ShakeLow";
            }

            PlayerPrefs.SetString("ShakeCurrent", value);
            PlayerPrefs.Save();
        }
    }
}
