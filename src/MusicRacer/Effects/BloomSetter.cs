/*
 * Sets this object's Bloom intensity once at start from the BloomCurrent preference. BloomHigh,
 * also the default when unset, uses intens_high, and BloomLow uses intens_low. Any other value
 * leaves the intensity unchanged.
 */
using Kino;
using UnityEngine;

namespace MusicRacer.Effects
{
    public class BloomSetter : MonoBehaviour
    {
        Bloom bloomEffect;

        public float intens_high = 2f;
        public float intens_low = 1f;
        
        private void Start()
        {
            bloomEffect = GetComponent<Bloom>();

            string currBloom = PlayerPrefs.GetString("BloomCurrent", "BloomHigh");
            if (currBloom == "BloomHigh")
            {
                bloomEffect.intensity = intens_high;
            }
            else if(currBloom == "BloomLow")
            {
                bloomEffect.intensity = intens_low;
            }

        }

       
    }
}
