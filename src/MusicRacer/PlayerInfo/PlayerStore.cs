/*
 * Singleton store that unlocks characters and levels by name in exchange for coins held in
 * PlayerStorage.CurrData. A purchase succeeds only when the name is not yet unlocked and coins
 * cover the cost. It then deducts the coins, records the name, saves locally, and asks
 * GPGAutoCloudSaving.SyncWithCloud to subtract the same cost from the cloud data. Start adds the
 * default characters and levels to the unlocked lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Purchasing;

using MusicRacer.Managers;

namespace MusicRacer.PlayerInfo
{
    public class PlayerStore : SingletonMonoBeh<PlayerStore>
    {
        public List<PriceItem> defaultCharacters;
        public List<PriceItem> defaultLevels;

        public bool TryBuyCharacter(PriceItem characterItem)
        {
            var currData = PlayerStorage.CurrData;
            // Equal funds are enough: 100 coins against a cost of 100 leaves 0. An already owned
            // item returns false without spending.
            if (!(currData.unlockedCharacters.Contains(characterItem.itemName)) && (currData.coins >= characterItem.cost))
            {
                currData.coins -= characterItem.cost;
                currData.unlockedCharacters.Add(characterItem.itemName);
                PlayerStorage.SaveLocal();

                // The callback receives the cloud copy of the data and subtracts the same cost
                // from it.
                GPGAutoCloudSaving.SyncWithCloud( ( cloudData)=>
                { 
                
                 cloudData.coins -= characterItem.cost;

                },null);

                return true;
            }
            return false;
        }

        public bool TryBuyLevel(PriceItem levelItem)
        {
            var currData = PlayerStorage.CurrData;

            if (!(currData.unlockedLevels.Contains(levelItem.itemName)) && (currData.coins >= levelItem.cost))
            {
                currData.coins -= levelItem.cost;
                currData.unlockedLevels.Add(levelItem.itemName);
                PlayerStorage.SaveLocal();

                GPGAutoCloudSaving.SyncWithCloud( ( cloudData)=>
                    {

                        cloudData.coins -= levelItem.cost;

                    },null);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Ownership is checked by itemName only, so two PriceItems with the same name count as the
        /// same item.
        /// </summary>
        public bool CheckCharacter(PriceItem characterItem)
        {
            return PlayerStorage.CurrData.unlockedCharacters.Contains(characterItem.itemName);
        }

        public bool CheckLevel(PriceItem levelItem)
        {
            return PlayerStorage.CurrData.unlockedLevels.Contains(levelItem.itemName);
        }

        void Start()
        {
            var currData = PlayerStorage.CurrData;
            // Contains checks keep each name in the list once. These additions are not saved here.
            for (int i = 0; i < defaultCharacters.Count; i++)
            {
                if (!currData.unlockedCharacters.Contains(defaultCharacters[i].itemName))
                {
                    currData.unlockedCharacters.Add(defaultCharacters[i].itemName);
                }
            }
            for (int i = 0; i < defaultLevels.Count; i++)
            {
                if (!currData.unlockedLevels.Contains(defaultLevels[i].itemName))
                {
                    currData.unlockedLevels.Add(defaultLevels[i].itemName);
                }
            }
        }
    }
}
