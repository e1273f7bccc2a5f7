/*
 * Dropdown that reads and sets LeanLocalization.CurrentLanguage directly, with index 0 as
 * "English" and index 1 as "Russian". It keeps no PlayerPrefs value of its own.
 */
using UnityEngine;
using Lean.Localization;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class LanguageUI : SettingsElemUI
    {
        [SerializeField]
        private Dropdown dropdown;


        public override void Refresh()
        {
            base.Refresh();
            var val = LeanLocalization.CurrentLanguage;
            // Any other current language shows as index 0 and, through the invoke below, is
            // switched to English.
            var ind = 0;
            if(val == "English")
            {
                ind = 0;
            }
            else if(val == "Russian")
            {
                ind = 1;
            }
            dropdown.value = ind;
            dropdown.onValueChanged.Invoke(ind);
        }

        private void Start()
        {
            dropdown.onValueChanged.AddListener(OnValueChanged);
            // The listener comes first so that Refresh's invoke applies the language.
            Refresh();
        }

        private void OnValueChanged(int index)
        {
            string lang = null;
            if(index == 0)
            {
                lang = "English";
            }
            else if(index == 1)
            {
                lang = "Russian";
            }

            LeanLocalization.CurrentLanguage = lang;
        }
    }
}
