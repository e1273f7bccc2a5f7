/*
 * Open phase of the pause menu. Entering it pauses the level and shows the menu. Each frame it
 * fades the menu's alpha toward 1 using unscaled time and lets the module update its camera
 * distance.
 */
using UnityEngine;
using StateMachines;
using MusicRacer.Logic;

namespace MusicRacer.UI.Modules.SplineCarModules {
  public class ShownMenu : IState {
    public StateMachine Owner { get; set; }

    public CanvasGroup CanvasGroupObj { get; set; }

    public float AlphaLerpSpeed { get; set; }

    public MusicalLevelLogic Logic { get; set; }
    public PauseUI Menu { get; set; }

    public ShownMenu(
      PauseUI menu,
      MusicalLevelLogic logic, CanvasGroup canvasGroupObj,
      float alphaLerpSpeed
  ) {
      Menu = menu;
      CanvasGroupObj = canvasGroupObj;
      AlphaLerpSpeed = alphaLerpSpeed;
      Logic = logic;
    }

    public void Enter() {
      Logic.Pause();
      CanvasGroupObj.gameObject.SetActive( true );
    }

    public int Exit() {
      return 0;
    }

    public void UpdateState() {
      // Each frame closes a fraction AlphaLerpSpeed·dt of the remaining gap; if that product
      // exceeds 1, alpha jumps straight to 1.
      CanvasGroupObj.alpha = Mathf.Lerp( CanvasGroupObj.alpha, 1,
                                         AlphaLerpSpeed * Time.unscaledDeltaTime );

      Menu.module.UpdateCameraDistance();
    }
  }
}
