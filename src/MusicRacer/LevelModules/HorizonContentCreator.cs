/*
 * Builds a level from the beat map. Crystals and pillars are placed on lanes with a Random seeded
 * from the track. Every sample above half the map's peak also gets an arch. Arches are scheduled
 * on ActionTimelineObj, and each spawned arch queues its own destroy action.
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

    public class HorizonContentCreator : LevelContentGeneratorBase
    {
        public LevelContentObj ark0_prefab, ark1_prefab, ark2_prefab;


        public override void PreGenerateContent()
        {
            base.PreGenerateContent();

            // generate cube positions
            Random rnd = new(PointsCreator.GetSeed());

            // The loudest beat. Samples above half of it get an arch.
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
                        // Positive beats within 0.2 s of the previous positive beat place no
                        // crystal. They still move lastIndex and lastTime below.
                        if (t_sec - lastTime > 0.2f)
                        {
                            if (t_sec - lastTime > 0.2f)
                            {
                                // Redraws the lane, ten draws per attempt, until it is within one
                                // of the previous lane.
                                for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                                while (Math.Abs(currIndex - lastIndex) > 1) for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                            }

                            CreateCrystal(t, t_sec, lines[currIndex]);

                            // About one crystal in five where the normal's z is below 0.3 also
                            // gets a pillar. Its lane is redrawn until it differs from the
                            // crystal's, so at least two lanes are needed.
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

                    // Outside the positive-beat check, so any sample above half the peak counts,
                    // whether or not a crystal was placed.
                    if (BeatMap[i] > maxVal * 0.5f)
                    {
                        CreateArk(t, t_sec, 0);
                    }
                }
            }
            CreateEndWall();
        }

        /// <summary>
        /// Spawns an arch 6 s before the beat and removes it 12 s after. It sits on the track point
        /// shifted along the tangent by offset.
        /// </summary>
        void CreateArk(float t, float t_sec, float offset)
        {
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj prefab = ark0_prefab;
                // Range(0, 100) returns 0 to 99, so ark1 is picked 33 times in 100 and ark0
                // otherwise.
                if (UnityEngine.Random.Range(0, 100) < 33) prefab = ark1_prefab;
                LevelContentObj go = Instantiate(prefab);
                ContentManager.AddObj(go);

                // this weird condition is needed because of specific between previous and current time values
                if (t_sec < TrackLengthInSec - deadZone * 16)
                    ActionTimelineObj.Add(
                        () =>
                        {
                            Destroy(go.gameObject);
                        },
                        t_sec + 12f);

                go.CoordsGoComponent.Coords = Coords;
                go.CoordsGoComponent.PosInCoords =
                    PointsCreator.GetPoint(t) + (PointsCreator.GetTangent(t) * offset);
                Vector3 bitangent = PointsCreator.GetBitangent(t);
                Vector3 normal = PointsCreator.GetNormal(t);

                // Forward is the bitangent and up is the track normal, so the arch rolls with the
                // track.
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
