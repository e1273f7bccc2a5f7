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

        public YouTubeSearchItem(string url, string title, string imageURL, string length)
        {
            // Holds the url argument as given. The search passes the id cut from the link, not a
            // full address.
            ID = url;
            Title = title;
            ImageURL = imageURL;
            Length = length;
        }

        public override string ToString()
        {
            // Labels are joined without separators.
            return "Title: " + this.Title + "URL: " + this.ID + "Len: " + this.Length;
        }
    }
}
