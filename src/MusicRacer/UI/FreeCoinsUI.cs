/*
 * Plays a rewarded video worth 100 coins on click, even for players who bought no-ads, because it
 * goes through TryShowRewardedVideoAlways; the RAM check still applies.
 */
using System.Collections;
using System.Collections.Generic;
using MusicRacer.Managers;
using UnityEngine;

namespace MusicRacer.UI
{
    public class FreeCoinsUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject button;
        public void OnButtonClick()
        {
            AppodealAdManager.TryShowRewardedVideoAlways(100);
        }
        
        
        // Start is called before the first frame update
        void Start()
        {
            StartCoroutine(CheckAdsLoaded());
        }

        IEnumerator CheckAdsLoaded()
        {
            yield return new WaitForSeconds(1);
            
            StartCoroutine(CheckAdsLoaded());
        }
        
        
    }
}
