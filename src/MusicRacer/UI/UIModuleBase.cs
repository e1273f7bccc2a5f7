/*
 * Common base type for UI modules made by a UIModulesFabricBase.
 */
using UnityEngine;

namespace MusicRacer.UI
{
    public abstract class UIModuleBase : MonoBehaviour
    {
    }
}
