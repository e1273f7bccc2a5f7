/*
 * Drives the car on past the end of the music-driven track. The constructor turns the gap between
 * the car's coordinate position and the given last position into a fixed step. Each update orients
 * the car from cubic-smoothed spline bitangents and normals at the playback fraction, then pushes
 * it along its forward axis by that step's length.
 */
using MathUtilsUnity;
using StateMachines;
using UnityEngine;

using Splines;

namespace MusicRacer.Characters
{
    public class CarOutro : IState
    {
        public StateMachine Owner { get; set; }

        public SplineCar CarCharacter { get; set; }

        private Vector3d delta;

        public CarOutro(SplineCar carCharacter, Vector3d lastPos)
        {
            CarCharacter = carCharacter;
            // Example: positions (0,0,10) now and (0,0,9) last give a step of length 1.
            delta = CarCharacter.CoordsGoComponent.PosInCoords - lastPos;
        }

        public void Enter()
        {
            
        }

        public void UpdateState()
        {
            //Позиция расчитана от интеграла
            //Ротация расчитана от производных
            //Постоянное смещение по небольшой единице
            LevelModules.ISplineBuilder splineBuilder = CarCharacter.SplineBuilder;

            // Same playback floor as in CarLife, but read from the unsmoothed Time_pcm.
            double time_pcm = Mathd.Max((double)CarCharacter.audioPlayer.Time_pcm, CarCharacter.audioPlayer.Frequency * 0.3);
            double t = time_pcm / CarCharacter.audioPlayer.Length_pcm;

            Quaternion rotation = Quaternion.LookRotation((Vector3)SplineUtils.GetCubicSmooth(splineBuilder.Bitangents, t), (Vector3)SplineUtils.GetCubicSmooth(splineBuilder.Normals, t));
            CarCharacter.CoordsGoComponent.RotationInCoords = rotation;

            // The move is a fixed length per call, not scaled by Time.deltaTime.
            CarCharacter.CoordsGoComponent.PosInCoords += (Vector3d)CarCharacter.transform.forward * delta.Magnitude;
        }

        public int Exit()
        {
            return 0;
        }
    }
}
