/*
 * Browses the local file system for audio tracks. When CurrentFolderPath is null or empty, the
 * view lists the drives; otherwise it lists the subfolders and audio files of the current folder.
 * Each entry is a TrackBrowserItem: selecting one either moves into that folder or measures the
 * file with FMOD and hands it to uiModule as the chosen track. The folder and the list's scroll
 * position are kept in PlayerPrefs, so the browser reopens where it was left.
 */
using SoundUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using MusicRacer.Logic;

namespace MusicRacer.UI
{
    public class BrowseLocalTrackUI : MonoBehaviour
    {
        private string currentFolderPath;

        [SerializeField]
        private StartMenuUIModule uiModule;
        [SerializeField]
        private TrackBrowserItem item_prefab;
        [SerializeField]
        private Transform content;
        [SerializeField]
        private ScrollRect scrollView;
        [SerializeField]
        private Text pathLabel;

        private List<TrackBrowserItem> currentItems;

        public string CurrentFolderPath
        {
            get
            {
                return currentFolderPath;
            }
            set
            {
                currentFolderPath = value;
                // Each change is saved at once, including null after MoveUp passes a drive root;
                // on the next Start a null or vanished folder fails Directory.Exists and the Music
                // folder is used instead.
                PlayerPrefs.SetString("LastSelectedDirectory", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Returns a bitmask of drives that ShowDrives reads, bit 0 standing for A.
        /// </summary>
        [DllImport("IOLib_unity")]
        private static extern uint GetDirs();

        public void MoveUp()
        {
            if (!string.IsNullOrEmpty(CurrentFolderPath))
            {
                // GetParent returns null at a drive root such as C:\, which switches the view to
                // the drive list.
                var dirInfo = Directory.GetParent(CurrentFolderPath);
                if (dirInfo == null)
                    CurrentFolderPath = null;
                else CurrentFolderPath = dirInfo.FullName;
                UpdateView();
            }
        }

        // Use this for initialization
        void Start()
        {
            // Created before UpdateView, whose ClearView walks this list.
            currentItems = new List<TrackBrowserItem>();
            string lastPath = PlayerPrefs.GetString("LastSelectedDirectory", null);
            if (Directory.Exists(lastPath))
                CurrentFolderPath = lastPath;
            else CurrentFolderPath = EmbeddedSound.Instance.MyMusicPath;

            UpdateView();

            // The saved position is restored before the listener is added, so restoring it doesn't
            // write it straight back.
            var lastScrollPos = PlayerPrefs.GetFloat("LastLocalTrackScollValue", 0);
            scrollView.verticalNormalizedPosition = lastScrollPos;
            scrollView.onValueChanged.AddListener(SaveScrollPos);
        }

        private void SaveScrollPos(Vector2 pos)
        {
            // Only updates the in-memory preference; it reaches disk on a later PlayerPrefs.Save,
            // such as in OnDestroy or on the next folder change.
            PlayerPrefs.SetFloat("LastLocalTrackScollValue", scrollView.verticalNormalizedPosition);
        }

        private void OnDestroy()
        {
            PlayerPrefs.Save();
        }

        private void UpdateView()
        {
            ClearView();
            if (string.IsNullOrEmpty(CurrentFolderPath))
                ShowDrives();
            else ShowFolder(CurrentFolderPath);
            pathLabel.text = CurrentFolderPath;
        }
        private void ClearView()
        {
            for (int i = 0; i < currentItems.Count; i++)
                Destroy(currentItems[i].gameObject);
            currentItems.Clear();
        }
        private string Number2String(uint number)
        {
            // Maps a drive index to its letter counting from 65, the code of 'A': 2 gives "C".
            return Convert.ToChar(65 + number).ToString();
        }
        private void ShowDrives()
        {
            // Bit i of the mask marks drive letter i; a mask of 0b101 yields A:\ and C:\.
            uint drives = GetDirs();
            uint mask = 0x0001;
            List<string> letters = new List<string>();
            for (int i = 0; i < 26; i++)
            {
                if ((mask & drives) > 0)
                {
                    letters.Add(Number2String((uint)i) + ":\\");
                }
                mask = mask << 1;
            }
            for (int i = 0; i < letters.Count; i++)
            {
                CreateItem(letters[i], true);
            }
        }

        private void ShowFolder(string path)
        {
            string[] foldersPaths, filePaths;
            try
            {
                foldersPaths = Directory.GetDirectories(path);
                filePaths = Directory.GetFiles(path);
            }
            catch (UnauthorizedAccessException e)
            {
                // A folder without access rights shows empty; MoveUp still leaves it.
                Debug.LogError(e);
                return;
            }

            for (int i = 0; i < foldersPaths.Length; i++)
                CreateItem(foldersPaths[i], true);

            // Folders come first, then files whose name ends with one of the extensions; the match
            // is case-sensitive and has no dot, so song.MP3 is not listed.
            for (int i = 0; i < filePaths.Length; i++)
                if (extensions.Any(x => filePaths[i].EndsWith(x)))
                    CreateItem(filePaths[i], false);
        }

        string[] extensions = new string[] { "ogg", "mp3", "flac", "wav" };

        private TrackBrowserItem CreateItem(string path, bool isFolder)
        {
            // isFolder is set before Path because the Path setter reads it to pick the title
            // format; SetParent with false keeps the prefab's local layout inside content.
            var newItem = Instantiate(item_prefab);
            newItem.OnSelectEvent += OnSelect;
            newItem.isFolder = isFolder;
            newItem.Path = path;
            newItem.transform.SetParent(content, false);
            currentItems.Add(newItem);

            return newItem;
        }

        private void OnSelect(TrackBrowserItem item)
        {
            if (item.isFolder)
            {
                CurrentFolderPath = item.Path;
                UpdateView();
            }
            else
            {
                FMOD.Sound sound;
                // OPENONLY opens the file without loading its audio data, which is enough to read
                // the length in milliseconds; the sound is released right after, and the length is
                // passed on as text.
                FmodManager.fmodSystem.createSound(item.Path, FMOD.MODE.OPENONLY | FMOD.MODE.ACCURATETIME, out sound);
                sound.getLength(out var length, FMOD.TIMEUNIT.MS);
                sound.release();

                uiModule.SelectTrack(new AudioTrackInfo(item.Path, Path.GetFileName(item.Path), "", length.ToString()));
            }
        }
    }
}
