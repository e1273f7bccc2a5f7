/*
 * A button for one folder or audio file in BrowseLocalTrackUI: setting Path also sets the title,
 * and OnSelect raises OnSelectEvent with the item itself.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class TrackBrowserItem : MonoBehaviour
    {
        public bool isFolder;

        [SerializeField]
        private Text title;

        private string path;

        public event Action<TrackBrowserItem> OnSelectEvent;

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
                // isFolder must already be set; folders show "[+] " and their last path segment,
                // files their file name.
                if (isFolder)
                {
                    var dirInfo = new DirectoryInfo(path);
                    title.text = "[+] " + dirInfo.Name;
                }
                else
                    title.text = System.IO.Path.GetFileName(path);
            }
        }

        public void OnSelect()
        {
            OnSelectEvent?.Invoke(this);
        }
    }
}
