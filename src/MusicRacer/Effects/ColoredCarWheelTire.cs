using UnityEngine;

using MusicRacer.Managers;
using MusicRacer.Utility;


namespace MusicRacer.Effects
{
    public class ColoredCarWheelTire : MonoBehaviour
    {
        public MeshRendererColorSetter MeshRendererColorSetter;

        void Awake() { this.MeshRendererColorSetter.Init(GetComponent<MeshRenderer>()); }
    }
}
