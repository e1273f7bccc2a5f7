/*
 * Fills the action timeline with crystals, pillars and decorations from the beat map, then a chain
 * of rooms along the track, then the end wall. Rooms are spaced by the z distance of track points
 * and their own sizes. Each is queued 20 s ahead of the time at its point.
 */
using System;
using System.Collections.Generic;
using MathUtilsUnity;
using MusicRacer.LevelModules.LevelContents;
using SoundUtils;
using UnityEngine;

namespace MusicRacer.LevelModules
{
	public class StationContentCreator : LevelContentGeneratorBase
	{
		#region Fields
		#region Inspector variables

		public LevelContentObj[] decorations;
		public float             decorationsStep_sec;
		public float             decorationMaxRadius;

		public Room[] rooms_prefabs;
		public float  roomOffset;

		#endregion
		#endregion
		public override void PreGenerateContent()
		{
			base.PreGenerateContent();

			CreateTrackObjects();
			CreateRooms();

			CreateEndWall();
		}

		private void CreateTrackObjects()
		{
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
					// yet they still reset the gap timer.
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

				// Decorations go on beats above 30% of the loudest beat, independently of the
				// crystal gap.
				if (BeatMap[i] > f_max * 0.3f)
				{
					CreateDecorations(t, t_sec);
				}
			}
		}

		/// <summary>
		/// Each room is chosen before its threshold is known, so the next threshold uses that
		/// room's depth. With size.z 100 and roomOffset 20, the first room goes at the first point
		/// whose z is above 120.
		/// </summary>
		private void CreateRooms()
		{
			float curLength   = 0;
			int   randIndex = UnityEngine.Random.Range(0, rooms_prefabs.Length);

			List<Action> actions = new List<Action>();

			Vector3d[] points = PointsCreator.Points;
			for (int i = 0; i < points.Length; i++)
			{
				Vector3d point = points[i];
				float t       = i / (float) (points.Length - 1);
				float t_sec   = t * TrackLengthInSec;
				
				if (point.z > curLength + rooms_prefabs[randIndex].size.z + roomOffset)
				{
					// Copied so that the queued call keeps this room's index after randIndex is
					// redrawn.
					int preCreateRandIndex = randIndex;
					actions.Add(() => CreateRoom(t, t_sec, preCreateRandIndex));
					
					curLength = curLength + rooms_prefabs[randIndex].size.z + roomOffset;
					randIndex = UnityEngine.Random.Range(0, rooms_prefabs.Length);
				}
			}

			// Up to four of the last queued rooms are dropped before any room is scheduled.
			for (int i = 0; i < 4 && actions.Count > 0; i++) actions.RemoveAt(actions.Count - 1);
			for (int i = 0; i < actions.Count; i++) actions[i].Invoke();
		}

		/// <summary>
		/// Rooms appear 20 s early and are destroyed 40 s after their time unless they are near the
		/// track end.
		/// </summary>
		private void CreateRoom(float t, float t_sec, int roomIndex)
		{
			ActionTimelineObj.Add(() =>
			{
				Room obj = Instantiate(rooms_prefabs[roomIndex]);
				ContentManager.AddObj(obj);
				if (t_sec < TrackLengthInSec - deadZone*16f)
				{
					ActionTimelineObj.Add(() => { Destroy(obj.gameObject); }, t_sec + 40f);
				}

				obj.CoordsGoComponent.Coords = Coords;
				obj.CoordsGoComponent.PosInCoords =
					PointsCreator.GetPoint(t);

				// The rotation is written to the transform directly: it is reset, then rolled by a
				// random angle about world forward.
				obj.CoordsGoComponent.Tr.rotation = Quaternion.identity;

				obj.CoordsGoComponent.Tr.Rotate(Vector3.forward, UnityEngine.Random.Range(-180f, 180f),
				                                Space.World);

				foreach (ISpectrumObserver observer in obj.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - 20f);
		}

		/// <summary>
		/// A random decoration appears 10 s early, lasts 2.5 s past the beat, and faces along the
		/// bitangent with the normal up.
		/// </summary>
		private void CreateDecorations(float t, float t_sec)
		{
			ActionTimelineObj.Add(() =>
			{
				int           randIndex = UnityEngine.Random.Range(0, decorations.Length);
				LevelContentObj obj       = Instantiate(decorations[randIndex]);
				ContentManager.AddObj(obj);
				if (t_sec < TrackLengthInSec - deadZone*16f)
				{
					ActionTimelineObj.Add(() => { Destroy(obj.gameObject); }, t_sec + 2.5f);
				}

				obj.CoordsGoComponent.Coords = Coords;
				Vector3d tangent = PointsCreator.GetBitangent(t, 1e-5);
				Vector3 normal  = PointsCreator.GetNormal(t, 1e-5);
				obj.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(tangent, normal);

				Vector3d pos_t = PointsCreator.GetPoint(t);
				// The offset lies in the XY plane at a random angle, at a distance between the
				// prefab's radius and decorationMaxRadius.
				obj.CoordsGoComponent.PosInCoords =
					pos_t + Quaternion.Euler(0f, 0f, UnityEngine.Random.value * 360f) *
					Vector3d.right * UnityEngine.Random.Range(obj.radius, decorationMaxRadius);

				foreach (ISpectrumObserver observer in obj.GetComponentsInChildren<ISpectrumObserver>())
				{
					observer.SpectrumFlowMonoBeh = _spectrumFlow;
				}
			}, t_sec - 10f);
		}
	}
}
