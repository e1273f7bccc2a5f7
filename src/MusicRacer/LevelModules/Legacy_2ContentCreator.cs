/*
 * Builds a level from the beat map. Crystals and pillars are placed on lanes with a Random seeded
 * from the track. Two thresholds on the map's peak add more objects: samples above half the peak
 * get an arch, and those above a fifth get a scattered polyhedron decoration. A sample above half
 * gets both. Every object is scheduled on ActionTimelineObj and queues its own short-lived destroy
 * action once spawned.
 */
namespace MusicRacer.LevelModules
{
    using System;
    using MathUtilsUnity;
    using SoundUtils;
    using LevelContents;
    using ActionTimelines;
    using MusicRacer.Managers;
    using UnityEngine;
    using Random = System.Random;

    public class Legacy_2ContentCreator : LevelContentGeneratorBase
    {
        public LevelContentObj ark0_prefab;
        public LevelContentObj hedra_prefab;

        /// <summary>
        /// The upper bound for how far a decoration is placed from the track point. The lower bound
        /// is the spawned object's radius.
        /// </summary>
        public float hedraMaxRadius;


        public override void PreGenerateContent()
        {
            base.PreGenerateContent();

            // generate cube positions
            Random rnd = new(PointsCreator.GetSeed());

            // The loudest beat. Arches use 50% of it and decorations 20%.
            float maxVal = Mathf.Max(BeatMap);
            int lastIndex = 0;
            float lastTime = 0;

            for (int i = 0; i < BeatMap.Length; i++)
            {
                float t = i / (float)(BeatMap.Length - 1);
                float t_sec = t * TrackLengthInSec;

                // exclude deadzones
                if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone) continue;

                {
                    if (BeatMap[i] > 0)
                    {
                        int currIndex = lastIndex;
                        // Beats within 0.2 s of the previous positive beat place no crystal, but
                        // they still update lastIndex and lastTime.
                        if (t_sec - lastTime > 0.2f)
                        {
                            if (t_sec - lastTime > 0.2f)
                            {
                                // Ten draws per attempt, repeated until the lane is within one of
                                // the previous lane.
                                for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                                while (Math.Abs(currIndex - lastIndex) > 1) for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                            }

                            CreateCrystal(t, t_sec, lines[currIndex]);

                            // About one crystal in five where the normal's z is below 0.3 gets a
                            // pillar on another lane. This needs at least two lanes.
                            if (PointsCreator.GetNormal(t).z < 0.3 && rnd.Next(0, 5) == 0)
                            {
                                int index = rnd.Next(0, lines.Length);
                                while (index == currIndex) index = rnd.Next(0, lines.Length);
                                CreatePillar(t, t_sec, lines[index]);
                            }
                        }
                        lastIndex = currIndex;
                        lastTime = t_sec;
                    }

                    // Both checks run for every sample outside the dead zones. With a peak of 10,
                    // a sample of 6 gets an arch and a decoration, and a sample of 3 only a
                    // decoration.
                    if (BeatMap[i] > maxVal * 0.5f)
                    {
                        CreateArk(t, t_sec, 0);
                    }

                    if (BeatMap[i] > maxVal * 0.2f)
                    {
                        CreateDecorations(t, t_sec);
                    }
                }
            }
            CreateEndWall();
        }

        /// <summary>
        /// Spawns a decoration 3 s before the beat and removes it 0.75 s after. Its life is much
        /// shorter than an arch's.
        /// </summary>
        void CreateDecorations(float t, float t_sec)
        {
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj go = Instantiate(hedra_prefab);
                ContentManager.AddObj(go);

                // this weird condition is needed because of specific between previous and current time values
                if (t_sec < TrackLengthInSec - deadZone * 16)
                    ActionTimelineObj.Add(
                        () =>
                        {
                            Destroy(go.gameObject);
                        },
                        t_sec + 3f / 4f);

                go.CoordsGoComponent.Coords = Coords;
                Vector3 bitangent = PointsCreator.GetBitangent(t);
                Vector3 normal = PointsCreator.GetNormal(t);

                go.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(
                    bitangent,
                    normal);


                Vector3d point = PointsCreator.GetPoint(t);
                // Rotates the right vector by a random 0 to 360 degrees about z, so the offset
                // lies in the x-y plane of Coords. It then scales the offset to a random distance
                // between go.radius and hedraMaxRadius from the track point.
                go.CoordsGoComponent.PosInCoords =
                    point + (Quaternion.Euler(0, 0, UnityEngine.Random.value * 360) * Vector3d.right) * UnityEngine.Random.Range(go.radius, hedraMaxRadius);


                var observers = go.GetComponentsInChildren<ISpectrumObserver>();
                foreach (var observer in observers)
                {
                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
                }


            },
            t_sec - 1.5f * 2);
        }

        /// <summary>
        /// Spawns an arch 6 s before the beat and removes it 1.5 s after, at the track point
        /// shifted along the tangent by offset.
        /// </summary>
        void CreateArk(float t, float t_sec, float offset)
        {
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj go = Instantiate(ark0_prefab);
                ContentManager.AddObj(go);

                // this weird condition is needed because of specific between previous and current time values
                if (t_sec < TrackLengthInSec - deadZone * 16)
                    ActionTimelineObj.Add(
                        () =>
                        {
                            Destroy(go.gameObject);
                        },
                        t_sec + 6f / 4f);

                go.CoordsGoComponent.Coords = Coords;
                go.CoordsGoComponent.PosInCoords =
                    PointsCreator.GetPoint(t) + (PointsCreator.GetTangent(t) * offset);
                Vector3 bitangent = PointsCreator.GetBitangent(t);
                Vector3 normal = PointsCreator.GetNormal(t);

                go.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(
                    bitangent,
                    normal);


                var observers = go.GetComponentsInChildren<ISpectrumObserver>();
                foreach (var observer in observers)
                {
                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
                }


            },
            t_sec - 6);
        }
    }
}
