/*
 * Builds a level from the beat map. Crystals and pillars go on lanes, using a Random seeded from
 * the track. Every sample above half the map's peak gets a firework arc scheduled on
 * ActionTimelineObj. Each arc queues its own destroy action when it spawns.
 */
namespace MusicRacer.LevelModules
{
    using System;
    using MathUtilsUnity;
    using SoundUtils;
    using LevelContents;
    using ActionTimelines;
    using UnityEngine;
    using Random = System.Random;

    public class FireworksContentCreator : LevelContentGeneratorBase
    {
        public LevelContentObj arc0_prefab;
        public LevelContentObj arc1_prefab;

        public override void PreGenerateContent()
        {
            base.PreGenerateContent();

            // generate cube positions
            Random rnd = new(PointsCreator.GetSeed());

            // The loudest beat. Arcs fire on samples above half of it.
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
                        // Unlike the lastTime update in the other creators, lastIndex and lastTime
                        // move only when a crystal is placed. The 0.2 s gap is measured from the
                        // last placed crystal: beats at 1.0, 1.1 and 1.25 s place at 1.0 and 1.25.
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

                            // A pillar is added about one in five times where the normal's z is
                            // below 0.3, on a lane other than the crystal's. This needs at least
                            // two lanes.
                            if (PointsCreator.GetNormal(t).z < 0.3 && rnd.Next(0, 5) == 0)
                            {
                                int index = rnd.Next(0, lines.Length);
                                while (index == currIndex) index = rnd.Next(0, lines.Length);
                                CreatePillar(t, t_sec, lines[index]);
                            }
                            lastIndex = currIndex;
                            lastTime = t_sec;
                        }
                    }

                    // Tested for every sample outside the dead zones, not only positive ones.
                    if (BeatMap[i] > maxVal * 0.5f)
                    {
                        CreateArcs(t, t_sec);
                    }
                }
            }
            CreateEndWall();
        }

        /// <summary>
        /// Spawns an arc delta seconds before the beat and removes it delta * 2 seconds after it.
        /// Arc 0 is chosen 60% of the time and arc 1 otherwise.
        /// </summary>
        void CreateArcs(float t, float t_sec)
        {
            float delta = 5f;

            ActionTimelineObj.Add(() =>
            {
                LevelContentObj go = Instantiate(UnityEngine.Random.value < 0.6f ? arc0_prefab : arc1_prefab);
                ContentManager.AddObj(go);

                // this weird condition is needed because of specific between previous and current time values
                if (t_sec < TrackLengthInSec - deadZone * 16)
                    ActionTimelineObj.Add(
                        () =>
                        {
                            Destroy(go.gameObject);
                        },
                        t_sec + delta * 2);

                go.CoordsGoComponent.Coords = Coords;
                Vector3d bitangent = PointsCreator.GetBitangent(t);

                go.CoordsGoComponent.PosInCoords = PointsCreator.GetPoint(t);
                // Uses world up instead of the track normal, so the arc stays upright while facing
                // along the bitangent.
                go.CoordsGoComponent.RotationInCoords =
                    Quaternion.LookRotation(bitangent, Vector3.up);


                var observers = go.GetComponentsInChildren<ISpectrumObserver>();
                foreach (var observer in observers)
                {
                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
                }


            },
            t_sec - delta);
        }
    }
}
