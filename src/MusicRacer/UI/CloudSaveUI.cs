/*
 * Settings panel for cloud backup of PlayerStorage data. Each save or load builds a fresh
 * GPSCloudSave or GPSCloudLoad, turns loaderSpinner on, and turns it off again in the completion
 * handler. On each enable the spinner is reset, and the buttons are shown only when
 * InternetReachability.TestConnection returns true.
 */
using UnityEngine;
using MusicRacer.PlayerInfo;
using MusicRacer.Managers;
using UIUtils;

namespace MusicRacer.UI
{
    public class CloudSaveUI : SettingsElemUI
    {
        [SerializeField]
        private CanvasGroupASetter loaderSpinner;

        [SerializeField]
        private GameObject buttons;


        public void SaveToCloud()
        {
            var save = new GPSCloudSave();
            loaderSpinner.state = true;
            // Subscribed before SaveToCloud so the handler is in place when the save completes;
            // success and failure both just hide the spinner.
            save.OnSavingEndEvent += (result) =>
            {
                loaderSpinner.state = false;
            };
            save.SetDataToSave(PlayerStorage.GetSerializedData());
            save.SaveToCloud();
        }

        public void LoadFromCloud()
        {
            var load = new GPSCloudLoad();
            loaderSpinner.state = true;
            load.OnLoadingEndEvent += (data) =>
            {
                // A failed read (null) or an empty slot leaves local progress as it is.
                if (!string.IsNullOrEmpty(data))
                    PlayerStorage.CurrData = PlayerStorage.GetDeserializedData(data);
                loaderSpinner.state = false;
            };
            load.LoadFromCloud();
        }


        private void OnEnable()
        {
            loaderSpinner.ToMinNow();
            loaderSpinner.state = false;
            CheckInternet();
        }

        private void CheckInternet()
        {
            if(InternetReachability.TestConnection())
            {
                buttons.SetActive(true);
            }
            else
            {
                buttons.SetActive(false);
            }
        }

    }
}
