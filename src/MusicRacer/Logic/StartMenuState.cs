/*
 * Runs the start menu as a state: entering loads the menu scene additively and links its
 * StartMenuLogic back to this state. Starting a level stores the chosen arguments and unloads the
 * menu scene. Once the unload is reported, the handler creates the audio for the chosen track,
 * instantiates the level-state prefab in the MainManager's scene and makes it the current state of
 * the owning machine. Both scene handlers unsubscribe themselves, so each runs once per request.
 */
using MusicRacer.Characters;
using MusicRacer.Managers;
using MusicRacer.UI.Modules.SplineCarModules;
using SoundUtils;
using StateMachines;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MusicRacer.Logic
{
    public class StartMenuState : MonoBehaviour, IState
    {
        public StateMachine Owner { get; set; }
        public Dictionary<string, object> LevelArgs { get; set; }
        public bool MoveToLastTrackMenu;

        public string sceneName;
        public SceneEntryPoint SceneEntryPoint { get => sceneEntryPoint; }

        private SceneEntryPoint sceneEntryPoint;
        private StartMenuLogic startMenuLogic;      
        private MonoBehaviour levelStatePrefab;
        /// <summary>
        /// Kept between the unload request and the unload callback, which is where it is finally
        /// used.
        /// </summary>
        private Dictionary<string, object> lastArgs;

        public void Enter()
        {
            LoadScene();
        }

        public void UpdateState()
        {
        }

        public int Exit()
        {
            // Exit removes this state's own object; it plays no part in unloading the menu scene.
            Destroy(gameObject);

            return 0;
        }

        public void StartConfiguratedLevel(Dictionary<string, object> args)
        {
            levelStatePrefab = (MonoBehaviour)args["LevelPrefab"];
            lastArgs = args;

            SceneManager.sceneUnloaded += OnSceneUnloadedHandler;
            // The rest of the level setup waits for OnSceneUnloadedHandler, after the menu scene
            // is gone.
            SceneManager.UnloadSceneAsync(sceneName);
        }

        void LoadScene()
        {
            SceneManager.sceneLoaded += OnSceneLoadedHandler;

            var scene = SceneManager.GetSceneByName(sceneName);
            // A scene that is already loaded raises no sceneLoaded event, so the handler is called
            // directly instead.
            if (!scene.isLoaded) SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            else OnSceneLoadedHandler(scene, LoadSceneMode.Additive);
        }

        void OnSceneLoadedHandler(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == sceneName)
            {
                SceneManager.SetActiveScene(scene);
                var objs = scene.GetRootGameObjects();
                // The menu scene must have a root object carrying each component; if not,
                // Array.Find returns null and the GetComponent call throws.
                sceneEntryPoint = Array.Find(objs, x => x.GetComponent<SceneEntryPoint>() != null).GetComponent<SceneEntryPoint>();
                startMenuLogic = Array.Find(objs, x => x.GetComponent<StartMenuLogic>() != null).GetComponent<StartMenuLogic>();
                startMenuLogic.state = this;

                // Unsubscribed only once the menu scene matches, so loads of other scenes before
                // then are ignored.
                SceneManager.sceneLoaded -= OnSceneLoadedHandler;
            }
        }

        void OnSceneUnloadedHandler(Scene scene)
        {
            // The menu's assets are released and a full collection is forced before the track's
            // sound is created.
            Resources.UnloadUnusedAssets();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

            var clip = FmodManager.CreateSound(((AudioTrackInfo)lastArgs["AudioTrackInfo"]).path);

            lastArgs.Add("AudioClip", clip);
            var levelStateObj = Instantiate(levelStatePrefab);
            // The level object goes to the scene that holds the MainManager, so it lives outside
            // the unloaded menu scene.
            SceneManager.MoveGameObjectToScene(levelStateObj.gameObject, MainManager.Instance.gameObject.scene);
            var levelState = (ILevelState)levelStateObj;
            levelState.LevelArgs = lastArgs;

            // If no machine owns this state, a new one is created to hold the level state.
            if (Owner == null) Owner = new StateMachine();
            Owner.State = levelState;

            SceneManager.sceneUnloaded -= OnSceneUnloadedHandler;
        }
    }
}
