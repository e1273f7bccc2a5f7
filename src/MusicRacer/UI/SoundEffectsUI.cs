/*
 * Binds the sound-effects toggle to the "SoundFXOn" preference, which defaults to off.
 */
using UnityEngine;

namespace MusicRacer.UI
{
    public class SoundEffectsUI : SettingsElemUI
    {
        [SerializeField] private UnityEngine.UI.Toggle toggle = default;

        public override void Refresh()
        {
            base.Refresh();

            var state = PlayerPrefs.GetInt("SoundFXOn", 0) == 1;

            toggle.isOn = state;
            toggle.onValueChanged.Invoke(state);
        }

        void Start()
        {
            // The listener is added before Refresh, so the invoke in Refresh saves the loaded
            // value.
            toggle.onValueChanged.AddListener(OnValueChanged);

            Refresh();
        }

        void OnValueChanged(bool state)
        {
            PlayerPrefs.SetInt("SoundFXOn", state?1:0);
            PlayerPrefs.Save();
        }
    }
}
