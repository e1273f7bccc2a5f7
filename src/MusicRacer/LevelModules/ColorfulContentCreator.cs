/*
 * Builds a level from the beat map. Crystals go on lanes and pillars appear now and then, using a
 * Random seeded from the track. Ground tiles are scheduled on ActionTimelineObj, one per
 * groundLength cell of track depth. The tiles get no destroy action here, since Ground handles its
 * own removal.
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

    public class ColorfulContentCreator : LevelContentGeneratorBase
    {
        public Ground ground_prefab;
        public int groundLength;

        public override void PreGenerateContent()
        {
            base.PreGenerateContent();

            // generate cube positions
            Random rnd = new(PointsCreator.GetSeed());

            // The lane and time of the previous positive beat. They limit how far the next
            // crystal's lane can move and how soon another crystal can follow.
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
                        // Beats less than 0.2 s after the previous positive beat place nothing.
                        // lastTime still moves to them below.
                        if (t_sec - lastTime > 0.2f)
                        {
                            if (t_sec - lastTime > 0.2f)
                            {
                                // Keeps redrawing, ten draws per attempt, until the lane is within
                                // one of the last lane.
                                for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                                while (Math.Abs(currIndex - lastIndex) > 1) for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                            }

                            CreateCrystal(t, t_sec, lines[currIndex]);

                            // A pillar is added on a different lane about one time in five where
                            // the normal's z is below 0.3. This needs at least two lanes.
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
                }
            }

            CreateGround();
            CreateEndWall();
        }


        /// <summary>
        /// Samples the track about every 1% of its length and finds the z depth reached at each
        /// sample. It schedules one ground tile per distinct cell, 15 s before the first sample
        /// that reaches it.
        /// </summary>
        void CreateGround()
        {
            var indices = new Dictionary<int, float>();

            float delta = TrackLengthInSec * 0.01f;
            for (float i = 0; i < TrackLengthInSec; i += delta)
            {
                float timelineTime = i;
                // Turns seconds into a point index, clamped into range. At half the track length
                // with 1000 points this gives index 500.
                int currIndex = (int)Mathf.Clamp(i / TrackLengthInSec * PointsCreator.Points.Length, 0, PointsCreator.Points.Length - 1);

                double z = PointsCreator.Points[currIndex].z;
                // Rounds depth up to a multiple of groundLength. With groundLength 20, z = 45
                // gives cell 60, and z = 40 stays 40.
                int cellZ = Mathd.CeilToInt(z / groundLength) * groundLength;


                // The dictionary ensures each cell gets one tile, however many samples fall in it.
                if (!indices.ContainsKey(cellZ))
                {
                    indices.Add(cellZ, timelineTime);

                    ActionTimelineObj.Add(() =>
                    {
                        Ground go = Instantiate(ground_prefab);
                        ContentManager.AddObj(go);


                        go.CoordsGoComponent.Coords = Coords;
                        go.CoordsGoComponent.PosInCoords = new MathUtilsUnity.Vector3d(0, 0, cellZ);

                        var observers = go.GetComponentsInChildren<ISpectrumObserver>();
                        foreach (var observer in observers) observer.SpectrumFlowMonoBeh = _spectrumFlow;
                    }, timelineTime - 15);
                }
            }
        }
    }
}
