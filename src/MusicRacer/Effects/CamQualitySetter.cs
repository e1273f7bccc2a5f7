/*
 * Registers with QualityManager as a quality observer on Awake and removes itself on destroy. On
 * start and on each quality change it turns off the assigned Bloom's full-resolution mode.
 */
using System.Collections.Generic;
using Kino;

using UnityEngine;

using MusicRacer.Managers;

namespace MusicRacer.Effects
{
    public class CamQualitySetter : MonoBehaviour, IQualityObserver
    {
        public Bloom bloomEffect;
        public GaussianBlur gaussianBlurEffect;

        /// <summary>
        /// The node returned on registration, kept so OnDestroy can hand the same node back for
        /// removal.
        /// </summary>
        LinkedListNode<IQualityObserver> node;
        public void OnQualityChange()
        {
            if(bloomEffect != null)
            {
                bloomEffect.fullRes = false;
            }
            
        }

        private void Awake()
        {
            this.node = QualityManager.AddObserver(this);
        }

        private void Start()
        {
            OnQualityChange();
        }

        private void OnDestroy()
        {
            if(this.node != null)
            {
                QualityManager.RemoveObserver(this.node);
            }
        }
    }
}
