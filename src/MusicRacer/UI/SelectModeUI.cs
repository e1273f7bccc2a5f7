/*
 * Forwards the given mode string unchanged to uiModule.SelectMode and holds no state of its own.
 */
using UnityEngine;

namespace MusicRacer.UI
{
    public class SelectModeUI : MonoBehaviour
    {
        [SerializeField]
        private StartMenuUIModule uiModule;

        public void SelectMode(string mode)
        {
            uiModule.SelectMode(mode);
        }
    }
}
