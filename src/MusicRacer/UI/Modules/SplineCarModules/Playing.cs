/*
 * Camera state for normal play. Each frame it keeps the module on the car and orients it along the
 * level spline at the current audio time. It also aims the virtual camera partly ahead along the
 * spline and drives Cinemachine Perlin noise from the music spectrum, so the camera shakes with
 * the track. Shake strength comes from a saved player preference read once on Enter. When the
 * level judge reports the outro, the state hands over to Outro.
 */
using MusicRacer.Logic;
using StateMachines;
using UnityEngine;

namespace MusicRacer.UI.Modules.SplineCarModules {
  public class Playing: IState{

    public StateMachine Owner { get; set; }

    public SplineCarUIModule Module { get; set; }

    private Vector3 vcamLP_0;

    private Cinemachine.CinemachineBasicMultiChannelPerlin noise;

    private float spectrumEnergy;

    private float noiseAmplCoeff;

    private Quaternion startRot; 

    public Playing( SplineCarUIModule module ) {
      Module = module;
    }

    public void Enter() {
      Module.OrbitalCameraUI.gameObject.SetActive( false );
      vcamLP_0 = Module.VirtualCamera.transform.localPosition;
      startRot = Module.VirtualCamera.transform.rotation;
      // Read once, so a change to the shake setting takes effect the next time this state is
      // entered.
      noiseAmplCoeff = GetNoiseAmplCoeff();
      noise = Module.VirtualCamera.GetCinemachineComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>();
      Module.CanRotate = true;
    }

    public int Exit() {
      return 0;
    }

    public void UpdateState() {
      if ( Module.Cam != null ) {
        MoveModule();
        SetNoise();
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
        RotateVirtualCam( t_sec, sb, len_sec, car );
      }
    }

    private void RotateModule( double t_sec, LevelModules.ISplineBuilder splineBuilder, float len_sec, Characters.SplineCar car ) {
      // Spline parameter from audio time; for example, 30 s plus an offset of 0.5 s in a 120 s
      // track gives t ≈ 0.254.
      double t = (t_sec + Module.TimeOffset) / len_sec;
      Vector3 normal = (Vector3)splineBuilder.GetNormal( t, 0.00001 );
      Vector3 bitangent = (Vector3)splineBuilder.GetBitangent( t, 0.00001 );
      // The module faces along the bitangent, with the spline normal as up.
      Quaternion rot = Quaternion.LookRotation( bitangent, normal );
      Module.transform.rotation = rot;
    }

    private void RotateVirtualCam( double t_sec, LevelModules.ISplineBuilder splineBuilder, float len_sec, Characters.SplineCar car ) {
      double t = (t_sec + Module.TimeOffset1) / len_sec;
      MathUtilsUnity.Vector3d pointPos = splineBuilder.GetPoint( t );
      MathUtilsUnity.Vector3d normal = splineBuilder.GetNormal( t, 0.00001 );
      // Takes the direction from the car to the spline point at TimeOffset1 and blends it 80%
      // toward the module's forward, with the spline normal as up; the result is then turned by
      // TargLocalRot.
      Quaternion rot = Quaternion.LookRotation(
        Vector3.Lerp(
          (Module.SplineCarObj.CoordsGoComponent.Coords.CoordsPosToScene( pointPos )
          - car.transform.position).normalized,
          Module.transform.forward, 0.8f
        ), (Vector3)normal
      ) * Quaternion.Euler( Module.TargLocalRot );
      Module.VirtualCamera.transform.rotation = rot;
    }

    private void SetNoise() {
      // Smooths the spectrum sum; at 60 fps the factor 40·dt is about 0.67, and at 25 fps or
      // slower it reaches 1 and takes the raw value.
      spectrumEnergy = Mathf.Lerp(
        spectrumEnergy,
        Module.SplineCarObj.SpectrumFlowComponent.spectrum_sum,
        40 * Time.deltaTime
      );
      var noiseAmpl = Mathf.Clamp(
        spectrumEnergy * Module.NoiseAmpl * noiseAmplCoeff,
        0, Module.MaxNoiseAmpl
      );
      // Frequency never goes below 0.01, even in silence, while amplitude can fall to 0.
      var noiseFreq = Mathf.Clamp(
        spectrumEnergy * Module.NoiseFreq,
        0.01f, Module.MaxNoiseFreq
      );
      noise.m_AmplitudeGain = noiseAmpl;
      noise.m_FrequencyGain = noiseFreq;
    }

    private float GetNoiseAmplCoeff() {
      float v = 0;
      // Defaults to ShakeHigh when nothing is saved; any unrecognised value leaves the coefficient
      // at 0, which clamps the shake amplitude to 0.
      var shake = PlayerPrefs.GetString( "ShakeCurrent", "ShakeHigh" );
      if ( shake == "ShakeVeryHigh" ) {
        v = Module.ShakeVeryHigh;
      } if ( shake == "ShakeHigh" ) {
        v = Module.ShakeHigh;
      } if ( shake == "ShakeMedium" ) {
      v=Module.ShakeMedium;
      } if ( shake == "ShakeLow" ) {
      v=Module.ShakeLow;
      }
      return v;
    }
  }
}
