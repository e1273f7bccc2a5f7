/*
 * Pause menu for a level, driven by its own state machine, which is updated every frame.
 * ShowPauseMenu enters ShownMenu, which pauses the level and fades the menu in. HidePauseMenu
 * enters HiddenMenu, which fades the menu out and resumes play after a short countdown. Restart
 * and leaving for the menu unpause the level first, then act on it.
 */
using MusicRacer.Managers;
using StateMachines;
using UnityEngine;
using UnityEngine.UI;
using MusicRacer.Logic;

namespace MusicRacer.UI.Modules.SplineCarModules {
  public class PauseUI: MonoBehaviour{
    public SplineCarUIModule module;
    [SerializeField] private CanvasGroup menuCanvasGroup;
    [SerializeField] private float alphaLerpSpeed;
    [SerializeField] private GameObject timerGameObject;
    [SerializeField] private Text timerLabel;
    [SerializeField] private GameObject pauseButton;
    [SerializeField] private GameObject pauseCinematicButton;
    private StateMachine stateMachine;
    public void ShowPauseMenu() {
      var state = new ShownMenu(
        this, module.SplineCarObj.LevelLogic, menuCanvasGroup, alphaLerpSpeed
      );
      stateMachine.State = state;
    }
    public void HidePauseMenu() {
      // A countdown length of 3 at speed 2, so play resumes about 1.5 s after the menu is closed.
      var state = new HiddenMenu(
        module.SplineCarObj.LevelLogic, menuCanvasGroup, alphaLerpSpeed,
        timerGameObject, 3, timerLabel, 2
      );
      stateMachine.State = state;
    }
    public void Restart() {
      AppodealAdManager.TryShowRewardedVideo( 0, false );
      module.SplineCarObj.LevelLogic.UnPause();
      module.SplineCarObj.LevelLogic.Restart();
    }
    public void GoToMenu() {
      AppodealAdManager.TryShowRewardedVideo( 0, false );
      module.SplineCarObj.LevelLogic.UnPause();
      module.SplineCarObj.LevelLogic.GoToMenu();
    }

    public void ScreenshotMode() {
      module.ScreenshotMenuUIObj.OpenMenu();
    }
    private void Awake() {
      stateMachine = new StateMachine();
      // Starts invisible, so the first ShownMenu fades in from zero.
      menuCanvasGroup.alpha = 0;
    }

    private void Start() {
      // In cinematic mode, the regular pause button is swapped for the cinematic one.
      if ( module.SplineCarObj.LevelLogic.GameMode == "LevelMode_Cinematic" ) {
        pauseButton.SetActive( false );
        pauseCinematicButton.SetActive( true );
      }
    }

    private void Update() {
      stateMachine.UpdateMachine();
    }

    /// <summary>
    /// Suspending the app shows the paused menu, which is still up on return.
    /// </summary>
    private void OnApplicationPause( bool pause ) {
      if ( pause ) ShowPauseMenu();
    }
  }
}
