/*
 * A track-list state that shows TrackFinder.TracksData in random order, turning the shuffle image
 * on while active and restoring the full list on Exit.
 */
using StateMachines;
using System;
using UIUtils;
using UnityEngine;
using SoundUtils;

namespace MusicRacer.UI
{
    public class ShuffledTrackList : IState
    {
        public StateMachine Owner { get; set; }

        private SelectLocalTrackUI trackUI;
        private PageView pageView;
        private ImageColorSetter shuffleImage;

        private AudioTrackInfo[] shuffledTracks;

        public ShuffledTrackList(SelectLocalTrackUI trackUI, PageView pageView, ImageColorSetter shuffleImage)
        {
            this.trackUI = trackUI;
            this.pageView = pageView;
            this.shuffleImage = shuffleImage;
            // A copy is shuffled, leaving the shared TracksData order untouched; the same copy is
            // reshuffled on each Enter.
            shuffledTracks = (AudioTrackInfo[])TrackFinder.TracksData.Clone();
        }

        public void Enter()
        {
            shuffleImage.state = true;
            var rnd = new System.Random();
            rnd.Shuffle(shuffledTracks);

            trackUI.currentList = shuffledTracks;
            // ItemsCount is left as it is because the copy has the full list's length; the current
            // item index is kept.
            pageView.MoveTo(pageView.CurrItemIndex);
        }
        public void UpdateState()
        {
            return;
        }
        public int Exit()
        {
            shuffleImage.state = false;
            trackUI.currentList = TrackFinder.TracksData;
            pageView.MoveTo(pageView.CurrItemIndex);
            return 0;
        }
    }
}
