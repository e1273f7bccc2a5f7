/*
 * Creates a track with a centre lane and lanes L0, L1, D0 and D1 from the song's amplitudes and
 * extends it during play. Init smooths and rescales the amplitudes into a spline. It gives the
 * five segment creators this level's Coords and the shared high-resolution points, normals and
 * tangents, then configures ContentGenerator, pre-generates content and spawns the character.
 * Update advances every lane once and ContentGenerator twice per frame.
 */
using MusicRacer.LevelModules;
using System;
using System.Linq;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class StationLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator segCenter;
        public TrackSegmentCreator segL0;
        public TrackSegmentCreator segL1;
        public TrackSegmentCreator segD0;
        public TrackSegmentCreator segD1;


        public override void Init()
        {
            base.Init();
            CreateCurves();

            GeneratePoints();

            var trackLength = AudioPlayerObj.Length_sec;

            // Coords is set on all lanes before their segments are pre-generated.
            segCenter.Coords = this.Coords;
            segL0.Coords = this.Coords;
            segL1.Coords = this.Coords;
            segD0.Coords = this.Coords;
            segD1.Coords = this.Coords;

            var points = SplineBuilder.Points_hires.ToArray();
            var normals = SplineBuilder.Normals_hires.ToArray();
            var tangents = SplineBuilder.Tangents_hires.ToArray();

            // All lanes get the same points, normals and tangents. Each takes the mesh creator found
            // in its own children.
            segCenter.PreGenerateSegments(points, normals, tangents, segCenter.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segL0.PreGenerateSegments(points, normals, tangents, segL0.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segL1.PreGenerateSegments(points, normals, tangents, segL1.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segD0.PreGenerateSegments(points, normals, tangents, segD0.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segD1.PreGenerateSegments(points, normals, tangents, segD1.GetComponentInChildren<TrackMeshCreator>(), trackLength);

            // Track info goes to ContentManager before ContentGenerator receives the manager and
            // pre-generates content.
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = this.ContentManager;
            ContentGenerator.Coords = this.Coords;
            ContentGenerator.BeatMap = this.beatmap;
            ContentGenerator.TrackLengthInSec = trackLength;

            ContentGenerator.PreGenerateContent();

            SpawnCharacter();


            Resources.UnloadUnusedAssets();
            // Optimized mode lets the runtime decide whether this collection happens now.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
        }


        protected override void Update()
        {
            base.Update();
            float time = AudioPlayerObj.Time_sec;
            segCenter.TryCreateNext(time);
            segL0.TryCreateNext(time);
            segL1.TryCreateNext(time);
            segD0.TryCreateNext(time);
            segD1.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
            // Second content attempt in the same frame.
            ContentGenerator.TryCreateNext(time);
        }

        private void GeneratePoints()
        {
            // Smoothing works on a clone so maxBeforeSmooth sees the raw peak.
            amplitudesSmooth = (float[])amplitudes.Clone();
            var maxBeforeSmooth = Mathf.Max(amplitudes);

            ArrayUtils.GaussSmooth(amplitudesSmooth, 400);
            var maxAfterSmooth = Mathf.Max(amplitudesSmooth);

            // Raw peak 0.4 and smoothed peak 0.1 give 0.4 / 0.1 * 1.5 = 6, under the cap 1 / 0.1 =
            // 10, so the factor is 6 and the smoothed peak becomes 0.6.
            var targetStep = maxBeforeSmooth / maxAfterSmooth * 1.5f;

            // A silent track stays flat: its zero peak gives no gain.
            if (maxAfterSmooth > 0)
                ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(targetStep, 0, 1f / maxAfterSmooth));
            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }
    }
}
