/*
 * Asks for ad-personalization consent once: Start opens the window only if nothing is stored under
 * GDPR_Consent, and SetConsent saves the chosen value and closes the window. AppodealAdManager
 * reads 0 as refusal and any other stored value as consent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MusicRacer.UI
{
    public class GDPRConsentUI : MonoBehaviour
    {
        public void SetConsent(int state)
        {
            PlayerPrefs.SetInt("GDPR_Consent", state);
            PlayerPrefs.Save();
            
            HideWindow();
        }
        
        [SerializeField]
        private UIUtils.CanvasGroupASetter window;
        
        void Start()
        {
            CheckConsent();
        }

        void CheckConsent()
        {
            window.gameObject.SetActive(false);
            if (PlayerPrefs.GetInt("GDPR_Consent", -1) == -1)
            {
                ShowWindow();
            }
            else
            {
                window.gameObject.SetActive(false);
            }
        }

        void ShowWindow()
        {
            window.ToMinNow();
            window.state = true;
            window.gameObject.SetActive(true);
        }

        void HideWindow()
        {
            window.state = false;
            // The GameObject is switched off one scaled second after the state change; while
            // timeScale is 0 that wait never ends.
            StartCoroutine(DeactivateWindowDelayed());
        }

        IEnumerator DeactivateWindowDelayed()
        {
            yield return new WaitForSeconds(1f);
            window.gameObject.SetActive(false);
        }
    }
}
