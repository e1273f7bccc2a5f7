/*
 * A track-list state that filters TrackFinder.TracksData by a query and writes the matches into
 * SelectLocalTrackUI.currentList, resizing the PageView to match. Enter does nothing, so
 * SelectLocalTrackUI calls UpdateSearch right after installing the state; Exit restores the full
 * list.
 */
using StateMachines;
using System;
using System.Collections.Generic;
using System.Linq;
using UIUtils;

namespace MusicRacer.UI
{
    public class SearchTrackList : IState
    {
        public StateMachine Owner { get; set; }

        private SelectLocalTrackUI trackUI;
        private PageView pageView;

        public SearchTrackList(SelectLocalTrackUI trackUI, PageView pageView)
        {
            this.trackUI = trackUI;
            this.pageView = pageView;
        }

        public void Enter()
        {

        }
        public void UpdateState()
        {
            return;
        }
        public int Exit()
        {
            trackUI.currentList = SoundUtils.TrackFinder.TracksData;
            pageView.ItemsCount = trackUI.currentList.Length;
            pageView.MoveTo(pageView.CurrItemIndex);
            return 0;
        }

        public void UpdateSearch(string str)
        {
            var resultList = new List<SoundUtils.AudioTrackInfo>();
            var allTracks = SoundUtils.TrackFinder.TracksData;
            // Keeps tracks whose title or artist contains the query in any letter case, in their
            // original order: "beat" matches a title of "Heartbeat".
            for (int i = 0; i < allTracks.Length; i++)
                if (allTracks[i].title.IndexOf(str, StringComparison.OrdinalIgnoreCase) >= 0 || allTracks[i].artist.IndexOf(str, StringComparison.OrdinalIgnoreCase) >= 0)
                    resultList.Add(allTracks[i]);
            trackUI.currentList = resultList.ToArray();
            pageView.ItemsCount = trackUI.currentList.Length;
            // Results start at the first item, while Exit keeps the current index.
            pageView.MoveTo(0);
        }
    }
}
