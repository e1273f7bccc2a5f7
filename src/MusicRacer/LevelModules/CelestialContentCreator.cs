/*
 * Builds a level's content from the beat map ahead of play. PreGenerateContent walks the beat
 * samples with a seeded Random, placing crystals on lanes and sometimes pillars. CreateTunnel then
 * walks the track points by accumulated distance and schedules tunnel pieces on ActionTimelineObj.
 * Each piece queues its own destroy action once it spawns. Positions and rotations come from
 * PointsCreator's points, normals and bitangents.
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

    public class CelestialContentCreator : LevelContentGeneratorBase
    {
        public LevelContentObj[] tunnel_prefabs;

        public float Spacer = 50f;

        public double[] TunnelLengths;

        public override void PreGenerateContent()
        {
            base.PreGenerateContent();

            // generate cube positions
            Random rnd = new(PointsCreator.GetSeed());

            // lastIndex and lastTime hold the lane and time of the previous positive beat. Because
            // rnd is seeded from PointsCreator, the same seed repeats the same lane and pillar
            // choices.
            int lastIndex = 0;
            float lastTime = 0;

            for (int i = 0; i < BeatMap.Length; i++)
            {
                // Maps sample index to track fraction and seconds. With 101 samples and a 200 s
                // track, i = 50 gives t = 0.5 and t_sec = 100.
                float t = i / (float)(BeatMap.Length - 1);
                float t_sec = t * TrackLengthInSec;

                // exclude deadzones
                if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone) continue;

                {
                    if (BeatMap[i] > 0)
                    {
                        int currIndex = lastIndex;
                        // lastTime is updated for every positive beat, placed or not, so a run of
                        // close beats is thinned. Beats at 1.0, 1.1, 1.25 and 1.5 s place only at
                        // 1.0 and 1.5, because 1.25 is measured from 1.1.
                        if (t_sec - lastTime > 0.2f)
                        { 
                            if (t_sec - lastTime > 0.2f)
                            {
                                // Each attempt uses ten draws and keeps the last one. Draws repeat
                                // until the lane is at most one away from the previous lane, so
                                // crystals never jump more than one lane.
                                for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                                while (Math.Abs(currIndex - lastIndex) > 1) for (int j = 0; j < 10; j++) currIndex = rnd.Next(0, lines.Length);
                            }

                            CreateCrystal(t, t_sec, lines[currIndex]);

                            // About one crystal in five gets a pillar, and only where the normal's
                            // z is below 0.3. The lane is redrawn until it differs from the
                            // crystal's lane, which needs at least two lanes for the loop to end.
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

            CreateTunnel();
            CreateEndWall();
        }

        void CreateTunnel()
        {
            var pts = PointsCreator.Points;
            int c = pts.Length;

            // Distance travelled along the point list, which needs at least two points. This sum
            // is what tunnel lengths are measured against.
            double accLen = (pts[1] - pts[0]).Magnitude;

            double lastTunnelPivot = 0;
            int lastTunnelIndex = 0;
            int currTunnelIndex = 0;
            for (int i = 1; i < c; i++)
            {
                float t = i / (float)(c - 1);
                float t_sec = t * TrackLengthInSec;

                double currDist = (pts[i] - pts[i - 1]).Magnitude;

                accLen += currDist;


                // A tunnel is due once the current tunnel's length has been covered since the last
                // pivot. When the next prefab differs, a further Spacer gap is also required. With
                // TunnelLengths[0] = 100 and Spacer = 50, a repeat of prefab 0 is placed at 100,
                // and any other prefab waits until 150.
                if (accLen>= lastTunnelPivot + TunnelLengths[lastTunnelIndex])
                {
                    if (currTunnelIndex == lastTunnelIndex || accLen >= lastTunnelPivot + TunnelLengths[lastTunnelIndex]+ Spacer)
                    {
                        // C# for-loop variables are shared by all closures, and currTunnelIndex
                        // changes below. The loop values are therefore copied so each scheduled
                        // action sees its own point and prefab.
                        int i_local = i;
                        int currPrefabIndex_local = currTunnelIndex;
                        ActionTimelineObj.Add(
                            () =>
                            {
                                LevelContentObj go = UnityEngine.Object.Instantiate(tunnel_prefabs[currPrefabIndex_local]);
                                ContentManager.AddObj(go);

                                go.CoordsGoComponent.Coords = Coords;
                                go.CoordsGoComponent.PosInCoords = pts[i_local];
                                go.CoordsGoComponent.Tr.rotation =
                                    Quaternion.LookRotation(PointsCreator.Bitangents[i_local], PointsCreator.Normals[i_local]);

                                var children = go.GetComponentsInChildren<ISpectrumObserver>();
                                foreach (var observer in children)
                                {
                                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
                                }

                                // This is queued while the timeline is running the spawn group. It
                                // lives 8 s in all: spawned at t_sec - 5 and removed at t_sec + 3.
                                ActionTimelineObj.Add(
                                    () =>
                                        {
                                            // Unity reports a destroyed object as null, so a piece
                                            // already removed elsewhere is skipped.
                                            if (go != null) UnityEngine.Object.Destroy(go.gameObject);
                                        },
                                    t_sec + 3);
                            },
                            t_sec - 5);

                        lastTunnelPivot = accLen;
                        lastTunnelIndex = currTunnelIndex;
                        // TunnelLengths is indexed by prefab index, so it needs an entry for each
                        // tunnel prefab. The next prefab is drawn from UnityEngine.Random, not
                        // from the seeded rnd.
                        currTunnelIndex = UnityEngine.Random.Range(0, tunnel_prefabs.Length);
                    }
                }
            }
        }
    }
}
