using System.Collections;
using FMOD;
using UnityEngine;

namespace SoundUtils
{
    /// <summary>
    /// Plays one FMOD sound on one channel. SetSound opens the channel paused, so the channel is
    /// ready for DSPs before playback starts. Times and lengths are in PCM samples and seconds;
    /// the smooth times advance every frame between the mixer's position updates.
    /// </summary>
    public class AudioPlayer : MonoBehaviour
    {
        private float volume = 1f;
        private double smoothSec;

        public Sound SoundObj { get; private set; }
        public Channel ChannelObj { get; private set; }
        public int Frequency { get; private set; }
        public uint Length_pcm { get; private set; }

        public float Length_sec { get { return Frequency == 0 ? 0f : (float)Length_pcm / Frequency; } }

        public uint Time_pcm
        {
            get
            {
                uint position = 0;
                if (ChannelObj != null) ChannelObj.getPosition(out position, TIMEUNIT.PCM);
                return position;
            }
        }

        public float Time_sec { get { return Frequency == 0 ? 0f : (float)Time_pcm / Frequency; } }
        public double Time_sec_smooth { get { return smoothSec; } }
        public double Time_pcm_smooth { get { return smoothSec * Frequency; } }

        public float Volume
        {
            get { return volume; }
            set
            {
                volume = value;
                if (ChannelObj != null) ChannelObj.setVolume(value);
            }
        }

        public void SetSound(Sound sound)
        {
            if (ChannelObj != null) ChannelObj.stop();
            SoundObj = sound;
            sound.getDefaults(out float frequency, out _);
            Frequency = (int)frequency;
            sound.getLength(out uint length, TIMEUNIT.PCM);
            Length_pcm = length;
            FmodManager.fmodSystem.playSound(sound, null, true, out Channel channel);
            ChannelObj = channel;
            ChannelObj.setVolume(volume);
            smoothSec = 0;
        }

        /// <summary>Starts playback after delay seconds of game time.</summary>
        public void PlayDelayed(float delay)
        {
            StartCoroutine(PlayAfter(delay));
        }

        IEnumerator PlayAfter(float delay)
        {
            yield return new WaitForSeconds(delay);
            UnPause();
        }

        public void Pause()
        {
            ChannelObj.setPaused(true);
        }

        public void UnPause()
        {
            ChannelObj.setPaused(false);
        }

        public bool IsPaused()
        {
            ChannelObj.getPaused(out bool paused);
            return paused;
        }

        void Update()
        {
            if (ChannelObj == null) return;
            double actual = Time_sec;
            if (!IsPaused()) smoothSec += Time.unscaledDeltaTime;
            // Follows the mixer's position, snapping when they drift apart (a seek or a stall).
            if (System.Math.Abs(smoothSec - actual) > 0.1) smoothSec = actual;
            smoothSec = System.Math.Min(smoothSec, Length_sec);
        }

        void OnDestroy()
        {
            if (ChannelObj != null) ChannelObj.stop();
        }
    }
}
