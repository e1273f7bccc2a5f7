/*
 * Searches videos by loading a results page in a hidden web view. Once the page has loaded,
 * JavaScript sends the body HTML back with a marker in front, and only marked messages are parsed
 * with HtmlAgilityPack into items that go out through OnDataParsed. Awake must set up the browser
 * before RequestSearch is called.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using HtmlAgilityPack;

namespace YouTubeData
{
    public class YouTubeSearch : MonoBehaviour
    {
        [SerializeField] private WebViewObject browser;

        private const string PAGE_HTML_CODE = "PAGE_HTML_CODE";
        private static string BASE_URL => PlayerPrefs.GetString("VideoSiteSearchUrl", "https://m.youtube.com/results?search_query=");

        /// <summary>
        /// Act when data is loaded.
        /// </summary>
        public event Action<YouTubeSearchResult> OnDataParsed;

        public void RequestSearch(string keywords)
        {
            // Spaces encoded as %20 are turned into +, so "cat video" becomes "cat+video".
            var url = BASE_URL + Uri.EscapeDataString(keywords).Replace("%20", "+");

            browser.LoadURL(url); // => OnPageLoaded();
        }

        private void Awake()
        {
            browser.Init(OnJS, false, "", OnError, OnPageLoaded, true);
            // Margins are left 5, top 100, right 5 and bottom a quarter of the screen height.
            browser.SetMargins(5, 100, 5, Screen.height / 4);
            browser.SetVisibility(false);
        }

        private void ParseHTML(string str)
        {
            var document = new HtmlDocument();
            document.LoadHtml(str.Substring(PAGE_HTML_CODE.Length-1));

            var videoHtmlNodes = document.DocumentNode.SelectNodes("//ytm-app/div/ytm-search/ytm-section-list-renderer/lazy-list/ytm-item-section-renderer/lazy-list/ytm-compact-video-renderer/div/a");

            var result = new YouTubeSearchResult();

            // SelectNodes gives null when nothing matches, so count is 0 and an empty result is
            // still raised.
            int count = videoHtmlNodes == null ? 0 : videoHtmlNodes.Count;

            // Title and length are read inside each video's own renderer; a video with no duration
            // overlay, such as a live stream, gets an empty length.
            for (int i = 0; i < count; i++)
            {
                // Drops the first nine characters of the link, so an href like /watch?v=ID yields
                // ID.
                var id = videoHtmlNodes[i].Attributes["href"].Value.Substring(9);

                var titleHtmlNode = videoHtmlNodes[i].SelectSingleNode("../div/a/h4/span");
                var lengthHtmlNode = videoHtmlNodes[i].SelectSingleNode("div/div/ytm-thumbnail-overlay-time-status-renderer/span");

                result.Items.Add(new YouTubeSearchItem(id, titleHtmlNode?.InnerHtml ?? "", PlayerPrefs.GetString("VideoSiteThumbnailUrl", "https://i.ytimg.com/vi/") + id + "/sddefault.jpg", lengthHtmlNode?.InnerHtml ?? ""));
            }

            OnDataParsed?.Invoke(result);
        }
        private void OnJS(string str)
        {
            if (str.StartsWith(PAGE_HTML_CODE))
            {
                ParseHTML(str);
            }
        }

        private void OnError(string str)
        {
        }

        private void OnPageLoaded(string str)
        {
            // Unity.call hands the string to OnJS, the callback given to Init.
            browser.EvaluateJS(@"Unity.call('" + PAGE_HTML_CODE + @"' + document.body.innerHTML);");
        }
    }
}
