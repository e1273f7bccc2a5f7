/*
 * Scores a race from the content the character touches and decides when it ends. OnDetected,
 * subscribed by MusicalLevelLogic to the character's detector, adds ScoreCost to Scores and Combo
 * for each crystal. For each pillar it mutes the player, subtracts PillarCost, resets Combo, marks
 * the race unclear and vibrates. In Free and Cinematic modes nothing is counted, but the objects
 * are still destroyed. EndScreenUI polls IsOutro and then reads GetStarsCount, Scores and Combo.
 * Logic must be set before any detection, since its setter fetches the AudioPlayerVolume that
 * OnDetected uses.
 */
using MusicRacer.Characters;
using MusicRacer.Effects;
using MusicRacer.LevelModules.LevelContents;
using MusicRacer.UI.Modules.SplineCarModules;
using SoundUtils;
using System;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class MusicalLevelJudge : MonoBehaviour
    {
        [SerializeField] int _scoreCost = 2;
        [SerializeField] int _pillarCost = 20;

        /// <summary>
        /// Handle to the Android vibrator plugin. It stays null if InitVibrator fails, and Vibrate
        /// then only logs the resulting exception.
        /// </summary>
        AndroidJavaClass androidUtils;

        public MusicalLevelLogic Logic
        {
            get
            {
                return _logic;
            }
            set
            {
                _logic = value;
                // Requires AudioPlayerObj to carry an AudioPlayerVolume; otherwise volumeSetter is
                // null and the first counted pillar hit throws.
                volumeSetter = Logic.AudioPlayerObj.GetComponent<AudioPlayerVolume>();
            }
        }

        public int Scores { get; private set; }
        public int Combo { get; private set; }
        public int ScoreCost
        {
            get
            {
                return _scoreCost;
            }
            set
            {
                _scoreCost = value;
            }
        }
        public int PillarCost
        {
            get
            {
                return _pillarCost;
            }
            set
            {
                _pillarCost = value;
            }
        }

        public int CrystalsCount { get; private set; }

        /// <summary>
        /// True from Awake until the first counted pillar hit; nothing here sets it back.
        /// </summary>
        public bool IsClearRace { get; private set; }

        AudioPlayerVolume volumeSetter;
        MusicalLevelLogic _logic;
        

        public void OnDetected(LevelContentObj obj)
        {
            bool counting = Logic.GameMode != "LevelMode_Free" && Logic.GameMode != "LevelMode_Cinematic";

            // Exact type match, so a subclass of Crystal or Pillar falls through both branches.
            if (obj.GetType() == typeof(Crystal))
            {
                if (counting)
                {
                    Scores += ScoreCost;
                    Combo += ScoreCost;
                    CrystalsCount++;
                }

                ((Crystal)obj).DestroyCrystal(Logic.Character);
            }
            else if (obj.GetType() == typeof(Pillar))
            {
                if (counting)
                {
                    volumeSetter.CurrVolume = 0f;
                    // Floored at 0: with 10 points and PillarCost 20 the score becomes 0, not −10.
                    Scores = Mathf.Max(0, Scores - PillarCost);
                    Combo = 0;

                    IsClearRace = false;
                    Vibrate(100);
                }

                ((Pillar)obj).DestroyPillar(Logic.Character);
            }
        }

        public int GetStarsCount()
        {
            int count = 0;
            // Share of the best possible score. Example: 50 crystals at cost 2 allow 100, and 65
            // points give 0.65, which is 2 stars. With no crystals queued this is 0/0, which is
            // NaN, so no threshold passes and the result is 0.
            float level = (float)Scores / (Logic.ContentGenerator.MaxCrystalsCount * _scoreCost);

            if (level >= 0.3f)
            {
                count = 1;
            }
            if (level >= 0.6f)
            {
                count = 2;
            }
            if (level >= 0.8f)
            {
                //Обработка получения трёх звёзд + сдача ачивки +_+
                count = 3;
            }
            // Any pillar hit caps the result at 2 stars.
            if (IsClearRace == false)
            {
                count = Mathf.Clamp(count, 0, 2);
            }

            // Reports an achievement as a side effect, so every call reports again.
            if (count == 1)
            {
                Social.ReportProgress("ACHIEVEMENT_ID_ONE_STAR", 100f, (bool x) => { });
            }
            if (count == 2)
            {
                Social.ReportProgress("ACHIEVEMENT_ID_TWO_STARS", 100f, (bool x) => { });
            }
            if (count == 3)
            {
                Social.ReportProgress("ACHIEVEMENT_ID_THREE_STARS", 100f, (bool x) => { });
            }

            return count;
        }

        public bool IsIntro()
        {
            // True only while the player sits paused at position 0.
            return Logic.AudioPlayerObj.Time_sec == 0 && Logic.AudioPlayerObj.IsPaused();
        }

        public bool IsOutro()
        {
            // In Hard mode a single pillar hit ends the race at once as a failure.
            if (Logic.GameMode == "LevelMode_Hard" && !IsClearRace)
            {
                FirebaseController.instance.Fail();
                return true;
            }
            
            double length = Logic.AudioPlayerObj.Length_sec;
            // Position in seconds from the PCM ratio. Example: a 180 s track at 99% gives 178.2 s,
            // leaving 1.8 s, which is under a dead zone of 2, so the race is won.
            double currPos = (double)Logic.AudioPlayerObj.Time_pcm / Logic.AudioPlayerObj.Length_pcm * length;

            if (length - currPos < Logic.ContentGenerator.DeadZone)
            {
                FirebaseController.instance.Win();
                return true;
            }

            return false;
        }

        private void Awake()
        {
            IsClearRace = true;
            InitVibrator();
        }

        private void InitVibrator()
        {
            try
            {
                // Gets the current Android activity and passes it to the plugin's Init. Any
                // failure is logged and leaves vibration without a handle.
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        androidUtils = new AndroidJavaClass("com.unityplugins.androidplugins.androidutilslib.VibratorUtils");

                        androidUtils.CallStatic("Init", currentActivity);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        private void Vibrate(int ms)
        {
            // The VibrationOn preference defaults to 1, so vibration is on until it is set to
            // another value.
            if (PlayerPrefs.GetInt("VibrationOn", 1) == 1)
            {
                try
                {
                    androidUtils.CallStatic("Vibrate", ms);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
            }
        }
    }
}
