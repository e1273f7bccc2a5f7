using System.Collections.Generic;

namespace StateMachines
{
    public interface IState
    {
        StateMachine Owner { get; set; }
        void Enter();
        void UpdateState();
        int Exit();
    }

    public interface ILevelState : IState
    {
        Dictionary<string, object> LevelArgs { get; set; }
    }

    /// <summary>
    /// Holds one state at a time. Setting State exits the old state, then the new one gets its Owner,
    /// is stored and entered; a state set from inside Enter or UpdateState therefore stays set.
    /// Null means no state.
    /// </summary>
    public class StateMachine
    {
        private IState state;

        public IState State
        {
            get { return state; }
            set
            {
                if (state != null) state.Exit();
                state = value;
                if (value == null) return;
                value.Owner = this;
                value.Enter();
            }
        }

        public void UpdateMachine()
        {
            if (state != null) state.UpdateState();
        }
    }
}
