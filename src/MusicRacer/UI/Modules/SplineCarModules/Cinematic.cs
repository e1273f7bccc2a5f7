/*
 * Camera state for the cinematic game mode, where the player orbits the car freely. Enter shows
 * the orbital-camera UI and registers itself there, so drags on that UI write EulerAngles. Each
 * update keeps the module on the car and applies those angles, until the level judge reports the
 * outro and the state hands over to Outro.
 */
using MusicRacer.Logic;
using StateMachines;
using UnityEngine;

namespace MusicRacer.UI.Modules.SplineCarModules {
  public class Cinematic: IState{

    public StateMachine Owner { get; set; }

    public SplineCarUIModule Module { get; set; }

    private Vector3 vcamLP_0;

    private Quaternion startRot;

    /// <summary>
    /// World rotation in degrees, written by OrbitalCameraUI and applied unchanged in RotateModule.
    /// </summary>
    public Vector3 EulerAngles { get; set; }

    public Cinematic( SplineCarUIModule module ) {
      Module = module;
    }

    public void Enter() {
      vcamLP_0 = Module.VirtualCamera.transform.localPosition;
      startRot = Module.VirtualCamera.transform.rotation;
      Module.OrbitalCameraUI.gameObject.SetActive( true );
      Module.OrbitalCameraUI.CinematicState = this;
      Module.MainUIObj.gameObject.SetActive( false );
      Module.ControlUIObj.gameObject.SetActive( false );
      // The screenshot menu clears this flag while it is open; entering this state turns rotation
      // back on.
      Module.CanRotate = true;
    }

    public int Exit() {
      return 0;
    }

    public void UpdateState() {
      // Without a camera the module is not moved, but the outro check below still runs.
      if ( Module.Cam != null ) {
        MoveModule();
      }
      if ( Module.SplineCarObj.LevelLogic.Judge.IsOutro() ) {
        Owner.State = new Outro( Module );
      }
    }

    private void MoveModule() {
      Transform tr = Module.transform;
      Characters.SplineCar car = Module.SplineCarObj;
      tr.position = car.modelContainer.position;
      double t_sec = Module.SplineCarObj.audioPlayer.Time_sec_smooth;
      float len_sec = Module.SplineCarObj.audioPlayer.Length_sec;
      LevelModules.ISplineBuilder sb = Module.SplineCarObj.SplineBuilder;
      if ( Module.CanRotate ) {
        RotateModule( t_sec, sb, len_sec, car );
      }
    }

    private void RotateModule( double t_sec, LevelModules.ISplineBuilder splineBuilder, float len_sec, Characters.SplineCar car ) {
      Module.transform.rotation = Quaternion.Euler( EulerAngles );
    }
  }
}
