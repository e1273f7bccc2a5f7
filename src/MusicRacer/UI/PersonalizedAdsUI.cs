/*
 * Shows and stores the personalised-ads consent as a PlayerPrefs int, 1 for on and 0 for off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class PersonalizedAdsUI : SettingsElemUI
    {
        [SerializeField] private Toggle toggle = default;

        public override void Refresh()
        {
            base.Refresh();

            int pref = PlayerPrefs.GetInt("GDPR_Consent", -1);
            // An unset key (-1) shows as off; any other stored value leaves the toggle as it was.
            if (pref == 0 || pref == -1)
            {
                toggle.isOn = false;
            }
            else if (pref == 1)
            {
                toggle.isOn = true;
            }

            // Fired by hand because assigning an unchanged isOn raises no event. This writes the
            // shown value back, so an unset key is saved as 0.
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
}
