/*
 * Writes a string to a Google Play Games saved game. SetDataToSave and SetFilename set the state
 * that SaveToCloud uses, and SaveToCloud then opens the slot. OnSavingStart commits the UTF-8
 * bytes, and OnSavingEnd reports success or failure through OnSavingEndEvent. The data must be set
 * before SaveToCloud, because it is read only after the open completes. A failed open raises no
 * event.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using System.Text;
using UnityEngine;

namespace MusicRacer.Managers
{
    public class GPSCloudSave
    {
        private string filename = "music_racer_save";

        private string dataToSave;

        public event Action<bool> OnSavingEndEvent;


        public void SetDataToSave(string dataToSave)
        {
            this.dataToSave = dataToSave;
        }

        public void SetFilename(string filename)
        {
            this.filename = filename;
        }

        public void SaveToCloud()
        {
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, OnSavingStart);
        }



        private void OnSavingStart(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if(status == SavedGameRequestStatus.Success)
            {
                var client = PlayGamesPlatform.Instance.SavedGame;
                var updateParams = new SavedGameMetadataUpdate.Builder();
                // No metadata fields are set on the builder, so the update carries only the new
                // data.
                var updateRequest = updateParams.Build();
                byte[] data = Encoding.UTF8.GetBytes(dataToSave);
                client.CommitUpdate(game, updateRequest, data, OnSavingEnd);
            }
        }

        private void OnSavingEnd(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            if(status == SavedGameRequestStatus.Success)
            {
                OnSavingEndEvent?.Invoke(true);
            }
            else
            {
                OnSavingEndEvent?.Invoke(false);
            }
        }


    }
}
