/*
 * Shows and edits the camera distance kept in PlayerPrefs under "CameraDistance", default 1.0.
 * Each enable reloads the value, and every change is clamped, saved and relabelled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI
{
    public class CameraDistanceUI : SettingsElemUI
    {
        [SerializeField]
        private Text valueText;

        private float currValue;


        public override void Refresh()
        {
            base.Refresh();

            currValue = PlayerPrefs.GetFloat("CameraDistance", 1.0f);
            SetValue(currValue);
        }

        public void ChangeValue(float delta)
        {
            SetValue(currValue + delta);
        }


        private void OnEnable()
        {
            Refresh();
        }

        private void SetValue(float f)
        {
            // Clamped to 1.0–3.0: from 2.8, ChangeValue(0.5) stores 3.0, and ChangeValue(-5) from
            // any value stores 1.0.
            currValue = Mathf.Clamp(f, 1.0f, 3.0f);
            PlayerPrefs.SetFloat("CameraDistance", currValue);
            PlayerPrefs.Save();
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            // The label shows one decimal, so 2.34 is displayed as 2.3.
            valueText.text = Math.Round(currValue, 1).ToString();
        }


    }
}
