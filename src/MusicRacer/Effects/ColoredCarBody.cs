/*
 * Binds its own MeshRenderer to the color setter in Awake, before CarColorSetter's Start recolors
 * the body through it.
 */
using UnityEngine;

namespace MusicRacer.Effects
{
    public class ColoredCarBody : MonoBehaviour
    {
        public MeshRendererColorSetter MeshRendererColorSetter;

        void Awake()
        {
            MeshRendererColorSetter.Init(GetComponent<MeshRenderer>());
        }
    }
}
