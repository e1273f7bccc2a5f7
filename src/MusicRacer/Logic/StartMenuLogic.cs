/*
 * Collects the player's start-menu choices (character, level, track, mode) into one keyed
 * dictionary and hands that dictionary to the owning StartMenuState when the level is started.
 */
using Cinemachine;
using MusicRacer.Characters;
using MusicRacer.UI.Modules.SplineCarModules;
using SoundUtils;
using StateMachines;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MusicRacer.Logic
{
    public class StartMenuLogic : MonoBehaviour
    {
        public StartMenuState state;

        /// <summary>
        /// Keys used here are "CharacterPrefab", "LevelPrefab", "AudioTrackInfo" and "LevelMode";
        /// StartMenuState reads "LevelPrefab" and "AudioTrackInfo" from it and adds "AudioClip".
        /// </summary>
        private Dictionary<string, object> levelArgs = new Dictionary<string, object>();

        public void SelectCharacter(CharacterBase characterPrefab)
        {
            AddOrUpdateLevelArgs("CharacterPrefab", characterPrefab);
        }

        public void SelectLevel(MonoBehaviour levelStatePrefab)
        {
            // The check only logs an error; the prefab is stored either way.
            if(!(levelStatePrefab is ILevelState))
            {
                Debug.LogError("Level State Prefab must implement ILevelState");
            }
            AddOrUpdateLevelArgs("LevelPrefab", levelStatePrefab);
        }

        public void SelectTrack(AudioTrackInfo trackInfo)
        {
            AddOrUpdateLevelArgs("AudioTrackInfo", trackInfo);
        }

        public void SelectMode(string modeName)
        {
            AddOrUpdateLevelArgs("LevelMode", modeName);

            var trackInfo = (AudioTrackInfo)levelArgs["AudioTrackInfo"];
        }

        public void StartConfiguratedLevel()
        {
            // The dictionary itself is passed, not a copy, so the state then holds this same
            // instance.
            state.StartConfiguratedLevel(levelArgs);
        }

        void AddOrUpdateLevelArgs(string key, object value)
        {
            if(!levelArgs.ContainsKey(key))
            {
                levelArgs.Add(key, value);
                return;
            }

            levelArgs[key] = value;
        }
    }
}
