/*
 * Switches the YouTube track screen between a popular page and a search page through a state
 * machine. Each page is wrapped in a small state that shows it on Enter and hides it on Exit. The
 * machine is built in Awake so the public methods work by the time Start opens the search page. A
 * loading window is toggled separately, outside the states.
 */
using StateMachines;
using UnityEngine;

namespace MusicRacer.UI
{
    public class SelectYouTubeTrackUI : MonoBehaviour
    {
        private class PopularPageState : IState
        {
            public StateMachine Owner { get; set; }

            public YouTubePopularPage PopularPage { get; set; }

            public PopularPageState(YouTubePopularPage popularPage)
            {
                PopularPage = popularPage;
            }

            public void Enter()
            {
                PopularPage.Show();
            }

            public int Exit()
            {
                PopularPage.Hide();
                return 0;
            }

            public void UpdateState()
            {
            }
        }

        private class SearchPageState : IState
        {
            public StateMachine Owner { get; set; }
            public YouTubeSearchPage SearchPage { get; set; }

            public SearchPageState(YouTubeSearchPage searchPage)
            {
                SearchPage = searchPage;
            }

            public void Enter()
            {
                SearchPage.Show();
            }

            public int Exit()
            {
                SearchPage.Hide();
                return 0;
            }

            public void UpdateState()
            {
            }
        }

        public StartMenuUIModule UIModule;
        [SerializeField]
        private YouTubePopularPage popularPage;
        [SerializeField]
        private YouTubeSearchPage searchPage;
        [SerializeField]
        private GameObject loadingWindow;

        private StateMachine stateMachine;

        public void SubmitSearchRequest(string request)
        {
            // The search page becomes the current state before the request runs.
            ShowSearchPage();
            searchPage.PerformSearch(request);
        }
        public void ShowPopularPage()
        {
            // Each call installs a new state object, even when that page is already showing.
            var state = new PopularPageState(popularPage);
            stateMachine.State = state;
        }
        public void ShowSearchPage()
        {
            var state = new SearchPageState(searchPage);
            stateMachine.State = state;
        }
        public void ShowLoadingScreen()
        {
            // Independent of the page states, so it can cover either page.
            loadingWindow.SetActive(true);
        }
        public void HideLoadingScreen()
        {
            loadingWindow.SetActive(false);
        }

        private void Awake()
        {
            // Created in Awake, before any Start runs, so Show methods called from other
            // components' Start find it ready.
            stateMachine = new StateMachine();
        }

        // Use this for initialization
        void Start()
        {
            ShowSearchPage();
        }
    }
}
