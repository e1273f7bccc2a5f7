/*
 * Displays one search result row. Assigning Info sets the title and length at once, then downloads
 * the thumbnail asynchronously and shows it as a sprite. OnSelect raises OnSelectEvent with the
 * current item, and OnDestroy frees the downloaded texture and sprite.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace MusicRacer.UI
{
    public class YouTubeVideoPreview : MonoBehaviour
    {
        public Image Thumbnail;
        public Text Title;
        public Text Length;

        public event Action<YouTubeData.YouTubeSearchItem> OnSelectEvent;

        private YouTubeData.YouTubeSearchItem info;
        private Sprite downloadedSprite;
        public YouTubeData.YouTubeSearchItem Info
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
                // This is an async void call, so the setter returns before the thumbnail arrives.
                UpdateByInfoAsync(info);
            }
        }

        public void OnSelect()
        {
            OnSelectEvent?.Invoke(info);
        }

        private async void UpdateByInfoAsync(YouTubeData.YouTubeSearchItem info)
        {
            Title.text = info.Title;
            Length.text = info.Length;

            // The request is disposed when the method returns, on every path.
            using var loader = UnityWebRequestTexture.GetTexture(info.ImageURL);
            await loader.SendWebRequest();
            // A new search may have destroyed this row meanwhile, or the download failed.
            if (this == null || loader.isNetworkError || loader.isHttpError) return;
            var tex2d = ((DownloadHandlerTexture)loader.downloadHandler).texture;
            // The rect covers the whole texture and the pivot is its bottom-left corner, so a
            // 320x180 image gives a 320x180 sprite.
            var sprite = Sprite.Create(tex2d, new Rect(Vector2.zero, new Vector2(tex2d.width, tex2d.height)), Vector2.zero);
            Thumbnail.sprite = downloadedSprite = sprite;
        }

        private void OnDestroy()
        {
            // The downloaded thumbnail's texture and sprite belong to this row alone.
            if (downloadedSprite != null)
            {
                Destroy(downloadedSprite.texture);
                Destroy(downloadedSprite);
            }
        }
    }
}
