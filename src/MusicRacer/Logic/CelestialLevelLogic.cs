/*
 * Sets up a level with five track layers. It builds the curve from smoothed amplitudes, queues
 * segment builds for each layer from the hires arrays, pre-generates level content, spawns the
 * character and forces a cleanup. Each frame every layer gets one build attempt and the content
 * generator gets four.
 */
using MathUtilsUnity;
using MusicRacer.LevelModules;
using System;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class CelestialLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator segCenter;
        public TrackSegmentCreator segL0;
        public TrackSegmentCreator segL1;
        public TrackSegmentCreator segL2;
        public TrackSegmentCreator segL3;

        public override void Init()
        {
            base.Init();
            CreateCurves();
            GeneratePoints();
            var trackLenInSec = AudioPlayerObj.Length_sec;
            // Copied to arrays once and shared by all five creators.
            var points = SplineBuilder.Points_hires.ToArray();
            var normals = SplineBuilder.Normals_hires.ToArray();
            var tangents = SplineBuilder.Tangents_hires.ToArray();

            segCenter.Coords = Coords;
            segL0.Coords = Coords;
            segL1.Coords = Coords;
            segL2.Coords = Coords;
            segL3.Coords = Coords;

            segCenter.PreGenerateSegments(points, normals, tangents, segCenter.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            segL0.PreGenerateSegments(points, normals, tangents, segL0.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            segL1.PreGenerateSegments(points, normals, tangents, segL1.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            segL2.PreGenerateSegments(points, normals, tangents, segL2.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);
            segL3.PreGenerateSegments(points, normals, tangents, segL3.GetComponentInChildren<TrackMeshCreator>(), trackLenInSec);

            // All of the content generator's inputs are set before PreGenerateContent runs.
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = ContentManager;
            ContentGenerator.Coords = Coords;
            ContentGenerator.BeatMap = beatmap;
            ContentGenerator.TrackLengthInSec = trackLenInSec;
            ContentGenerator.PreGenerateContent();

            SpawnCharacter();
            // Frees unreferenced assets and runs a full blocking collection while still in setup.
            Resources.UnloadUnusedAssets();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        protected override void Update()
        {
            base.Update();
            var time = AudioPlayerObj.Time_sec;
            segCenter.TryCreateNext(time);
            segL0.TryCreateNext(time);
            segL1.TryCreateNext(time);
            segL2.TryCreateNext(time);
            segL3.TryCreateNext(time);
            for (var i = 0; i < 4; i++)
                ContentGenerator.TryCreateNext(time);
        }

        private void GeneratePoints()
        {
            amplitudesSmooth = (float[])amplitudes.Clone();
            var max = Mathf.Max(amplitudes);
            ArrayUtils.GaussSmooth(amplitudesSmooth, 300);
            var max_smooth = Mathf.Max(amplitudesSmooth);
            // Scales the smoothed peak. With max 4 and max_smooth 2, coeff is 3, but the cap 1/2
            // wins and the peak becomes 1. With max 0.5 and max_smooth 0.4, coeff 1.875 is under
            // the cap 2.5 and the peak becomes 0.75.
            var coeff = max / max_smooth * 1.5f;
            ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(coeff, 0, 1 / max_smooth));

            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }
    }
}
