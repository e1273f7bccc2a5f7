/*
 * A car state with no behaviour: Enter and UpdateState do nothing and Exit returns 0. It only
 * holds the owning machine and the car.
 */
using StateMachines;

namespace MusicRacer.Characters
{
    public class CarDeath : IState
    {
        public StateMachine Owner {get;set;}

        public SplineCar CarCharacter { get; set; }

        public CarDeath(SplineCar carCharacter)
        {
            CarCharacter = carCharacter;
        }

        public void Enter()
        {
            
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
