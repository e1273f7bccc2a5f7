/*
 * An intro state with no work of its own: Enter hands the owner a new CarLife for the same car, so
 * Owner must be set first. Exit returns 0.
 */
using MathUtilsUnity;
using StateMachines;
using UnityEngine;

namespace MusicRacer.Characters
{
    public class CarIntro : IState
    {
        public StateMachine Owner { get; set; }

        public SplineCar CarCharacter { get; set; }

        public CarIntro(SplineCar carCharacter)
        {
            CarCharacter = carCharacter;
        }

        public void Enter()
        {
            Owner.State = new CarLife(CarCharacter);
        }

        public void UpdateState()
        {
            
        }

        public int Exit()
        {
            return 0;
        }
    }
}
