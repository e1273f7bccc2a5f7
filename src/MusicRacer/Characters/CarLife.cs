/*
 * Moves the car along the track spline in step with the music. Each update turns the audio
 * player's smoothed playback position into a fraction t of the track length. It places the car at
 * the spline point for t and faces it along the bitangent, with the normal as up.
 */
using MathUtilsUnity;
using StateMachines;
using UnityEngine;

namespace MusicRacer.Characters
{
    public class CarLife : IState
    {
        public StateMachine Owner { get; set; }

        public SplineCar CarCharacter { get; set; }

        public CarLife(SplineCar carCharacter)
        {
            CarCharacter = carCharacter;
        }

        public void Enter()
        {
        }

        double t;

        public void UpdateState()
        {
            if(CarCharacter.audioPlayer != null)
            {
                // Playback is held at no less than Frequency × 0.3; e.g. Frequency 44100 gives a
                // floor of 13230, so near the start t stays at 13230 / Length_pcm.
                double time_pcm = Mathd.Max((double)CarCharacter.audioPlayer.Time_pcm_smooth, CarCharacter.audioPlayer.Frequency * 0.3);
                t = time_pcm / CarCharacter.audioPlayer.Length_pcm;

                LevelModules.ISplineBuilder splineBuilder = CarCharacter.SplineBuilder;
                CarCharacter.CoordsGoComponent.PosInCoords = splineBuilder.GetPoint(t);
                Vector3 bitangent = (Vector3)splineBuilder.GetBitangent(t);
                Vector3 normal = (Vector3)splineBuilder.GetNormal(t);
                // LookRotation needs nonzero directions; when either is zero the car keeps its
                // previous rotation.
                if(bitangent != Vector3.zero && normal != Vector3.zero)
                {
                    CarCharacter.transform.rotation = Quaternion.LookRotation(bitangent, normal);
                }
            }
        }

        public int Exit()
        {
            return 0;
        }
    }
}
