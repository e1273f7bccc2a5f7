/*
 * Merges cloud-saved player data with local data once the player is authenticated. Awake
 * subscribes OnAuth, so each successful sign-in starts SyncWithCloud, which CarElementsLoader also
 * calls after a purchase. The sync loads the cloud copy, merges it with PlayerStorage.CurrData,
 * makes the result current and uploads it; unauthenticated calls do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

using MusicRacer.PlayerInfo;
using System;

namespace MusicRacer.Managers
{
    public class GPGAutoCloudSaving : SingletonMonoBeh<GPGAutoCloudSaving>
    {
        public static event Action<string> OnSyncEnd;

        public static void SyncWithCloud(Action<PlayerData> OnCloudLoaded = null, Action<PlayerData> OnResolved = null)
        {
            if (GPGManager.IsAuthenticated)
            {
                GPSCloudLoad load = new GPSCloudLoad();
                load.OnLoadingEndEvent += (string data) =>
                {
                    PlayerData cloudData = PlayerStorage.GetDeserializedData(data);
                    OnCloudLoaded?.Invoke(cloudData);
                    PlayerData localData = PlayerStorage.CurrData;

                    PlayerData resolved = ResolveConflicts(cloudData, localData);

                    GPSCloudSave save = new GPSCloudSave();
                    save.OnSavingEndEvent += (result) => { };

                    // OnResolved runs before CurrData is replaced, and the replacement must come
                    // before GetSerializedData, which serializes CurrData.
                    OnResolved?.Invoke(resolved);
                    PlayerStorage.CurrData = resolved;

                    save.SetDataToSave(PlayerStorage.GetSerializedData());
                    save.SaveToCloud();
                };
                // Adds the handlers OnSyncEnd holds at this moment, so handlers subscribed later
                // miss this sync; they receive the raw loaded string.
                load.OnLoadingEndEvent += OnSyncEnd;
                load.LoadFromCloud();
            }
        }
        /// <summary>
        /// Coins take the larger value, e.g. cloud 120 and local 80 give 120; unlocked levels and
        /// characters are unions with duplicates dropped; charactersInfo and favTracks come from
        /// local data; noAds is set if either side has it.
        /// </summary>
        private static PlayerData ResolveConflicts(PlayerData remoteData, PlayerData localData)
        {
            PlayerData resolved = new PlayerData();

            resolved.coins = Mathf.Max(remoteData.coins, localData.coins);

            HashSet<string> levels = new HashSet<string>();
            foreach (string i in remoteData.unlockedLevels)
            {
                levels.Add(i);
            }

            foreach (string i in localData.unlockedLevels)
            {
                levels.Add(i);
            }

            resolved.unlockedLevels.AddRange(levels);

            HashSet<string> characters = new HashSet<string>();
            foreach (string i in remoteData.unlockedCharacters)
            {
                characters.Add(i);
            }

            foreach (string i in localData.unlockedCharacters)
            {
                characters.Add(i);
            }
            resolved.unlockedCharacters.AddRange(characters);

            resolved.charactersInfo = localData.charactersInfo;

            resolved.favTracks = localData.favTracks;

            resolved.noAds = remoteData.noAds || localData.noAds;

            return resolved;
        }


        private void Awake()
        {
            GPGManager.OnAuth += OnAuth;
        }

        void OnAuth(bool result)
        {
            if (result)
                SyncWithCloud();
        }
    }
}
