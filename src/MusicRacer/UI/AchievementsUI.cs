/*
 * Shows the achievements button only while Google Play Games reports the player as signed in,
 * checking every 0.2 s of real time, and opens the platform's achievements screen on click.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;
using MusicRacer.Managers;
using UnityEngine.SocialPlatforms;

namespace MusicRacer.UI
{
    public class AchievementsUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject button;

        
        public void OnClick()
        {
            Social.ShowAchievementsUI();
        }
        
        void Start()
        {
            button.SetActive(false);
            StartCoroutine(CheckConnection());
        }


        IEnumerator CheckConnection()
        {
            button.SetActive(GPGManager.IsAuthenticated);
            yield return new WaitForSecondsRealtime(0.2f);
            
            // Each pass starts a fresh coroutine and then ends, so the check repeats for the
            // object's lifetime.
            StartCoroutine(CheckConnection());
        }
    }
}
