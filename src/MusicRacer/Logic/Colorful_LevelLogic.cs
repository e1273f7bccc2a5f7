/*
 * Sets up a level from the audio amplitudes. It smooths them, builds the curve with
 * trackPointsCreator, queues segment builds for five layers from its hires arrays, pre-generates
 * content and spawns the character. It subscribes to the center layer's segment event so each new
 * center segment's particle systems are stretched along it, and unsubscribes in OnDestroy. Each
 * frame every layer gets one build attempt and the content generator gets two.
 */
using MathUtilsUnity;
using MusicRacer.LevelModules;
using System;
using System.Linq;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class Colorful_LevelLogic : MusicalLevelLogic
    {
        public OffsettedSplineBuilder trackPointsCreator;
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
            float trackLenInSec = AudioPlayerObj.Length_sec;
            segLeft.Coords = Coords;
            segCenter.Coords = Coords;
            segRight.Coords = Coords;
            segL0.Coords = Coords;
            segL1.Coords = Coords;

            // Read from trackPointsCreator, the builder that GeneratePoints fills, rather than
            // from SplineBuilder.
            var points = trackPointsCreator.Points_hires.ToArray();
            var normals = trackPointsCreator.Normals_hires.ToArray();
            var tangents = trackPointsCreator.Tangents_hires.ToArray();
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

            // Subscribing here still catches every segment: PreGenerateSegments only queues
            // builds, which run later from TryCreateNext in Update.
            segCenter.OnSegmentCreated += OnSegmentCreated;
        }

        protected override void Update()
        {
            base.Update();
            var time = AudioPlayerObj.Time_sec;
            segLeft.TryCreateNext(time);
            segRight.TryCreateNext(time);
            segCenter.TryCreateNext(time);
            segL0.TryCreateNext(time);
            segL1.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
        }

        private void OnDestroy()
        {
            segCenter.OnSegmentCreated -= OnSegmentCreated;
        }

        private void OnSegmentCreated(TrackSegment segment, Vector3d start, Vector3d end)
        {
            foreach (var particle in segment.GetComponentsInChildren<ParticleSystem>())
            {
                // Aims each particle system along the chord from the segment's first point to its
                // last point and sets the shape length to that chord's length.
                particle.transform.rotation = Quaternion.LookRotation((Vector3)(end - start));
                // The shape module is a struct handle, and setting its length writes through to
                // the particle system.
                var shape = particle.shape;
                shape.length = (float)(end - start).Magnitude;
            }
        }

        private void GeneratePoints()
        {
            amplitudesSmooth = (float[])amplitudes.Clone();
            float max = Mathf.Max(amplitudes);
            // Five passes is far lighter smoothing than the other levels use.
            int gaussIters = 5;
            ArrayUtils.GaussSmooth(amplitudesSmooth, gaussIters);
            float max_smooth = Mathf.Max(amplitudesSmooth);
            float coeff = max / max_smooth * 1.5f;
            // OffsettedSplineBuilder divides by the array maximum for heights and speeds, so this
            // uniform factor cancels there; it does change the values hashed into the noise seed.
            ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(coeff, 0, 1 / max_smooth));

            trackPointsCreator.GeneratePoints(amplitudesSmooth);
        }
    }
}
