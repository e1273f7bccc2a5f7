/*
 * Sets up a level from the audio amplitudes. It smooths them with 200 passes, builds the curve
 * through SplineBuilder, queues segment builds for five layers from the hires arrays,
 * pre-generates content, spawns the character and cleans up. Each frame each of the five layers
 * gets one build attempt and the content generator gets two.
 */
using MathUtilsUnity;
using MusicRacer.LevelModules;
using System;
using System.Linq;
using UnityEngine;


namespace MusicRacer.Logic
{
    public class DistantLandsLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator segLeft;
        public TrackSegmentCreator segCenter;
        public TrackSegmentCreator segRight;
        public TrackSegmentCreator segL0;
        public TrackSegmentCreator segL1;

        public override void Init()
        {
            base.Init();
            CreateCurves();
            GeneratePoints();

            var trackLenInSec = AudioPlayerObj.Length_sec;

            segLeft.Coords = Coords;
            segCenter.Coords = Coords;
            segRight.Coords = Coords;
            segL0.Coords = Coords;
            segL1.Coords = Coords;

            // ToArray copies the hires lists once, and all five creators share these arrays.
            var points = SplineBuilder.Points_hires.ToArray();
            var normals = SplineBuilder.Normals_hires.ToArray();
            var tangents = SplineBuilder.Tangents_hires.ToArray();

            // Each layer sweeps its own profile, from the TrackMeshCreator under that creator,
            // along the same points.
            segLeft.PreGenerateSegments(points, normals, tangents, segLeft.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            segCenter.PreGenerateSegments(points, normals, tangents, segCenter.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            segRight.PreGenerateSegments(points, normals, tangents, segRight.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            segL0.PreGenerateSegments(points, normals, tangents, segL0.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            segL1.PreGenerateSegments(points, normals, tangents, segL1.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);

            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = ContentManager;
            ContentGenerator.Coords = Coords;
            ContentGenerator.BeatMap = beatmap;
            ContentGenerator.TrackLengthInSec = trackLenInSec;
            ContentGenerator.PreGenerateContent();

            SpawnCharacter();
            Resources.UnloadUnusedAssets();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        protected override void Update()
        {
            // base.Update runs first, then the time read from the audio player drives every
            // creator this frame.
            base.Update();
            var time = AudioPlayerObj.Time_sec;
            segLeft.TryCreateNext(time);
            segCenter.TryCreateNext(time);
            segRight.TryCreateNext(time);
            segL0.TryCreateNext(time);
            segL1.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
        }

        private void GeneratePoints()
        {
            amplitudesSmooth = (float[])amplitudes.Clone();
            float max = Mathf.Max(amplitudes);
            var gaussIters = 200;
            ArrayUtils.GaussSmooth(amplitudesSmooth, gaussIters);
            float max_smooth = Mathf.Max(amplitudesSmooth);
            // Caps the smoothed peak at 1: with max 0.9 and max_smooth 0.6, coeff 2.25 exceeds the
            // cap 1/0.6 ≈ 1.67, so the factor is 1.67 and the peak ends at 1.
            float coeff = max / max_smooth * 1.5f;
            ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(coeff, 0, 1 / max_smooth));

            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }
    }
}
