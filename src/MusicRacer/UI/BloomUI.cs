/*
 * Dropdown that shows and stores the bloom setting under the PlayerPrefs key "BloomCurrent", with
 * index 0 as "BloomHigh" and index 1 as "BloomLow".
 */
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class BloomUI : SettingsElemUI
    {

        [SerializeField]
        private Dropdown dropdown;


        public override void Refresh()
        {
            base.Refresh();
            var val = PlayerPrefs.GetString("BloomCurrent");
            // A missing or unrecognised stored value falls to index 0, so it is shown and written
            // back as "BloomHigh".
            var ind = 0;
            if(val == "BloomHigh")
            {
                ind = 0;
            }
            else if(val == "BloomLow")
            {
                ind = 1;
            }
            dropdown.value = ind;
            // Setting value fires onValueChanged only when the index changes, so this explicit
            // call makes OnValueChanged persist the shown choice every time.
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
                value = "BloomHigh";
            }
            else if(index == 1)
            {
                value = "BloomLow";
            }

            PlayerPrefs.SetString("BloomCurrent", value);
            PlayerPrefs.Save();
        }

    }
}
