/*
 * Reads a Google Play Games saved game as UTF-8 text in two asynchronous steps. LoadFromCloud
 * opens the slot named by filename, and OnLoadingStart reads its bytes once the open succeeds.
 * OnLoadingEnd then raises OnLoadingEndEvent with the decoded string, or with null when the read
 * fails. A failed open, or an exception thrown while starting it, ends the chain without raising
 * the event.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using System.Text;
using UnityEngine;

namespace MusicRacer.Managers
{
    public class GPSCloudLoad
    {
        private string filename = "music_racer_save";

        public event Action<string> OnLoadingEndEvent;


        public void SetFilename(string filename)
        {
            this.filename = filename;
        }

        public void LoadFromCloud()
        {
            try
            {
                // Conflicting copies are resolved by keeping the one with the longest playtime.
                PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(filename,
                    DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, OnLoadingStart);
            }
            catch
            {
            }
        }



        private void OnLoadingStart(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if(status == SavedGameRequestStatus.Success)
            {
                PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, OnLoadingEnd);
            }
        }

        private void OnLoadingEnd(SavedGameRequestStatus status, byte[] data)
        {
            if(status == SavedGameRequestStatus.Success)
            {
                string dataString = Encoding.UTF8.GetString(data);
                OnLoadingEndEvent?.Invoke(dataString);
            }
            else
            {
                OnLoadingEndEvent?.Invoke(null);
            }
        }


    }
}
