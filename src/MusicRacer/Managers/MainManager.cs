/*
 * Bootstraps the game as a singleton. Awake sets the time scale, creates a shared action queue and
 * the main state machine, scans for tracks and records the screen DPI and resolution. Start shows
 * the loading screen; after 0.4 seconds the entry-state prefab is instantiated and made the
 * current state, and the loading screen is hidden at the end of a frame. Update advances the
 * action queue and then the state machine every frame.
 */
using ActionTimelines;
using System.Collections;
using StateMachines;
using UnityEngine;
using System.Collections.Generic;

namespace MusicRacer.Managers
{
    public class MainManager : SingletonMonoBeh<MainManager>
    {
        [SerializeField] private MonoBehaviour entryState_prefab = default;
        [SerializeField] private GameObject loadingScreen = default;

        /// <summary>
        /// Static, so other code can reach the queue and machine through the class without an
        /// instance.
        /// </summary>
        private static ActionTimelines.ActionQueue _mainThreadQueue;
        private static StateMachine _mainStateMachine;
        public static StateMachine MainStateMachine
        {
            get
            {
                return _mainStateMachine;
            }
            set
            {
                _mainStateMachine = value;
            }
        }
        public static ActionQueue MainThreadQueue { get => _mainThreadQueue; }
        public static Resolution Resolution { get; private set; }
        public static float ScreenDPI { get; private set; }


        public void ShowLoadingScreen()
        {
            loadingScreen.SetActive(true);
        }

        public void HideLoadingScreen()
        {
            StartCoroutine(HideLoadingScreenDelayed());
        }

        void Awake()
        {
            // Resets the time scale in case an earlier scene left the game paused or slowed.
            Time.timeScale = 1f;

            _mainThreadQueue = new ActionQueue(99999, 99999);
            SoundUtils.TrackFinder.FindTracks();
            _mainStateMachine = new StateMachine();

            ScreenDPI = Screen.dpi;
            Resolution = Screen.currentResolution;
        }

        void Start()
        {
            ShowLoadingScreen();
            StartCoroutine(InitStateDelayed());
        }

        void Update()
        {
            // The queue runs before the machine on each frame, so actions queued earlier are
            // processed before states update.
            _mainThreadQueue.UpdateActionQueue();
            _mainStateMachine.UpdateMachine();
        }

        IEnumerator InitStateDelayed()
        {
            yield return new WaitForSeconds(0.4f);
            // The prefab must implement IState, or this cast throws.
            var entry = (IState)Instantiate(entryState_prefab);
            _mainStateMachine.State = entry;

            HideLoadingScreen();
        }

        IEnumerator HideLoadingScreenDelayed()
        {
            // Waiting for the end of the frame lets the new state render before the loading screen
            // is removed.
            yield return new WaitForEndOfFrame();

            loadingScreen.SetActive(false);
        }
    }
}
