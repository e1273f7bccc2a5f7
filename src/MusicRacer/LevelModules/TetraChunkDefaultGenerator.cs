/*
 * Supplies terrain height for tetra chunks from seeded two-octave fractal Perlin noise.
 */
using UnityEngine;

namespace MusicRacer.LevelModules
{
	public class TetraChunkDefaultGenerator : MonoBehaviour, ITetraChunkGenerator
	{
		public float frequency;
		public float amplitude;
		public float minHeight;
		protected FastNoiseF noiseGen;

		public virtual TetraGrid TetraGrid_module { get; set; }

		public int Seed { get; set; }

		/// <summary>
		/// Adds two noise samples plus 1 and multiplies by amplitude, then squeezes anything below
		/// minHeight: amplitude 10 and a sum of -0.8 give 2, which becomes 5.2 with minHeight 5.
		/// </summary>
		public virtual float GetHei(float x, float z, float xx, float zz)
		{
			float hei = 0f;
					
			hei += noiseGen.GetPerlinFractal(x, z);
			hei += noiseGen.GetPerlinFractal(xx, zz);
			hei += 1f;
					
			hei *= amplitude;
			if (hei < minHeight)
			{
				hei *= 0.1f;
				hei += minHeight;
			}
					
			return hei;
		}

		/// <summary>
		/// Seed must be set before Awake runs to take effect.
		/// </summary>
		protected virtual void Awake()
		{
			noiseGen = new FastNoiseF(Seed);
			noiseGen.SetFrequency(frequency);
			noiseGen.SetFractalOctaves(2);
		}
	}
}
