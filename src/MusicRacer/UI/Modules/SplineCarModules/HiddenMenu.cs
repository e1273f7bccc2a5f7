/*
 * Closing phase of the pause menu: it fades the menu out while a countdown runs on screen. When
 * the countdown reaches zero it hides the menu, resumes the level and clears the machine's state.
 * It counts with unscaled delta time, so the countdown runs whatever Time.timeScale is.
 */
using UnityEngine;
using StateMachines;
using MusicRacer.Logic;
using UnityEngine.UI;

namespace MusicRacer.UI.Modules.SplineCarModules {
  public class HiddenMenu : IState {
    public StateMachine Owner { get; set; }

    public MusicalLevelLogic Logic { get; set; }
    public CanvasGroup CanvasGroupObj { get; set; }
    public float AlphaLerpSpeed { get; set; }
    public GameObject TimerGameObject { get; set; }
    public float TimerLen { get; set; }
    public Text TimerLabel { get; set; }
    public float Speed { get; set; }

    private float timerCurr;

    public HiddenMenu(
      MusicalLevelLogic logic,
      CanvasGroup canvasGroupObj,
      float alphaLerpSpeed,
      GameObject timerGameObject,
      float timerLen,
      Text timerLabel,
      float speed
  ) {
      Logic = logic;
      CanvasGroupObj = canvasGroupObj;
      AlphaLerpSpeed = alphaLerpSpeed;
      TimerGameObject = timerGameObject;
      TimerLen = timerLen;
      TimerLabel = timerLabel;
      Speed = speed;
    }

    public void Enter() {
      timerCurr = TimerLen;
      TimerGameObject.SetActive( true );
    }
    public int Exit() {
      TimerGameObject.SetActive( false );
      return 0;
    }
    public void UpdateState() {
      CanvasGroupObj.alpha = Mathf.Lerp( CanvasGroupObj.alpha, 0,
                                         AlphaLerpSpeed * Time.unscaledDeltaTime );
      // Speed scales the countdown; with PauseUI's values (a length of 3 at speed 2) the timer
      // reaches zero after 1.5 real seconds.
      timerCurr -= Time.unscaledDeltaTime * Speed;
      // Rounds to a whole number, so 2.6 shows as 3 and 0.4 shows as 0.
      string timerText = string.Format( "{0:0}", timerCurr );
      TimerLabel.text = timerText;
      if ( timerCurr <= 0 ) {
        CanvasGroupObj.gameObject.SetActive( false );
        Logic.UnPause();
        Owner.State = null;
      }
    }
  }
}
