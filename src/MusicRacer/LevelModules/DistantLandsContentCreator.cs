/*
 * Builds a level from the beat map. Crystals and pillars are placed as in the other creators.
 * Strong beats, above half the map's peak, add arches. CreateGround lays tiles along track depth,
 * each with its own spawn and removal time. All objects are scheduled on ActionTimelineObj as
 * spawn actions, and each spawn action queues the object's later destroy action.
 */
namespace MusicRacer.LevelModules
{
    using System;
    using System.Collections.Generic;
    using MathUtilsUnity;
    using SoundUtils;
    using LevelContents;
    using ActionTimelines;
    using MusicRacer.Managers;
    using UnityEngine;
    using Random = System.Random;

    public class DistantLandsContentCreator : LevelContentGeneratorBase
    {
        public LevelContentObj tunnel_prefab;
        public LevelContentObj ground_prefab;
        public int groundLength;

        public override void PreGenerateContent()
        {
            base.PreGenerateContent();

            // generate cube positions
            Random rnd = new(PointsCreator.GetSeed());

            // The loudest beat value. Arches use half of it as their threshold.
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
                        // A positive beat places a crystal only when more than 0.2 s has passed
                        // since the previous positive beat. The lane may move by at most one from
                        // the last one, redrawn ten draws at a time.
                        int currIndex = lastIndex;
                        if (t_sec - lastTime > 0.2f)
                        {
                            if (t_sec - lastTime > 0.2f)
                            {
                                for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                                while (Math.Abs(currIndex - lastIndex) > 1) for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                            }

                            CreateCrystal(t, t_sec, lines[currIndex]);

                            // About one in five qualifying crystals, where the normal's z is below
                            // 0.3, also gets a pillar on a different lane. This needs at least two
                            // lanes.
                            if (PointsCreator.GetNormal(t).z < 0.3 && rnd.Next(0, 5) == 0)
                            {
                                int index = rnd.Next(0, lines.Length);
                                while (index == currIndex) index = rnd.Next(0, lines.Length);
                                CreatePillar(t, t_sec, lines[index]);
                            }
                        }
                        lastIndex = currIndex;
                        lastTime = t_sec;

                        // Checked for every positive beat, even one too close to place a crystal.
                        // With a peak of 8, beats above 4 get an arch.
                        if (BeatMap[i] > maxVal * 0.5f)
                        {
                            CreateArk(t, t_sec, 0);
                        }
                    }
                }
            }

            CreateGround();
            CreateEndWall();
        }

        /// <summary>
        /// Schedules an arch to appear 6 s before the beat and to be removed 12 s after it. It is
        /// placed at the track point, shifted along the tangent by offset.
        /// </summary>
        void CreateArk(float t, float t_sec, float offset)
        {
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj go = Instantiate(tunnel_prefab);
                ContentManager.AddObj(go);

                // this weird condition is needed because of specific between previous and current time values
                if(t_sec < TrackLengthInSec - deadZone * 16)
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

                // Faces the bitangent with the track normal as up, so the arch follows the track's
                // roll.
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

        /// <summary>
        /// Steps tile positions along z by the prefab mesh's depth. It converts each start into a
        /// track fraction by searching the points' z values, and schedules each tile to appear 5 s
        /// before that fraction's time. Each tile is removed 1.25 s after the next tile's time.
        /// </summary>
        void CreateGround()
        {
            float t_len = TrackLengthInSec;

            double step = ground_prefab.GetComponentInChildren<MeshRenderer>().bounds.size.z;
            // Tiles stop just short of the z reached at 99.9% of the track.
            double threshold = PointsCreator.GetPoint(0.999).z;

            var zPositions = new List<double>();

            for (double i = 0; i < threshold; i += step)
            {
                zPositions.Add(i);
            }

            var indices = new List<double>(PointsCreator.Points.Length);
            for (int i = 0; i < PointsCreator.Points.Length; i++) indices.Add(PointsCreator.Points[i].z);
            var groundPositions = new List<double>(zPositions.Count);
            for (int i = 0; i < zPositions.Count; i++)
            {
                // BinarySearch needs the points' z values in ascending order. On a miss it returns
                // the complement of the first larger index. Subtracting one picks the last point
                // before the tile: with z values 0, 10, 20, 30, a tile at 15 gives ~2 - 1 = 1.
                int p = indices.BinarySearch(zPositions[i]);
                if (p < 0) p = ~p - 1;

                // Turned into a fraction of the track, e.g. point 50 of 0..100 gives 0.5; a tile
                // before the first point gives -1/(n-1).
                double fraction = ((double)p) / (indices.Count - 1);
                groundPositions.Add(fraction);
            }


            for (int i = 0; i < groundPositions.Count; i++)
            {
                double t_local = groundPositions[i];
                // The last tile uses its own fraction as the end. With a 120 s track and fractions
                // 1/3 and 2/3, a tile spawns at 35 s and is removed at 81.25 s.
                double t1 = groundPositions[UnityEngine.Mathf.Min(i + 1, zPositions.Count - 1)];

                // Copied because the loop variable is shared by all closures in a C# for loop.
                int i_local = i;

                ActionTimelineObj.Add(() =>
                {
                    LevelContentObj go = Instantiate(ground_prefab);
                    ContentManager.AddObj(go);

                    go.CoordsGoComponent.Coords = Coords;
                    go.CoordsGoComponent.PosInCoords =
                        new MathUtilsUnity.Vector3d(0, 0, zPositions[i_local]);

                    var observers = go.GetComponentsInChildren<ISpectrumObserver>();
                    foreach (var observer in observers)
                    {
                        observer.SpectrumFlowMonoBeh = _spectrumFlow;
                    }

                    ActionTimelineObj.Add(() =>
                    {
                        Destroy(go.gameObject);
                    }, (float)t1 * t_len + 1.25f);
                },
                (float)t_local * t_len - 5f);
            }
        }
    }
}
