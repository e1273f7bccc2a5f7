/*
 * Fills the action timeline from the beat map and the track curve. One pass queues crystals and
 * pillars on lanes chosen by a track-seeded generator, and arks on beats above 60% of the loudest.
 * It also queues cells, hex cells and mons at fixed time steps, each type with its own last-placed
 * time; the end wall follows. Each queued object is created some seconds before its beat and, away
 * from the track end, destroyed shortly after it.
 */
using System;
using MathUtilsUnity;
using MusicRacer.Characters;
using MusicRacer.LevelModules.LevelContents;
using SoundUtils;
using UnityEngine;

namespace MusicRacer.LevelModules
{
	public class SeekerContentCreator : LevelContentGeneratorBase
	{
		#region Fields
		#region Inspector variables

		public LevelContentObj ark0_prefab;

		public LevelContentObj cell_prefab;
		public float           cellStep;

		public LevelContentObj hexCell_prefab;
		public float           hexCellStep;
		public float           hexCellNormOffset_min;
		public float           hexCellNormOffset_max;

		public LevelContentObj mon_prefab;
		public float           monStep;
		public float           monNormOffset_min;
		public float           monNormOffset_max;
		public float           monForwOffset_min;
		public float           monForwOffset_max;

		#endregion
		#endregion
		public override void PreGenerateContent()
		{
			base.PreGenerateContent();

			System.Random rand = new System.Random(PointsCreator.GetSeed());

			float f_max = Mathf.Max(BeatMap);

			float t_sec_cell    = 0f;
			float t_sec_hexCell = 0f;
			float t_sec_mon     = 0f;

			int   i_prev     = 0;
			float t_sec_prev = 0f;

			for (int i = 0; i < BeatMap.Length; i++)
			{
				// Samples within deadZone seconds of either end are skipped for all content.
				float t       = i / (float) (BeatMap.Length - 1);
				float t_sec   = t * TrackLengthInSec;
				if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone) continue;
				
				if (BeatMap[i] > 0)
				{
					int i_line = i_prev;
					// Beats closer than 0.2 s to the previous one keep its lane and place nothing,
					// but they still move the timer forward.
					if (t_sec - t_sec_prev > 0.2f)
					{
						if (t_sec - t_sec_prev > 0.2f)
						{
							// The last of ten seeded draws is taken and retried until it lies
							// within one lane of the previous lane.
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

						// Roughly one crystal in five adds a pillar on a different lane where the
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
					CreateArk(t, t_sec, 0f);
				}

				// Step timers start at 0 and fire on the first unskipped sample more than one step
				// past the last placement. With cellStep 2 and samples every 0.1 s, cells land
				// about 2.1 s apart.
				if (t_sec - t_sec_cell > cellStep)
				{
					CreateCell(t, t_sec);
					t_sec_cell = t_sec;
				}

				if (t_sec - t_sec_hexCell > hexCellStep)
				{
					CreateHexCell(t, t_sec);
					t_sec_hexCell = t_sec;
				}

				if (t_sec - t_sec_mon > monStep)
				{
					CreateMon(t, t_sec);
					t_sec_mon = t_sec;
				}
			}

			CreateEndWall();
		}

		/// <summary>
		/// The ark appears 6 s before its beat, sits offset along the tangent and faces along the
		/// bitangent with the normal up. Unless it is near the track end, it is destroyed 1.5 s
		/// after the beat.
		/// </summary>
		private void CreateArk(float t, float t_sec, float offset)
		{
			ActionTimelineObj.Add(() =>
			{
				LevelContentObj ark = Instantiate(ark0_prefab);
				ContentManager.AddObj(ark);
				if (t_sec < TrackLengthInSec - deadZone*16f)
				{
					ActionTimelineObj.Add(() => { Destroy(ark.gameObject); }, t_sec + 1.5f);
				}

				ark.CoordsGoComponent.Coords = Coords;
				ark.CoordsGoComponent.PosInCoords =
					PointsCreator.GetPoint(t) +
					PointsCreator.GetTangent(t, 1e-5) * offset;

				Vector3  tang    = PointsCreator.GetBitangent(t, 1e-5);
				Vector3d normalD = PointsCreator.GetNormal(t, 1e-5);
				Vector3 norm    = normalD;

				ark.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(tang, norm);
				
				foreach (ISpectrumObserver observer in ark.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - 6f);
		}

		/// <summary>
		/// Mons are queued 30 s early and destroyed 7.5 s after their beat.
		/// </summary>
		private void CreateMon(float t, float t_sec)
		{
			ActionTimelineObj.Add(() =>
			{
				LevelContentObj mon = Instantiate(mon_prefab);
				mon.CoordsGoComponent.Coords = Coords;
				ContentManager.AddObj(mon);
				if (t_sec < TrackLengthInSec - deadZone*16f)
				{
					ActionTimelineObj.Add(() => { Destroy(mon.gameObject); }, t_sec + 7.5f);
				}

				// Takes a random direction in the XY plane, scaled between the normal offsets, and
				// adds a forward offset along Vector3d.forward rather than the tangent.
				Vector3d norm = (Vector3d) (Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.value * 360f)) * Vector3.up) * UnityEngine.Random.Range(monNormOffset_min, monNormOffset_max);
				norm += Vector3d.forward * UnityEngine.Random.Range(monForwOffset_min, monForwOffset_max);
				mon.CoordsGoComponent.PosInCoords =
					PointsCreator.GetPoint(t) + norm;

				mon.CoordsGoComponent.RotationInCoords = Quaternion.identity;
				
				foreach (ISpectrumObserver observer in mon.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - 30f);
		}

		/// <summary>
		/// Hex cells show 4 s before the beat and last 1 s past it. They sit on a ring around the
		/// track point in the XY plane, at a radius between the min and max offsets.
		/// </summary>
		private void CreateHexCell(float t, float t_sec)
		{
			ActionTimelineObj.Add(() =>
			{
				LevelContentObj obj = Instantiate(hexCell_prefab);
				ContentManager.AddObj(obj);
				if (t_sec < TrackLengthInSec - deadZone*16f)
				{
					ActionTimelineObj.Add(() => { Destroy(obj.gameObject); }, t_sec + 1f);
				}

				Vector3d norm = Quaternion.Euler(new Vector3(0f, 0f, UnityEngine.Random.value * 360f)) * Vector3.up * UnityEngine.Random.Range(hexCellNormOffset_min, hexCellNormOffset_max);

				obj.CoordsGoComponent.Coords = Coords;
				obj.CoordsGoComponent.PosInCoords =
					PointsCreator.GetPoint(t) + norm;

				obj.CoordsGoComponent.RotationInCoords = Quaternion.identity;

				foreach (ISpectrumObserver observer in obj.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - 4f);
		}

		/// <summary>
		/// Cells show 4 s early and last 1 s past the beat. Each sits at the track point plus the
		/// tangent vector and keeps a fixed world-forward rotation.
		/// </summary>
		private void CreateCell(float t, float t_sec)
		{
			ActionTimelineObj.Add(() =>
			{
				LevelContentObj obj = Instantiate(cell_prefab);
				ContentManager.AddObj(obj);
				if (t_sec < TrackLengthInSec - deadZone*16f)
				{
					ActionTimelineObj.Add(() => { Destroy(obj.gameObject); }, t_sec + 1f);
				}

				obj.CoordsGoComponent.Coords = Coords;
				obj.CoordsGoComponent.PosInCoords =
					PointsCreator.GetPoint(t) + PointsCreator.GetTangent(t, 1e-5);

				obj.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(Vector3.forward, Vector3.up);

				foreach (ISpectrumObserver observer in obj.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - 4f);
		}
	}
}
