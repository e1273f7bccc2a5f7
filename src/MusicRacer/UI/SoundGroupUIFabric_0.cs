/*
 * Factory that builds a SplineCarUIModule from its prefab for a SplineCar model and returns null
 * for anything else.
 */
using MusicRacer.Characters;
using MusicRacer.UI.Modules.SplineCarModules;
using UnityEngine;

namespace MusicRacer.UI
{
    public class SoundGroupUIFabric_0 : UIModulesFabricBase
    {
        [SerializeField]
        private SplineCarUIModule splineCarUIModule_prefab;

        
        public override UIModuleBase CreateModule(object model, params object[] args)
        {
            // Exact type match, so subclasses of SplineCar get null and a null model throws; args
            // are ignored.
            if (model.GetType() == typeof(SplineCar))
            {
                SplineCarUIModule m = Instantiate(splineCarUIModule_prefab);
                m.SplineCarObj = (SplineCar) model;
                return m;
            }

            return null;
        }
    }
}
