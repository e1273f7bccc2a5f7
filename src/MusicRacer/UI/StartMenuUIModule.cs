using MusicRacer.Characters;
using MusicRacer.Logic;
using MusicRacer.PlayerInfo;
using SoundUtils;
using UnityEngine;

namespace MusicRacer.UI
{
    /// <summary>
    /// The menu screens' bridge to StartMenuLogic. Each choice is passed on; choosing the mode, the
    /// last step after the track, starts the level. The car is the one chosen in the gallery, else
    /// the one chosen last time, and the level one of the unlocked levels, at random.
    /// </summary>
    public class StartMenuUIModule : UIModuleBase
    {
        public SelectCharacterUI selectCharacterUI;

        [SerializeField]
        private StartMenuLogic startMenuLogic;
        [SerializeField]
        private MusicalLevelState[] levelStatePrefabs;

        private bool characterSelected;

        public void SelectTrack(AudioTrackInfo trackInfo)
        {
            startMenuLogic.SelectTrack(trackInfo);
        }

        public void SelectCharacter(SplineRacer character)
        {
            startMenuLogic.SelectCharacter(character);
            characterSelected = true;
        }

        public void SelectMode(string mode)
        {
            startMenuLogic.SelectMode(mode);
            if (!characterSelected)
            {
                var items = selectCharacterUI.CharacterGallery.items;
                int last = Mathf.Clamp(PlayerPrefs.GetInt("LastSelectedCharacter", 0), 0, items.Count - 1);
                SelectCharacter(items[last].Character_prefab);
            }
            var unlocked = System.Array.FindAll(levelStatePrefabs, x => PlayerStorage.CurrData.unlockedLevels.Contains(x.sceneName));
            if (unlocked.Length == 0) unlocked = levelStatePrefabs;
            startMenuLogic.SelectLevel(unlocked[Random.Range(0, unlocked.Length)]);
            startMenuLogic.StartConfiguratedLevel();
        }
    }
}
