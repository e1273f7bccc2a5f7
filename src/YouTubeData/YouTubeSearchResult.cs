using System.Collections.Generic;

namespace YouTubeData
{
    /// <summary>The videos found by one search, in the page's order.</summary>
    public class YouTubeSearchResult
    {
        public List<YouTubeSearchItem> Items = new List<YouTubeSearchItem>();
    }
}
