/*
 * In-race HUD. Start fills the artist and title labels, hides the whole HUD in Cinematic mode and
 * hides the score and combo groups in Free mode. Update refreshes the progress bar, score and
 * combo from the audio player and the judge every frame.
 */
using MusicRacer.Logic;
using SoundUtils;
using UnityEngine;
using UnityEngine.UI;

namespace MusicRacer.UI.Modules.SplineCarModules
{
    public class MainUI : MonoBehaviour
    {
        [SerializeField] SplineCarUIModule module;
        [SerializeField] Text scoresLabel;
        [SerializeField] Text comboLabel;
        [SerializeField] Text whiteInfoLabel;
        [SerializeField] Text blackInfoLabel;
        [SerializeField] RectTransform progressContainer;
        [SerializeField] RectTransform whiteProgressImage;
        [SerializeField] GameObject scoresGo;
        [SerializeField] GameObject comboGo;

        AudioTrackInfo trackInfo;

        private void Start()
        {
            if (module.SplineCarObj.LevelLogic.GameMode == "LevelMode_Cinematic")
            {
                // Deactivating stops Update, but the rest of Start still runs and fills the
                // labels.
                gameObject.SetActive(false);
            }

            trackInfo = module.SplineCarObj.LevelLogic.State.trackInfo;

            string info = trackInfo.artist + " - " + trackInfo.title;
            
            whiteInfoLabel.text = info;
            blackInfoLabel.text = info;

            if (module.SplineCarObj.LevelLogic.GameMode == "LevelMode_Free")
            {
                scoresGo.SetActive(false);
                comboGo.SetActive(false);
            }
        }

        private void Update()
        {
            UpdateProgressImage();
            UpdateScores();
            UpdateCombo();
        }

        private void UpdateProgressImage()
        {
            // Example: 90 s into a 180 s track with a 400-wide container gives a 200-wide bar.
            double progress = module.SplineCarObj.audioPlayer.Time_sec_smooth / module.SplineCarObj.audioPlayer.Length_sec;
            float target = (float)progress * progressContainer.rect.width;
            whiteProgressImage.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, target);
        }

        private void UpdateScores()
        {
            // Read from the judge every frame, so a score change shows on the next frame.
            int scores = module.SplineCarObj.LevelLogic.Judge.Scores;
            scoresLabel.text = scores.ToString();
        }

        private void UpdateCombo()
        {
            int combo = module.SplineCarObj.LevelLogic.Judge.Combo;
            comboLabel.text = combo.ToString();
        }
    }
}
