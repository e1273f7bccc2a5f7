/*
 * Opening camera flight. Over IntroLen seconds of game time, the virtual camera moves from far
 * above and behind the car to the module's target local pose, with the pace shaped by IntroCurve.
 * When the time is up, the state switches to Cinematic or Playing depending on the game mode.
 */
using MusicRacer.Logic;
using StateMachines;
using UnityEngine;

namespace MusicRacer.UI.Modules.SplineCarModules {
  public class Intro: IState{

    public StateMachine Owner { get; set; }

    public SplineCarUIModule Module { get; set; }

    private float introStartTime;

    private float introEndTime;
    public float IntroLen { get; set; }

    private Vector3 vcamVec;

    public Intro( SplineCarUIModule module ) {
      Module = module;
    }

    public void Enter() {
      introStartTime = Time.time;
      introEndTime = Time.time + IntroLen;
      // Start offset in the camera's parent space: (0, 4000, −4000), high above and behind.
      vcamVec = new Vector3( 0, 1000, -1000 ) * 4;
    }

    public int Exit() {
      return 0;
    }

    public void UpdateState() {
      Transform vcam = Module.VirtualCamera.transform;
      Transform parent = Module.SplineCarObj.modelContainer;
      // Fraction of the intro elapsed; for example, 1 s into a 4 s intro gives 0.25 before the
      // curve reshapes it.
      float lerpT = (Time.time - introStartTime) / (introEndTime - introStartTime);
      lerpT = Module.IntroCurve.Evaluate( lerpT );
      Vector3 direction = vcam.parent.InverseTransformDirection(
        (parent.position - vcam.position).normalized
      );
      // The start rotation is recomputed every frame to look from the camera's current position
      // toward the car, so the blend always begins from a look-at.
      Quaternion startLocalRot = Quaternion.LookRotation( direction, parent.up );
      Quaternion targetLocalRot = Quaternion.Euler( Module.TargLocalRot );
      // The module is snapped to the car's pose each frame, so the camera's local pose follows the
      // car.
      Module.transform.rotation = parent.rotation;
      Module.transform.position = parent.position;
      vcam.localRotation = Quaternion.Lerp( startLocalRot, targetLocalRot, lerpT );
      vcam.localPosition = Vector3.Lerp( vcamVec, Module.TargLocalPos, lerpT );
      if ( Time.time > introEndTime ) {
        IState state = null;
        if ( Module.SplineCarObj.LevelLogic.GameMode == "LevelMode_Cinematic" ) {
          state = new Cinematic( Module );
        } else {
          state = new Playing( Module );
        }

        Owner.State = state;
      }
    }
  }
}
