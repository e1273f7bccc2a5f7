/*
 * Applies one color to a list of shader color properties on one renderer. Init must run first: it
 * stores the renderer and turns each property name into an ID once. SetColor then writes the color
 * to every cached ID.
 */
using UnityEngine;

using MusicRacer.Managers;


namespace MusicRacer.Effects
{
    [System.Serializable]
    public class MeshRendererColorSetter
    {
        public MeshRenderer MeshRenderer;

        public Color Color = new Color(1, 1, 1, 1);

        public string[] ParameterNames = new string[] { "_MainCol", "_BackEmissionCol" };

        private int[] parameterHashes;

        public void SetColor(Color col)
        {
            this.Color = col;

            for (int i = 0; i < this.parameterHashes.Length; i++)
            {
                // MeshRenderer.material gives this renderer its own material instance, so only
                // this object changes color.
                this.MeshRenderer.material.SetColor(this.parameterHashes[i], this.Color);
            }
        }

        public void Init(MeshRenderer meshRenderer)
        {
            this.MeshRenderer = meshRenderer;

            this.parameterHashes = new int[this.ParameterNames.Length];
            for (int i = 0; i < this.parameterHashes.Length; i++)
            {
                this.parameterHashes[i] = Shader.PropertyToID(this.ParameterNames[i]);
            }
        }

        
    }
}
