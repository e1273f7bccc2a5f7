/*
 * Final camera state, reached from Playing or Cinematic once the outro begins; it does nothing on
 * entry, on update or on exit.
 */
using MusicRacer.Logic;
using StateMachines;
using UnityEngine;

namespace MusicRacer.UI.Modules.SplineCarModules{
  public class Outro : IState{

    public StateMachine Owner { get; set; }

    public SplineCarUIModule Module { get; set; }

    public Outro( SplineCarUIModule module ) {
      Module = module;
    }

    public void Enter() {

    }

    public int Exit() {
      return 0;
    }

    public void UpdateState() {

    }
  }
}
