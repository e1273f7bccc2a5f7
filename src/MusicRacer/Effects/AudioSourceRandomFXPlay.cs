/*
 * At start, unmutes this object's AudioSource only when the SoundFXOn preference is 1; unset or
 * any other value leaves the source as it is.
 */
using UnityEngine;

namespace MusicRacer.Effects
{
    public class AudioSourceRandomFXPlay : MonoBehaviour
    {
        AudioSource source;

        void Start()
        {
            if (PlayerPrefs.GetInt("SoundFXOn", 0) == 1)
            {
                source = GetComponent<AudioSource>();
                source.mute = false;
            }
            
        }
    }
}
