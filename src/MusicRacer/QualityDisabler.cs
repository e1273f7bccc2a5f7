/*
 * Hides its GameObject while the current quality level is one of targetQuality and shows it
 * otherwise; it registers for changes in Awake, applies the current level in Start and unregisters
 * when destroyed.
 */
using System.Collections.Generic;
using MusicRacer.Managers;
using UnityEngine;

namespace MusicRacer
{
    public class QualityDisabler : MonoBehaviour, IQualityObserver
    {
        public string[] targetQuality;

        private System.Collections.Generic.LinkedListNode<IQualityObserver> node;
        
        public void OnQualityChange()
        {
            string qual = QualityManager.CurrQuality;

            // Switched on first so a change away from a listed level brings the object back; it
            // stays registered while inactive.
            gameObject.SetActive(true);
            for (int i = 0; i < targetQuality.Length; i++)
            {
                if (targetQuality[i] == qual)
                {
                    gameObject.SetActive(false);
                    return;
                }
            }
        }

        private void Awake()
        {
            node = QualityManager.AddObserver(this);
        }

        
        void Start()
        {
            OnQualityChange();
        }


        private void OnDestroy()
        {
            if (node != null)
            {
                QualityManager.RemoveObserver(node);
            }
        }
    }
}
