using UnityEngine;
using YouTubeData;

namespace MusicRacer.UI
{
    /// <summary>
    /// The first page of the video tracks: the previews of a search for popular music, made with the
    /// search page's own search and preview classes. Picking one downloads it through the search page.
    /// </summary>
    public class YouTubePopularPage : MonoBehaviour
    {
        public YouTubeSearch Search;
        public string query = "popular music";

        [SerializeField]
        private SelectYouTubeTrackUI selectYouTubeTrackUI;
        [SerializeField]
        private YouTubeSearchPage searchPage;
        [SerializeField]
        private Transform content;
        [SerializeField]
        private YouTubeVideoPreview preview_prefab;

        private bool requested;

        public void Show()
        {
            gameObject.SetActive(true);
            if (requested) return;
            requested = true;
            Search.OnDataParsed += OnSearchFinish;
            Search.RequestSearch(query);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void OnSearchFinish(YouTubeSearchResult result)
        {
            Search.OnDataParsed -= OnSearchFinish;
            foreach (var item in result.Items)
            {
                var preview = Instantiate(preview_prefab);
                preview.Info = item;
                preview.transform.SetParent(content, false);
                preview.OnSelectEvent += x => { selectYouTubeTrackUI.ShowLoadingScreen(); searchPage.DownloadAndSelectTrack(x); };
            }
        }
    }
}
