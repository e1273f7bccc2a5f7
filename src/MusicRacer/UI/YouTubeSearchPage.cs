/*
 * Searches a video service, lists one preview per result, and turns a chosen result into a local
 * audio track for the track-selection UI. Start subscribes to the search's parsed-data event and
 * runs a first search, and each parsed result set becomes preview objects under the content
 * transform. Selecting a preview asks a media proxy for a media address, downloads those bytes to
 * a cache file and has FFmpeg convert them to WAV. When FFmpeg finishes, the WAV's length is read
 * through FMOD and the track is handed to the selection UI. Awake must set both cache paths before
 * any download.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using MusicRacer.Managers;
using SoundUtils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using YouTubeData;

namespace MusicRacer.UI
{
    public class YouTubeSearchPage : MonoBehaviour
    {
        public YouTubeSearch Search;
        /// <summary>
        /// Both paths are reused by every download, so each one overwrites the previous input and
        /// output files.
        /// </summary>
        private string inputPath;
        private string outputPath;

        [SerializeField]
        private SelectYouTubeTrackUI selectYouTubeTrackUI;

        [SerializeField]
        private Transform content;

        [SerializeField]
        private YouTubeVideoPreview preview_prefab;

        private YouTubeSearchResult lastSearchResult;
        /// <summary>
        /// Set when a download starts and read for the track title once conversion finishes.
        /// </summary>
        private YouTubeSearchItem lastSelectedItem;

        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public void PerformSearch(string request)
        {
            // Old previews are removed first; new ones appear only when the search raises its
            // parsed-data event.
            DestroyPreviews();
            Search.RequestSearch(request);
        }

        public async void DownloadAndSelectTrack(YouTubeSearchItem item)
        {
            lastSelectedItem = item;
            using UnityWebRequest request = UnityWebRequest.Get(PlayerPrefs.GetString("MediaProxyUrl", "http://203.0.113.10:3000/") + PlayerPrefs.GetString("VideoSiteWatchUrl", "https://www.youtube.com/watch?v=") + item.ID);
            await request.SendWebRequest();
            if (Failed(request)) return;

            using UnityWebRequest request2 = UnityWebRequest.Get(request.downloadHandler.text);
            request2.SetRequestHeader("Range", "bytes=0-1073741824");
            await request2.SendWebRequest();
            if (Failed(request2)) return;

            File.WriteAllBytes(inputPath, request2.downloadHandler.data);

            // Subscribing before entering the command ensures the finish event reaches this page.
            FFmpegUnityHandler.OnFinishEvent += OnFFmpegFinish;
            // -y lets FFmpeg overwrite an existing output file, and the output's .wav extension
            // selects the format.
            FFmpegUnityHandler.EnterCommand("-y -i " + inputPath + " " + outputPath);
        }

        /// <summary>A failed request is logged and the loading screen is taken down.</summary>
        private bool Failed(UnityWebRequest request)
        {
            if (!request.isNetworkError && !request.isHttpError) return false;
            Debug.LogError(request.error);
            selectYouTubeTrackUI.HideLoadingScreen();
            return true;
        }

        private void Awake()
        {
            inputPath = Application.temporaryCachePath + "/input.m4a";
            outputPath = Application.temporaryCachePath + "/output.wav";
        }

        private void Start()
        {
            Search.OnDataParsed += OnSearchFinish;
            PerformSearch("Xilent");
        }

        private void OnSearchFinish(YouTubeSearchResult result)
        {
            lastSearchResult = result;
            CreatePreviews();
        }

        private void OnFFmpegFinish()
        {
            // Unsubscribing keeps a later conversion from running this handler twice.
            FFmpegUnityHandler.OnFinishEvent -= OnFFmpegFinish;

            // The FMOD sound exists only to read its length in milliseconds and is released right
            // after.
            FMOD.Sound sound = SoundUtils.FmodManager.CreateSound(outputPath);
            uint length_MS;
            sound.getLength(out length_MS, FMOD.TIMEUNIT.MS);
            sound.release();

            AudioTrackInfo info = new AudioTrackInfo(outputPath, lastSelectedItem.Title, "", length_MS.ToString());
            selectYouTubeTrackUI.UIModule.SelectTrack(info);

            selectYouTubeTrackUI.HideLoadingScreen();
        }

        List<YouTubeVideoPreview> previews = new List<YouTubeVideoPreview>();
        private void CreatePreviews()
        {
            foreach (var item in lastSearchResult.Items)
            {
                YouTubeVideoPreview new_preview = Instantiate(preview_prefab);
                new_preview.Info = item;
                new_preview.transform.SetParent(this.content, false);
                // The loading screen shown here is hidden again by Failed or by OnFFmpegFinish.
                new_preview.OnSelectEvent += (x) => { selectYouTubeTrackUI.ShowLoadingScreen(); DownloadAndSelectTrack(x); };
                previews.Add(new_preview);
            }
        }

        private void DestroyPreviews()
        {
            for (int i = 0; i < previews.Count; i++)
            {
                Destroy(previews[i].gameObject);
            }
            previews.Clear();
        }
    }
}
