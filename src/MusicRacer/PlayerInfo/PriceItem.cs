using System;

namespace MusicRacer.PlayerInfo
{
    /// <summary>
    /// A character or level that the store sells: its unlock name, display alias, cost in coins and
    /// the achievement reported when it is unlocked.
    /// </summary>
    [Serializable]
    public class PriceItem
    {
        public string itemName;
        public string itemAlias;
        public int cost;
        public string achievement_id;
    }
}
