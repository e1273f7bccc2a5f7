/*
 * Builds a five-lane track from the song's amplitudes, with a Seeker and a gradient object working
 * in the same coordinates, and grows the track as the song plays. Init gives the seeker and
 * gradient this level's Coords and smooths and rescales the amplitudes into a spline. It shares
 * the spline's high-resolution points, normals and tangents with all lanes, then configures and
 * pre-runs ContentGenerator and spawns the character. Update advances each lane once and
 * ContentGenerator four times per frame.
 */
using MusicRacer.LevelModules;
using System;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class SeekerLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator segCenter;
        public TrackSegmentCreator segL0;
        public TrackSegmentCreator segL1;
        public TrackSegmentCreator segL2;
        public TrackSegmentCreator segL3;
        public Seeker seeker;
        public HardFollowCoords gradient;


        public override void Init()
        {
            base.Init();
            // Seeker.Update positions itself through coordsTr, so coordsTr needs this level's
            // Coords.
            seeker.coordsTr.Coords = this.Coords;
            gradient.coordsGo.Coords = this.Coords;
            CreateCurves();

            GeneratePoints();

            var trackLength = AudioPlayerObj.Length_sec;
            // The spline arrays are read after GeneratePoints has built the spline.
            var points = SplineBuilder.Points_hires.ToArray();
            var normals = SplineBuilder.Normals_hires.ToArray();
            var tangents = SplineBuilder.Tangents_hires.ToArray();

            segCenter.Coords = this.Coords;
            segL0.Coords = this.Coords;
            segL1.Coords = this.Coords;
            segL2.Coords = this.Coords;
            segL3.Coords = this.Coords;

            // All lanes get the same points, normals and tangents. Each takes the mesh creator found
            // in its own children.
            segCenter.PreGenerateSegments(points, normals, tangents, segCenter.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segL0.PreGenerateSegments(points, normals, tangents, segL0.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segL1.PreGenerateSegments(points, normals, tangents, segL1.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segL2.PreGenerateSegments(points, normals, tangents, segL2.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            segL3.PreGenerateSegments(points, normals, tangents, segL3.GetComponentInChildren<TrackMeshCreator>(), trackLength);
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = this.ContentManager;
            ContentGenerator.Coords = this.Coords;
            ContentGenerator.BeatMap = this.beatmap;
            ContentGenerator.TrackLengthInSec = trackLength;

            ContentGenerator.PreGenerateContent();

            SpawnCharacter();

            Resources.UnloadUnusedAssets();
            // Optimized mode lets the runtime skip the collection if it judges it not worthwhile.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
        }

        protected override void Update()
        {
            base.Update();
            float time = AudioPlayerObj.Time_sec;
            segCenter.TryCreateNext(time);
            segL0.TryCreateNext(time);
            segL1.TryCreateNext(time);
            segL2.TryCreateNext(time);
            segL3.TryCreateNext(time);
            // ContentGenerator gets four attempts per frame.
            for (int i = 0; i < 4; i++)
            {
                ContentGenerator.TryCreateNext(time);
            }
        }

        private void GeneratePoints()
        {
            // The clone keeps amplitudes raw for maxBeforeSmooth.
            amplitudesSmooth = (float[])amplitudes.Clone();
            var maxBeforeSmooth = Mathf.Max(amplitudes);

            ArrayUtils.GaussSmooth(amplitudesSmooth, 400);
            var maxAfterSmooth = Mathf.Max(amplitudesSmooth);

            // Raw peak 0.5 and smoothed peak 0.5 give targetStep 1.5, below the cap 1 / 0.5 = 2,
            // so the factor stays 1.5 and the smoothed peak becomes 0.75.
            var targetStep = maxBeforeSmooth / maxAfterSmooth * 1.5f;

            // A silent track stays flat: its zero peak gives no gain.
            if (maxAfterSmooth > 0)
                ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(targetStep, 0, 1f / maxAfterSmooth));
            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }
    }
}
