/*
 * Fills the action timeline with level content derived from the beat map and the track's point
 * curve. PreGenerateContent walks the beat map once, mapping each sample to a track fraction and a
 * time in seconds. It queues crystals, occasional pillars and palms, then ground tiles, the city
 * background on three quality settings, and the end wall. Lane picks use a generator seeded from
 * the track, while details inside the queued actions use UnityEngine.Random.
 */
using System;
using System.Collections.Generic;
using MathUtilsUnity;
using MusicRacer.Characters;
using MusicRacer.LevelModules.LevelContents;
using MusicRacer.Managers;
using SoundUtils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MusicRacer.LevelModules
{
	public class RetroContentCreator : LevelContentGeneratorBase
	{
		#region Fields
		#region Inspector variables

		public LevelContentObj palm0_prefab;
		public LevelContentObj palm1_prefab;
		public float           palmSlideOffset;

		public Ground ground_prefab;
		public int    groundLength;

		public LevelContentObj cityBackground_prefab;
		public Transform       cityBuildings_prefab;
		public AnimationCurve  cityHeiDistribution;
		public float           cityRadius = 4000;
		public float           cityBuildingsCount;
		public Vector3         cityOffset;

		#endregion
		#endregion
		public override void PreGenerateContent()
		{
			base.PreGenerateContent();

			System.Random rand = new System.Random(PointsCreator.GetSeed());

			float f_avg  = ArrayUtils.Average(BeatMap);
			int   i_prev = 0;

			float t_sec_prev = 0f;
			for (int i = 0; i < BeatMap.Length; i++)
			{
				// Index i maps to t in [0,1], and samples within deadZone seconds of either end of
				// the track get no content.
				float t       = i / (float) (BeatMap.Length - 1);
				float t_sec   = t * TrackLengthInSec;
				if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone) continue;
				
				if (BeatMap[i] > 0)
				{
					int i_line = i_prev;
					// A beat under 0.2 s after the previous beat keeps that lane and gets no
					// crystal, but it still resets the timer: beats at 1.0, 1.15 and 1.3 s place a
					// crystal only at 1.0.
					if (t_sec - t_sec_prev > 0.2f)
					{
						if (t_sec - t_sec_prev > 0.2f)
						{
							// Only the last of ten draws is kept, and the retry loop keeps the new
							// lane within one lane of the previous one.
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

						// About one crystal in five gets a pillar on another lane, and only where
						// the normal's z is under 0.3.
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

				// Palms go on beats above 70% of the beat map average, independent of the crystal
				// gap rule.
				if (BeatMap[i] > f_avg * 0.7f)
				{
					CreatePalm(t, t_sec);
				}
			}

			CreateGround();

			string q = QualityManager.CurrQuality;

			if (q == "QualityHigh" || q == "QualityMedium" || q == "QualityLow")
				CreateCityBackground();
			
			CreateEndWall();
		}

		/// <summary>
		/// A palm appears 5 s before its beat. Unless the beat lies within 16 dead zones of the
		/// track end, the palm is destroyed 10 s after it.
		/// </summary>
		private void CreatePalm(float t, float t_sec)
		{
			ActionTimelineObj.Add(() =>
			{
				LevelContentObj prefab;

				if (UnityEngine.Random.Range(0, 2) == 0) prefab = palm0_prefab;
				else prefab = palm1_prefab;

				LevelContentObj obj = Instantiate(prefab);

				ContentManager.AddObj(obj);
				if (t_sec < TrackLengthInSec - deadZone * 16f)
				{
					ActionTimelineObj.Add(() => { Destroy(obj.gameObject); }, t_sec + 10f);
				}

				// Range(0, 2) - 0.5, doubled, is -1 or +1, which puts the palm palmSlideOffset to
				// either side along the tangent.
				Vector3d offset = PointsCreator.GetTangent(t, 1e-5) *
				                  (UnityEngine.Random.Range(0, 2) - 0.5f) *
				                  2 * palmSlideOffset;

				obj.CoordsGoComponent.Coords = Coords;
				Vector3d  tangent = PointsCreator.GetBitangent(t, 1e-5);
				Vector3 normal = PointsCreator.GetNormal(t, 1e-5);
				obj.CoordsGoComponent.PosInCoords     = PointsCreator.GetPoint(t) + offset;
				obj.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(tangent, normal);

				Vector3 eulerAngles = obj.transform.localEulerAngles;
				eulerAngles.y                       = UnityEngine.Random.value * 360f;
				obj.transform.localEulerAngles = eulerAngles;
				foreach (ISpectrumObserver observer in obj.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - 5f);
		}

		/// <summary>
		/// Places one ground tile per groundLength cell of z, found by sampling the track in 1%
		/// steps of its length. Each tile is queued 15 s before its cell is first reached.
		/// </summary>
		private void CreateGround()
		{
			Dictionary<int, float> dict = new Dictionary<int, float>();
			float delta = TrackLengthInSec * 0.01f;
			for (float t_sec = 0; t_sec < TrackLengthInSec; t_sec += delta)
			{
				// A for-loop variable is shared by every closure, so the time is copied before the
				// lambda captures it.
				float create_t_sec = t_sec;

				int indP = (int) Mathf.Clamp(t_sec / TrackLengthInSec * PointsCreator.Points.Length, 0,
				                             PointsCreator.Points.Length - 1);

				double z = PointsCreator.Points[indP].z;

				// With groundLength 50, z = 120 rounds up to cell 150 and z = -30 rounds up to 0.
				// The dictionary keeps only the first time for each cell.
				int cellZ = Mathd.CeilToInt(z / (double) groundLength) * groundLength;
				if (!dict.ContainsKey(cellZ))
				{
					dict.Add(cellZ, create_t_sec);

					ActionTimelineObj.Add(() =>
					{
						Ground go = Instantiate(ground_prefab);
						ContentManager.AddObj(go);

						go.CoordsGoComponent.Coords = Coords;
						go.CoordsGoComponent.PosInCoords =
							new Vector3d(0, 0, cellZ);
						foreach (ISpectrumObserver observer in go.GetComponentsInChildren<ISpectrumObserver>())
						{
							observer.SpectrumFlowMonoBeh = _spectrumFlow;
						}
					}, create_t_sec - 15f);
				}
			}
		}

		/// <summary>
		/// Builds the city at the last track point right away and queues cityBuildingsCount random
		/// building copies at time 0.
		/// </summary>
		private void CreateCityBackground()
		{
			Vector3d eoPoint = PointsCreator.Points[PointsCreator.Points.Length - 1];

			LevelContentObj obj = Instantiate(cityBackground_prefab);

			obj.CoordsGoComponent.Coords     = Coords;
			obj.CoordsGoComponent.PosInCoords = eoPoint;

			Transform[] buildings = new Transform[cityBuildings_prefab.childCount];
			for (int i = 0; i < buildings.Length; i++)
			{
				buildings[i] = cityBuildings_prefab.GetChild(i);
			}

			float[] heights = new float[buildings.Length];
			float   max_hei = 0f;
			for (int i = 0; i < buildings.Length; i++)
			{
				heights[i] = buildings[i].GetComponent<MeshRenderer>().bounds.max.y;
				max_hei    = Mathf.Max(max_hei, heights[i]);
			}

			for (int i = 0; i < heights.Length; i++)
			{
				heights[i] = heights[i] / max_hei;
			}

			for (int i = 0; i < cityBuildingsCount; i++)
			{
				ActionTimelineObj.Add(() =>
				{
					int index = Random.Range(0, buildings.Length);

					// A point on a sphere is flattened to the ground plane with z halved, giving
					// an ellipse within cityRadius of the centre.
					Vector3 position =
						Vector3.Scale(Random.onUnitSphere * cityRadius, new Vector3(1f, 0f, 0.5f));

					// This is false only on a draw of 0, so about one building in fifty keeps its
					// height. The others scale by the curve at their relative distance, times 0.7
					// to 1.
					bool scaleBuilding = Random.Range(0, 50) > 0;

					Transform building = Instantiate(buildings[index]);
					building.SetParent(obj.transform, false);

					if (scaleBuilding)
					{
						float koef = cityHeiDistribution.Evaluate(position.magnitude / cityRadius);
						koef *= Random.Range(0.7f, 1f);

						building.localScale = Vector3.Scale(building.localScale, new Vector3(1f, koef, 1f));
					}

					building.Rotate(0, Random.Range(0, 360), 0);
					building.localPosition = position + cityOffset;
				}, 0f);
			}

			foreach (ISpectrumObserver observer in obj.GetComponentsInChildren<ISpectrumObserver>())
			{
				observer.SpectrumFlowMonoBeh = _spectrumFlow;
			}
		}
	}
}
