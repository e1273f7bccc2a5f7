/*
 * Fills the action timeline from the beat map and the track curve. One pass queues crystals and
 * pillars on lanes from a track-seeded generator, arcs on beats above 60% of the loudest, and
 * obelisks on beats above 40%, so every arc beat also gets an obelisk. The end wall follows.
 */
using System;
using MathUtilsUnity;
using MusicRacer.LevelModules.LevelContents;
using SoundUtils;
using UnityEngine;

namespace MusicRacer.LevelModules
{
	public class VegaContentCreator : LevelContentGeneratorBase
	{
		#region Fields
		#region Inspector variables

		public LevelContentObj arc_prefab;
		public LevelContentObj obelisk0_prefab;
		public LevelContentObj obelisk1_prefab;
		public Vector3d obeliskVolume;
		public float obeliskMinDistance;

		#endregion
		#endregion
		public override void PreGenerateContent()
		{
			base.PreGenerateContent();

			System.Random rand = new System.Random(PointsCreator.GetSeed());
			float         f_max = Mathf.Max(BeatMap);

			int   i_prev     = 0;
			float t_sec_prev = 0f;
			for (int i = 0; i < BeatMap.Length; i++)
			{
				float t       = i / (float) (BeatMap.Length - 1);
				float t_sec   = t * TrackLengthInSec;
				if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone) continue;
				
				if (BeatMap[i] > 0)
				{
					int i_line = i_prev;
					// Beats under 0.2 s after the previous one keep its lane and place nothing,
					// but they still reset the gap timer.
					if (t_sec - t_sec_prev > 0.2f)
					{
						if (t_sec - t_sec_prev > 0.2f)
						{
							// Takes the last of ten seeded draws and retries until it lies within
							// one lane of the previous lane.
							for (int j = 0; j < 10; j++)
							{
								i_line = rand.Next(0, lines.Length);
							}

							while (Math.Abs(i_line - i_prev) > 1)
							{
								for (int j = 0; j < 10; j++)
								{
									i_line = rand.Next(0, lines.Length);
								}
							}
						}

						CreateCrystal(t, t_sec, lines[i_line]);

						// About one crystal in five adds a pillar on another lane where the
						// normal's z is below 0.3.
						if (PointsCreator.GetNormal(t, 1e-5).z < 0.3f && rand.Next(0, 5) == 0)
						{
							int i_line1 = rand.Next(0, lines.Length);
							while (i_line1 == i_line) i_line1 = rand.Next(0, lines.Length);
							CreatePillar(t, t_sec, lines[i_line1]);
						}
					}
					i_prev     = i_line;
					t_sec_prev = t_sec;
				}

				if (BeatMap[i] > f_max * 0.6f)
				{
					CreateArc(t, t_sec);
				}

				if (BeatMap[i] > f_max * 0.4f)
				{
					CreateObelisk(t, t_sec, 0f);
				}
			}

			CreateEndWall();
		}

		private void CreateArc(float t, float t_sec)
		{
			// Arcs appear delta = 8 s before the beat and, unless near the track end, are
			// destroyed 2 s (delta × 0.25) after it.
			float delta = 8f;
			ActionTimelineObj.Add(() =>
			{
				LevelContentObj obj = Instantiate(arc_prefab);
				ContentManager.AddObj(obj);

				if (t_sec < TrackLengthInSec - deadZone*16f)
				{
					ActionTimelineObj.Add(() => { Destroy(obj.gameObject); }, t_sec + delta * 0.25f);
				}

				obj.CoordsGoComponent.Coords = Coords;
				Vector3d bitangent = PointsCreator.GetBitangent(t, 1e-5);
				Vector3d normalD = PointsCreator.GetNormal(t, 1e-5);
				Vector3 norm    = normalD;

				obj.CoordsGoComponent.PosInCoords =
					PointsCreator.GetPoint(t);

				// Faces along the bitangent with the track normal as up.
				obj.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(bitangent, norm);
				foreach (ISpectrumObserver observer in obj.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - delta);
		}

		/// <summary>
		/// Obelisks use either prefab at even odds, appear 10 s early and, unless near the track
		/// end, are destroyed 30 s after the beat.
		/// </summary>
		private void CreateObelisk(float t, float t_sec, float offset)
		{
			ActionTimelineObj.Add(() =>
			{
				LevelContentObj obj = Instantiate(UnityEngine.Random.Range(0, 2) == 0 ? obelisk0_prefab : obelisk1_prefab);
				ContentManager.AddObj(obj);
				if (t_sec < TrackLengthInSec - deadZone*16f)
				{
					ActionTimelineObj.Add(() => { Destroy(obj.gameObject); }, t_sec + 30f);
				}

				obj.CoordsGoComponent.Coords = Coords;
				
				Vector3 pos =
					PointsCreator.GetPoint(t);

				// x lies only on the positive side, from obeliskMinDistance to the volume's x,
				// while y and z spread symmetrically over the volume.
				pos += new Vector3(UnityEngine.Random.Range(obeliskMinDistance, (float) obeliskVolume.x),
				                   UnityEngine.Random.Range((float) -obeliskVolume.y, (float) obeliskVolume.y),
				                   UnityEngine.Random.Range((float) -obeliskVolume.z, (float) obeliskVolume.z));

				obj.CoordsGoComponent.PosInCoords = pos;
				
				Vector3 dir = PointsCreator.GetTangent(t, 1e-5);
				// Faces along the tangent, then tips 90° about the right axis of that facing.
				Quaternion facing = Quaternion.LookRotation(dir, Vector3.up);
				obj.CoordsGoComponent.RotationInCoords =
					Quaternion.AngleAxis((90f), facing * Vector3.right) * facing;
				
				foreach (ISpectrumObserver observer in obj.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - 10f);
		}
	}
}
