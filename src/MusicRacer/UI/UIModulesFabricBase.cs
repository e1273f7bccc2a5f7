/*
 * Base for factories that build a UI module for a model object.
 */
using UnityEngine;

namespace MusicRacer.UI
{
    public abstract class UIModulesFabricBase : MonoBehaviour
    {
        public abstract UIModuleBase CreateModule(object model, params object[] args);
    }
}
