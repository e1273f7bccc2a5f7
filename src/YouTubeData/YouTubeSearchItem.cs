/*
 * Holds one search hit as public fields: video ID, title, thumbnail URL and length text, all set
 * by the constructor.
 */
using UnityEngine;

namespace YouTubeData
{
    /// <summary>
    /// YouTube search item.
    /// </summary>
    public class YouTubeSearchItem
    {
        public string ID;
        public string Title;
        public string ImageURL;
        public string Length;

        public YouTubeSearchItem(string id, string title, string imageURL, string length)
        {
            ID = id;
            Title = title;
            ImageURL = imageURL;
            Length = length;
        }

        public override string ToString()
        {
            // The value labelled "URL:" is the ID, not ImageURL.
            return "Title: " + this.Title + "URL: " + this.ID + "Len: " + this.Length;
        }
    }
}
