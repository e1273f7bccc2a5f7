/*
 * Level state run by a state machine. Enter gets the character prefab, sound and track info, then
 * loads the level scene additively. Once the scene is loaded it makes the scene active, finds its
 * SceneEntryPoint and MusicalLevelLogic, and calls Init on the logic. RestartLevel unloads the
 * scene and reloads it from the unload callback, keeping the same sound. GoToMenu hands the state
 * machine a new menu state. Exit unloads the scene, releases the sound and destroys this object.
 */
using MusicRacer.Managers;
using StateMachines;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using MusicRacer.Characters;
using SoundUtils;
using UnityEngine.Events;


namespace MusicRacer.Logic
{
    public class MusicalLevelState : MonoBehaviour, ILevelState
    {
        public StateMachine Owner { get; set; }
        public Dictionary<string, object> LevelArgs { get; set; }

        public StartMenuState startMenuState_prefab;
        public SplineRacer character_prefab;
        public FMOD.Sound sound;
        public AudioTrackInfo trackInfo;

        public string sceneName;

        private SceneEntryPoint sceneEntryPoint;
        private MusicalLevelLogic levelLogic;
        private bool isRestart;
        /// <summary>
        /// When set, Enter builds its own arguments from the inspector fields and attaches to a
        /// scene that is already open instead of loading one. No LevelMode key is added, so the
        /// level runs in LevelMode_Standard.
        /// </summary>
        public bool devMode;

        public SceneEntryPoint SceneEntryPoint { get { return sceneEntryPoint; } }

        public void Enter()
        {
            if (devMode)
            {
                LevelArgs = new Dictionary<string, object>();
                LevelArgs["CharacterPrefab"] = character_prefab;
                sound = FmodManager.CreateSound(trackInfo.path);
                // Subscribes first, so a later load of the scene is caught; the handler
                // unsubscribes when the scene is already open.
                SceneManager.sceneLoaded += OnSceneLoadedHandler;
                OnSceneLoadedHandler(SceneManager.GetSceneByName(sceneName), LoadSceneMode.Additive);
            }
            else
            {
                // These three keys must be present: a missing one throws KeyNotFoundException, and
                // a value of the wrong type throws on the cast.
                character_prefab = (SplineRacer)LevelArgs["CharacterPrefab"];
                sound = (FMOD.Sound)LevelArgs["AudioClip"];
                trackInfo = (AudioTrackInfo)LevelArgs["AudioTrackInfo"];
                LoadScene();
            }
        }


        public void UpdateState()
        {

        }

        public int Exit()
        {
            SceneManager.sceneLoaded -= OnSceneLoadedHandler;
            SceneManager.UnloadSceneAsync(sceneName);
            sound.release();
            Destroy(gameObject);
            return 0;
        }

        public void GoToMenu()
        {
            StartMenuState mState = Instantiate(startMenuState_prefab);
            // Instantiate puts the new state in the active scene, which is the level scene. Moving
            // it to the main manager's scene keeps it alive when the level scene is unloaded.
            SceneManager.MoveGameObjectToScene(mState.gameObject, MainManager.Instance.gameObject.scene);
            Owner.State = mState;
        }

        public void RestartLevel()
        {
            // Read by the unload handler to reload the scene. The sound and LevelArgs are kept, so
            // the new level reuses them.
            isRestart = true;
            UnloadSceneAsync();
        }

        void LoadScene()
        {
            SceneManager.sceneLoaded += OnSceneLoadedHandler;
            SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
        }

        void UnloadSceneAsync()
        {
            SceneManager.sceneUnloaded += OnSceneUnloadedHandler;
            SceneManager.UnloadSceneAsync(sceneName);
        }

        void OnSceneLoadedHandler(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == sceneName)
            {
                SceneManager.SetActiveScene(scene);
                GameObject[] goArr = scene.GetRootGameObjects();

                // Array.Find returns null if no root object has the component, and the
                // GetComponent call on that result then throws.
                sceneEntryPoint = Array.Find(goArr, x => x.GetComponent<SceneEntryPoint>() != null).GetComponent<SceneEntryPoint>();
                levelLogic = Array.Find(goArr, x => x.GetComponent<MusicalLevelLogic>() != null).GetComponent<MusicalLevelLogic>();
                levelLogic.State = this;
                levelLogic.Init();

                // Unsubscribed only after a match, so loads of other scenes are ignored while
                // waiting.
                SceneManager.sceneLoaded -= OnSceneLoadedHandler;
            }
        }

        void OnSceneUnloadedHandler(Scene scene)
        {
            // Removed on the first unload event received, whatever scene that event is for.
            SceneManager.sceneUnloaded -= OnSceneUnloadedHandler;

            if (isRestart)
            {
                LoadScene();
                isRestart = false;
            }
        }
    }
}
