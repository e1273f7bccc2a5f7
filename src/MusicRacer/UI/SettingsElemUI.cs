/*
 * Base for settings rows: holds the owning SettingsUI and an empty, overridable Refresh.
 */
using UnityEngine;
using MusicRacer.UI;

namespace MusicRacer.UI
{
    public class SettingsElemUI : MonoBehaviour
    {

        [SerializeField]
        protected SettingsUI settingsUI;


        public virtual void Refresh()
        {

        }


    }
}
