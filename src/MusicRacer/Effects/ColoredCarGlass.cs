/*
 * On Awake, binds the color setter to this object's MeshRenderer so its shader colors can be set
 * later.
 */
using UnityEngine;

using MusicRacer.Managers;


namespace MusicRacer.Effects
{
    public class ColoredCarGlass : MonoBehaviour
    {
        public MeshRendererColorSetter MeshRendererColorSetter;

        void Awake() { this.MeshRendererColorSetter.Init(GetComponent<MeshRenderer>()); }
    }
}
