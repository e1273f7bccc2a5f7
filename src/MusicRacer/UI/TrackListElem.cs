/*
 * One row of the local track list: assigning Data redraws title, artist, favorite state and
 * duration. ToggleFav adds or removes the track's path in the PlayerStorage favorites, saves, and
 * redraws.
 */
using MusicRacer.PlayerInfo;
using SoundUtils;
using StateMachines;
using System;
using System.Collections.Generic;
using UIUtils;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class TrackListElem : MonoBehaviour
    {
        public Button button;

        public RectTransform title_tr;
        public RectTransform artist_tr;
        public RectTransform time_tr;

        public Text title;
        public Text artist;
        public Text time;

        public ImageColorSetter favImg;

        private AudioTrackInfo _Data;
        public AudioTrackInfo Data
        {
            get { return _Data; }
            set { _Data = value; UpdateUI(); }
        }

        public void ToggleFav()
        {
            // Favorites are keyed by path with an empty-string value; only the key matters to
            // IsFav.
            if (IsFav())
                PlayerStorage.CurrData.favTracks.Remove(_Data.path);
            else PlayerStorage.CurrData.favTracks.Add(_Data.path, "");
            PlayerStorage.SaveLocal();
            UpdateUI();
        }
        public bool IsFav()
        {
            return PlayerStorage.CurrData.favTracks.ContainsKey(_Data.path);
        }
        public void UpdateUI()
        {
            title.text = _Data.title;
            artist.text = _Data.artist;
            favImg.state = IsFav();
            int ms = 0;
            // time_ms holds milliseconds as text: "215000" becomes 3:35. Text that doesn't parse
            // leaves the previous time shown.
            if (Int32.TryParse(_Data.time_ms, out ms))
            {
                TimeSpan res = TimeSpan.FromMilliseconds(ms);
                // Minutes are not wrapped into hours, so a one-hour track shows 60:00.
                time.text = (int)res.TotalMinutes + ":" + res.Seconds.ToString("00");
            }
        }
    }
}
