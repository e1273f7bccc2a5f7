/*
 * Binds its own MeshRenderer to the color setter in Awake, before CarColorSetter's Start recolors
 * the wheel disk through it.
 */
using UnityEngine;

namespace MusicRacer.Effects
{
    public class ColoredCarWheelDisk : MonoBehaviour
    {
        public MeshRendererColorSetter MeshRendererColorSetter;

        void Awake()
        {
            MeshRendererColorSetter.Init(GetComponent<MeshRenderer>());
        }
    }
}
