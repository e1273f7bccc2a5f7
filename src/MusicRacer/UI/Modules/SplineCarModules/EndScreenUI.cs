/*
 * End-of-race panel for the spline car UI. Update polls the judge's IsOutro each frame until it
 * first returns true. ShowEndScreen then fades the panel in and shows the track name and, outside
 * Free and Cinematic modes, the stars, stats and coin reward. Restart and GoToMenu try an ad,
 * unpause the game and hand control to the level logic.
 */
using MusicRacer.Logic;
using MusicRacer.Managers;
using MusicRacer.PlayerInfo;
using SoundUtils;
using UIUtils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicRacer.UI.Modules.SplineCarModules
{
    public class EndScreenUI : MonoBehaviour
    {
        [SerializeField] SplineCarUIModule module;
        [SerializeField] CanvasGroupASetterCurve groupAlphaSetter;
        [SerializeField] Text trackInfoLabel;
        [SerializeField] GameObject[] stars;
        [SerializeField] Text beatsCountValue;
        [SerializeField] Text comboValue;
        [SerializeField] Text scoresValue;
        [SerializeField] GameObject statsGo;

        /// <summary>
        /// Polling stops after the first show, so IsOutro's Win or Fail report and the coin payout
        /// happen once per level from here.
        /// </summary>
        bool endScreenIsShown;

        public void Restart()
        {
            AppodealAdManager.TryShowRewardedVideo(0, false);

            // Unpauses first, since Pause set Time.timeScale to 0 and would otherwise leave it
            // frozen.
            module.SplineCarObj.LevelLogic.UnPause();
            module.SplineCarObj.LevelLogic.Restart();
        }

        public void GoToMenu()
        {
            AppodealAdManager.TryShowRewardedVideo(0, false);

            module.SplineCarObj.LevelLogic.UnPause();
            module.SplineCarObj.LevelLogic.GoToMenu();
        }

        private void Start()
        {
            if (module.SplineCarObj.LevelLogic.GameMode == "LevelMode_Free" || module.SplineCarObj.LevelLogic.GameMode == "LevelMode_Cinematic")
            {
                statsGo.SetActive(false);
            }
        }

        private void Update()
        {
            if (endScreenIsShown == false && module.SplineCarObj.LevelLogic.Judge.IsOutro())
            {
                ShowEndScreen();
            }
        }

        private void ShowEndScreen()
        {
            groupAlphaSetter.gameObject.SetActive(true);
            // Resets the alpha setter to its minimum before switching its state on.
            groupAlphaSetter.ToMinNow();
            groupAlphaSetter.state = true;
            endScreenIsShown = true;

            AudioTrackInfo trackInfo = module.SplineCarObj.LevelLogic.State.trackInfo;
            trackInfoLabel.text = trackInfo.artist + " - " + trackInfo.title;

            if (module.SplineCarObj.LevelLogic.GameMode != "LevelMode_Free" && module.SplineCarObj.LevelLogic.GameMode != "LevelMode_Cinematic")
            {
                MusicalLevelJudge judge = module.SplineCarObj.LevelLogic.Judge;
                // Turns on the first N star objects, so stars must hold at least 3 entries.
                for (int i = 0; i < judge.GetStarsCount(); i++)
                {
                    stars[i].SetActive(true);
                }

                // Shows earned against possible points, e.g. "60 / 100" for 50 crystals at cost 2.
                beatsCountValue.text = judge.Scores + " / " + judge.Logic.ContentGenerator.MaxCrystalsCount * judge.ScoreCost;
                comboValue.text = judge.Combo.ToString();
                scoresValue.text = (judge.Scores + judge.Combo).ToString();

                // The reward is score plus combo, e.g. 60 + 20 = 80 coins. It is saved locally,
                // then synced to the cloud.
                PlayerStorage.CurrData.coins += judge.Scores + judge.Combo;
                PlayerStorage.SaveLocal();
                GPGAutoCloudSaving.SyncWithCloud();
            }
        }
    }
}
