/*
 * Shows the no-ads purchase button only while the internet is reachable and no-ads has not been
 * bought, rechecking every 0.2 s of real time; a click starts the purchase.
 */
using System.Collections;
using System.Collections.Generic;
using MusicRacer.Managers;
using MusicRacer.PlayerInfo;
using UnityEngine;

namespace MusicRacer.UI
{
    public class NoAdsUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject button;

        public void OnNoAdsClick()
        {
            IAPManager.instance.BuyNoAds();
            // Starts another checking chain next to the one from Start, so every click adds one
            // more.
            StartCoroutine(CheckAdsAsync());
        }

        // Start is called before the first frame update
        void Start()
        {
            StartCoroutine(CheckAdsAsync());
        }

        IEnumerator CheckAdsAsync()
        {
            if (InternetReachability.TestConnection())
            {
                if (PlayerStorage.CurrData.noAds)
                {
                    button.SetActive(false);
                }
                else
                {
                    button.SetActive(true);
                }
            }
            else
            {
                button.SetActive(false);
            }
            
            yield return new WaitForSecondsRealtime(0.2f);
            StartCoroutine(CheckAdsAsync());
        }
    }
}
