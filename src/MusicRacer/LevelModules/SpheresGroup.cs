/*
 * A cluster of physics spheres: Start spawns them as children at random points within a unit
 * sphere of local space and hands each the group's spectrum flow. FixedUpdate then pulls every
 * sphere toward the group's centre.
 */
using System.Collections.Generic;
using MathUtilsUnity;
using MusicRacer.Characters;
using SoundUtils;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class SpheresGroup : MonoBehaviour, ISpectrumObserver
	{
		public int   SpheresCount;
		public float Force;

		[SerializeField] private Rigidbody sphere_prefab;

		[SerializeField] private SpectrumFlow _SpectrumFlowMonoBeh;

		private List<Rigidbody> spheres = new List<Rigidbody>();

		public SpectrumFlow SpectrumFlowMonoBeh
		{
			get { return _SpectrumFlowMonoBeh; }
			set { _SpectrumFlowMonoBeh = value; }
		}

		private void Start()
		{
			CreateSpheres();
		}

		private void FixedUpdate()
		{
			for (int i = 0; i < spheres.Count; i++)
			{
				Rigidbody sp  = spheres[i];
				// Normalizing makes the pull equal Force at any distance, and zero for a sphere
				// exactly at the centre.
				Vector3   dir = (transform.position - sp.transform.position).normalized * Force;
				sp.AddForce(dir);
			}
		}

		private void CreateSpheres()
		{
			for (int i = 0; i < SpheresCount; i++)
			{
				Rigidbody sph = Instantiate(sphere_prefab);
				sph.transform.SetParent(transform, false);
				sph.transform.localPosition = Random.insideUnitSphere;
				// Spheres receive the flow only if it was assigned before Start.
				foreach (ISpectrumObserver observer in sph.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = SpectrumFlowMonoBeh;
				}
				spheres.Add(sph);
			}
		}
	}
}
