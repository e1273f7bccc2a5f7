/*
 * Sets up a level whose five segment layers are built from SplineBuilder's coarse Points, Normals
 * and Tangents instead of hires samples, after 400 smoothing passes on the amplitudes. It then
 * pre-generates content, spawns the character and cleans up. Each frame every layer gets one build
 * attempt. The content generator gets two, placed between the first three layers and the last two.
 */
using MathUtilsUnity;
using MusicRacer.LevelModules;
using System;
using System.Linq;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class FireworksLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator trackSegmentCreatorLeft;
        public TrackSegmentCreator trackSegmentCreatorCenter;
        public TrackSegmentCreator trackSegmentCreatorRight;
        public TrackSegmentCreator trackSegmentCreatorL0;
        public TrackSegmentCreator trackSegmentCreatorL1;

        public override void Init()
        {
            base.Init();
            CreateCurves();
            GeneratePoints();

            var trackLenInSec = AudioPlayerObj.Length_sec;
            // These are the builder's own arrays, not copies, so maxPointsPerSegment counts coarse
            // points here.
            var points = SplineBuilder.Points;
            var normals = SplineBuilder.Normals;
            var tangents = SplineBuilder.Tangents;

            trackSegmentCreatorLeft.Coords = Coords;
            // Coords is assigned before each PreGenerateSegments call; CreateSegment reads it when
            // a queued build runs.
            trackSegmentCreatorLeft.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorLeft.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            trackSegmentCreatorCenter.Coords = Coords;
            trackSegmentCreatorCenter.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorCenter.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            trackSegmentCreatorRight.Coords = Coords;
            trackSegmentCreatorRight.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorRight.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            trackSegmentCreatorL0.Coords = Coords;
            trackSegmentCreatorL0.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorL0.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            trackSegmentCreatorL1.Coords = Coords;
            trackSegmentCreatorL1.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorL1.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);

            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = ContentManager;
            ContentGenerator.Coords = Coords;
            ContentGenerator.BeatMap = beatmap;
            ContentGenerator.TrackLengthInSec = trackLenInSec;
            // Runs after ContentManager, Coords, BeatMap and TrackLengthInSec are set on the
            // generator.
            ContentGenerator.PreGenerateContent();

            SpawnCharacter();
            Resources.UnloadUnusedAssets();
            // Frees unreferenced assets and runs a full blocking collection once generation is
            // done.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        protected override void Update()
        {
            base.Update();
            var time = AudioPlayerObj.Time_sec;
            trackSegmentCreatorLeft.TryCreateNext(time);
            trackSegmentCreatorCenter.TryCreateNext(time);
            trackSegmentCreatorRight.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
            trackSegmentCreatorL0.TryCreateNext(time);
            trackSegmentCreatorL1.TryCreateNext(time);
        }

        private void GeneratePoints()
        {
            amplitudesSmooth = (float[])amplitudes.Clone();
            float max = Mathf.Max(amplitudes);
            var gaussIters = 400;
            // 400 passes, the most of these levels.
            ArrayUtils.GaussSmooth(amplitudesSmooth, gaussIters);
            float max_smooth = Mathf.Max(amplitudesSmooth);
            float coeff = max / max_smooth * 1.5f;
            // With max 0.6 and max_smooth 0.5, coeff is 1.8 and the cap is 2, so the factor stays
            // 1.8 and the smoothed peak becomes 0.9.
            ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(coeff, 0, 1 / max_smooth));

            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }
    }
}
