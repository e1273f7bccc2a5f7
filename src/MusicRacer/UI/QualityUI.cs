/*
 * Maps the quality dropdown to the QualityManager names. Refresh selects the index of the name
 * saved in PlayerPrefs, and a change of index passes the matching name to
 * QualityManager.SetQuality.
 */
using MusicRacer.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class QualityUI : SettingsElemUI
    {
        [SerializeField] private Dropdown dropdown = default;

        public override void Refresh()
        {
            base.Refresh();

            string current = PlayerPrefs.GetString("QualityCurrent");

            // Medium (index 1) is the default when the saved name is missing or unknown. Indices
            // 0–3 must match the dropdown's option order.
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

            // If this differs from the current value, the dropdown raises onValueChanged, which
            // reapplies the quality through OnValueChanged.
            dropdown.value = value;
        }

        void Start()
        {
            dropdown.onValueChanged.AddListener(OnValueChanged);

            Refresh();
        }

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

            // An index outside 0–3 passes null.
            QualityManager.SetQuality(quality);
        }
    }
}
