/*
 * Pooled terrain chunk in the coordinate system. Entering the pool deactivates it and parks it
 * 1000 units below the origin, and leaving the pool reactivates it. Each frame it passes the
 * observer's offset from the chunk to its material. At Start it hooks both spectrum color
 * reactions to its sector's grid.
 */
using MathUtilsUnity;
using MusicRacer.Characters;
using MusicRacer.Effects;
using UnityEngine;

namespace MusicRacer.LevelModules
{
	public class TetraChunkGo : CoordinatesAnchor.CoordsTr, IPoolable
	{
		public MeshFilter Mf { get; private set; }
		public MeshRenderer Mr { get; private set; }

		public TetraChunkSector Sector { get; set; }

		public SpectrumColorReaction spectrumColorReaction0;
		public SpectrumColorReaction spectrumColorReaction1;

		public void DestroyObject()
		{
			Destroy(gameObject);
		}

		public void OnAddedToPool()
		{
			gameObject.SetActive(false);
			PosInCoords = (Vector3d.up * -1000f);
		}

		public void OnRemovedFromPool()
		{
			gameObject.SetActive(true);
		}

		public void UpdateMaterial()
		{
			Mr.material.SetVector("_ObserverRelativePos", Coords.Observer.position - Tr.position);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// MeshFilter.mesh and Renderer.material return instances, so they are destroyed along
			// with the chunk.
			DestroyImmediate(GetComponent<MeshFilter>().mesh);
			DestroyImmediate(Mr.material);
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			// Cached here because UpdateMaterial and OnDestroy rely on Mr.
			Mf = GetComponent<MeshFilter>();
			Mr = GetComponent<MeshRenderer>();
		}

		/// <summary>
		/// Sector must be assigned before Start runs.
		/// </summary>
		private void Start()
		{
			spectrumColorReaction0.SpectrumFlowMonoBeh = Sector.TetraGrid_module.SpectrumFlowComponent;
			spectrumColorReaction1.SpectrumFlowMonoBeh = Sector.TetraGrid_module.SpectrumFlowComponent;
		}

		private void Update()
		{
			UpdateMaterial();
		}
	}
}
