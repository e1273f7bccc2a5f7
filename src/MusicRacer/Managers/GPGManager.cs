/*
 * Signs the player in to Google Play Games. After a half-second delay it configures the platform
 * with saved games enabled and activates it, then waits another half second and authenticates. The
 * result is kept in IsAuthenticated, which other components poll, and raised through OnAuth for
 * handlers subscribed by then.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace MusicRacer.Managers
{
    public class GPGManager : MonoBehaviour
    {
        /// <summary>
        /// False until the authentication callback runs.
        /// </summary>
        public static bool IsAuthenticated { get; private set; }

        public static event Action<bool> OnAuth;
        
        // Start is called before the first frame update
        void Start()
        {
            StartCoroutine(LoginDelayed());
        }


        IEnumerator LoginDelayed()
        {
            yield return new WaitForSeconds(.5f);

            PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build());
            
            // Enable debugging output (recommended)
            PlayGamesPlatform.DebugLogEnabled = true;


            // Activate the Google Play Games platform
            PlayGamesPlatform.Activate();

            yield return new WaitForSeconds(.5f);
            
            PlayGamesPlatform.Instance.Authenticate(result =>
            {
                IsAuthenticated = result;
                 
                OnAuth?.Invoke(result);
            });
        }
    }
}
