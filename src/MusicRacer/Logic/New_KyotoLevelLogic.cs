/*
 * Builds a five-lane track from the song's amplitudes and keeps extending it while the song plays.
 * Init smooths and rescales the amplitudes and has SplineBuilder build a path from them. It hands
 * the path's high-resolution points, normals and tangents to every lane, then configures
 * ContentGenerator, pre-generates content and spawns the character. Each Update feeds the current
 * playback time to every lane and to ContentGenerator.
 */
using MusicRacer.LevelModules;
using System;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class New_KyotoLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator segCenter;
        public TrackSegmentCreator segLeft;
        public TrackSegmentCreator segRight;
        public TrackSegmentCreator segL0;
        public TrackSegmentCreator segL1;


        public override void Init()
        {
            base.Init();
            // CreateCurves runs after base.Init and before GeneratePoints; the spline arrays read
            // below exist only once GeneratePoints has passed the smoothed amplitudes to
            // SplineBuilder.
            CreateCurves();

            GeneratePoints();

            var trackLength = AudioPlayerObj.Length_sec;
            var points = SplineBuilder.Points_hires.ToArray();
            var normals = SplineBuilder.Normals_hires.ToArray();
            var tangents = SplineBuilder.Tangents_hires.ToArray();

            segCenter.Coords = this.Coords;
            segLeft.Coords = this.Coords;
            segRight.Coords = this.Coords;
            segL0.Coords = this.Coords;
            segL1.Coords = this.Coords;

            // All five lanes receive the same points, normals and tangents, so their segments follow
            // one path. Each lane takes the TrackMeshCreator from its own children.
            segCenter.PreGenerateSegments(points, normals, tangents, segCenter.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segLeft.PreGenerateSegments(points, normals, tangents, segLeft.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segRight.PreGenerateSegments(points, normals, tangents, segRight.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segL0.PreGenerateSegments(points, normals, tangents, segL0.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segL1.PreGenerateSegments(points, normals, tangents, segL1.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = this.ContentManager;
            ContentGenerator.Coords = this.Coords;
            ContentGenerator.BeatMap = this.beatmap;
            ContentGenerator.TrackLengthInSec = trackLength;

            ContentGenerator.PreGenerateContent();

            SpawnCharacter();

            Resources.UnloadUnusedAssets();
            // Optimized mode lets the runtime decide whether a full collection is worthwhile now;
            // the unload above is started but not awaited.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
        }


        protected override void Update()
        {
            base.Update();
            float time = AudioPlayerObj.Time_sec;
            segCenter.TryCreateNext(time);
            segLeft.TryCreateNext(time);
            segRight.TryCreateNext(time);
            segL0.TryCreateNext(time);
            segL1.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
            // ContentGenerator gets two attempts per frame against one per lane.
            ContentGenerator.TryCreateNext(time);
        }

        private void GeneratePoints()
        {
            // Working on a clone leaves amplitudes raw, so maxBeforeSmooth measures the unsmoothed
            // peak.
            amplitudesSmooth = (float[])amplitudes.Clone();
            var maxBeforeSmooth = Mathf.Max(amplitudes);

            ArrayUtils.GaussSmooth(amplitudesSmooth, 500);
            var maxAfterSmooth = Mathf.Max(amplitudesSmooth);

            // Raw peak 0.8 and smoothed peak 0.2 give targetStep 0.8 / 0.2 * 1.5 = 6; the clamp
            // caps it at 1 / 0.2 = 5, so the factor times the smoothed peak never passes 1.
            var targetStep = maxBeforeSmooth / maxAfterSmooth * 1.5f;

            // A silent track stays flat: its zero peak gives no gain.
            if (maxAfterSmooth > 0)
                ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(targetStep, 0, 1f / maxAfterSmooth));
            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }
    }
}
