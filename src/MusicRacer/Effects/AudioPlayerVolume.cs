/*
 * Eases a volume value toward a target every frame and pushes it to the referenced AudioPlayer, so
 * setting TargetVolume fades the volume instead of jumping.
 */
using SoundUtils;
using UnityEngine;

namespace MusicRacer.Effects
{
    public class AudioPlayerVolume : MonoBehaviour
    {
        public float smoothSpeed;

        [SerializeField] private AudioPlayer _audioPlayerMonoBeh;
        [SerializeField] private float _currVolume;
        [SerializeField] private float _targetVolume;


        #region Props

        public AudioPlayer AudioPlayerMonoBeh { get { return _audioPlayerMonoBeh; } }

        public float CurrVolume { get { return _currVolume; } set { _currVolume = value; } }
        public float TargetVolume { get { return _targetVolume; } set { _targetVolume = value; } }



        #endregion




        void Update()
        {
            // The lerp factor is smoothSpeed times frame time: speed 5 at 0.02 s closes 10% of the
            // gap per frame; a factor of 1 or more snaps straight to the target.
            _currVolume = Mathf.Lerp(_currVolume, _targetVolume, smoothSpeed * Time.deltaTime);

            _audioPlayerMonoBeh.Volume = _currVolume;
        }
    }
}
