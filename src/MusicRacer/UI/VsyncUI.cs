/*
 * Binds a two-entry dropdown to the "VsyncCurrent" preference and applies it to
 * QualitySettings.vSyncCount.
 */
using UnityEngine;

namespace MusicRacer.UI
{
    public class VsyncUI : SettingsElemUI
    {
        [SerializeField] private UnityEngine.UI.Dropdown dropdown = default;

        public override void Refresh()
        {
            base.Refresh();

            string current = PlayerPrefs.GetString("VsyncCurrent");

            // A missing key or any unknown string leaves the first entry selected.
            int value = 0;
            if(current == "VsyncEvery")
            {
                value = 0;
            }
            else if(current == "VsyncSecond")
            {
                value = 1;
            }

            dropdown.value = value;
            // Invoking by hand applies and saves the setting even when the dropdown value did not
            // change.
            dropdown.onValueChanged.Invoke(value);
        }

        void Start()
        {
            dropdown.onValueChanged.AddListener(OnValueChanged);

            Refresh();
        }

        void OnValueChanged(int index)
        {
            string vsync = null;
            if(index == 0)
            {
                vsync = "VsyncEvery";
            }
            else if (index == 1)
            {
                vsync = "VsyncSecond";
            }

            PlayerPrefs.SetString("VsyncCurrent", vsync);
            PlayerPrefs.Save();
            // Index 0 gives a vSyncCount of 1, matching "VsyncEvery"; index 1 gives 2, matching
            // "VsyncSecond".
            QualitySettings.vSyncCount = index + 1;
        }
    }
}
