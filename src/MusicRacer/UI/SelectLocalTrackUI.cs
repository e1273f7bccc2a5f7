/*
 * Shows the local tracks found by TrackFinder in a paged list and lets the player pick one. A
 * state machine decides what currentList holds. With no state it is the full TracksData, while the
 * favorites, shuffle and search states each put their own array into currentList and restore the
 * full list in Exit. PageView builds rows through ElemConstructor and fills them through
 * ElemInitializer from currentList by index, so its item count has to match currentList's length.
 */
using MusicRacer.PlayerInfo;
using SoundUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using UIUtils;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class FavTrackList : StateMachines.IState
    {
        public StateMachines.StateMachine Owner { get; set; }

        private SelectLocalTrackUI trackUI;
        private PageView pageView;
        private ImageColorSetter favImage;

        public FavTrackList(SelectLocalTrackUI trackUI, PageView pageView, ImageColorSetter favImage)
        {
            this.trackUI = trackUI;
            this.pageView = pageView;
            this.favImage = favImage;
        }

        public void Enter()
        {
            // Marks the favorites button as active; Exit turns it off again.
            favImage.state = true;
            var favTracksList = new List<AudioTrackInfo>();
            var allTracks = TrackFinder.TracksData;
            var favTracksDict = PlayerStorage.CurrData.favTracks;

            // Keeps TracksData order and matches by path alone; the stored value is ignored, and
            // TrackListElem stores an empty string there.
            for (int i = 0; i < allTracks.Length; i++)
                if (favTracksDict.ContainsKey(allTracks[i].path))
                    favTracksList.Add(allTracks[i]);

            trackUI.currentList = favTracksList.ToArray();
            pageView.ItemsCount = trackUI.currentList.Length;
            // Stays at the current item index instead of returning to the start.
            pageView.MoveTo(pageView.CurrItemIndex);
        }
        public void UpdateState()
        {
            return;
        }
        public int Exit()
        {
            favImage.state = false;
            trackUI.currentList = TrackFinder.TracksData;
            pageView.ItemsCount = trackUI.currentList.Length;
            pageView.MoveTo(pageView.CurrItemIndex);
            return 0;
        }
    }

    public class SelectLocalTrackUI : MonoBehaviour
    {
        #region Data
        [HideInInspector]
        public AudioTrackInfo[] currentList;
        #endregion
        #region Events
        public event Action<TrackListElem> OnSelectElemEvent;
        public event Action<AudioTrackInfo> OnSelectInfoEvent;
        #endregion
        #region Fields
        [SerializeField]
        private StartMenuUIModule uiModule;
        [SerializeField]
        private TrackListElem trackListElem_prefab;
        [SerializeField]
        private PageView pageView;
        [SerializeField]
        private ImageColorSetter shuffleImage;
        [SerializeField]
        private ImageColorSetter favImage;
        [SerializeField]
        private InputField searchField;
        [SerializeField]
        private GameObject emptyLabel;
        #endregion

        private StateMachines.StateMachine pageViewMachine;
        #region Methods
        public void ShuffleToggle()
        {
            // The type check is exact, so toggling while another state such as favorites is active
            // replaces it with a new shuffle state instead of clearing it.
            if (pageViewMachine.State != null && pageViewMachine.State.GetType() == typeof(ShuffledTrackList))
                pageViewMachine.State = null;
            else
                pageViewMachine.State = new ShuffledTrackList(this, pageView, shuffleImage);
        }
        public void FavToggle()
        {
            if (pageViewMachine.State != null && pageViewMachine.State.GetType() == typeof(FavTrackList))
                pageViewMachine.State = null;
            else
                pageViewMachine.State = new FavTrackList(this, pageView, favImage);
        }
        private void SearchUpdate(string str)
        {
            // Empty text ends only a running search; empty text while favorites or shuffle is
            // active changes nothing. Typing "a" then "ab" creates one SearchTrackList on "a" and
            // refreshes it with "ab".
            if (str == "" && pageViewMachine.State != null && pageViewMachine.State.GetType() == typeof(SearchTrackList))
            {
                pageViewMachine.State = null;
            }
            else if (str != "")
            {
                if (pageViewMachine.State == null || pageViewMachine.State.GetType() != typeof(SearchTrackList))
                {
                    var searchState = new SearchTrackList(this, pageView);
                    pageViewMachine.State = searchState;
                    // Called after the assignment because SearchTrackList.Enter does nothing and
                    // the results are set here.
                    searchState.UpdateSearch(str);
                }
                else ((SearchTrackList)pageViewMachine.State).UpdateSearch(str);
            }
        }

        private void OnEnable()
        {
            // Setup runs only on the first enable, so re-enabling adds no second search listener;
            // the empty label is refreshed on every enable.
            if (!pageView.IsInitialized)
            {
                pageViewMachine = new StateMachines.StateMachine();
                searchField.onValueChanged.AddListener(SearchUpdate);
                currentList = TrackFinder.TracksData;
                pageView.Init(trackListElem_prefab, currentList.Length, ElemConstructor, ElemInitializer);
            }
            emptyLabel.SetActive(TrackFinder.TracksData.Length == 0);
        }

        private void Start()
        {
            StartCoroutine(LoadTrackListDelayed(0.5f));
        }
        private IEnumerator LoadTrackListDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);
            pageView.MoveBack();
        }

        private TrackListElem ElemConstructor()
        {
            var newElem = Instantiate(trackListElem_prefab);
            return newElem;
        }
        private void ElemInitializer(MonoBehaviour obj, int index)
        {
            // Reading currentList[index] relies on the page count having been set from
            // currentList's length.
            TrackListElem elem = (TrackListElem)obj;
            elem.Data = currentList[index];
            // Listeners are cleared first so an element initialized again keeps one handler; the
            // lambda captures the element, so a click reads its Data at click time.
            elem.button.onClick.RemoveAllListeners();
            elem.button.onClick.AddListener(() => OnSelectTrackHandler(elem));
        }
        private void OnSelectTrackHandler(TrackListElem elem)
        {
            // Listeners are notified before uiModule receives the chosen track.
            OnSelectElemEvent?.Invoke(elem);
            OnSelectInfoEvent?.Invoke(elem.Data);
            uiModule.SelectTrack(elem.Data);
        }
        #endregion
    }
}
