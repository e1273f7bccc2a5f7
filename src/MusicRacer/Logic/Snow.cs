/*
 * Every sixth frame, when the counter reaches 5, activates the particle object only if the SnowOn
 * preference (default 1) equals 1.
 */
using UnityEngine;

namespace MusicRacer.Logic
{

    public class Snow : MonoBehaviour
    {
        public GameObject ParticleSystem;

        private int framesCounter = 0;
        void Update()
        {
            if(framesCounter++ > 4)
            {
                ParticleSystem.SetActive(PlayerPrefs.GetInt("SnowOn", 1) == 1);
                framesCounter = 0;
            }
        }
    }
}
