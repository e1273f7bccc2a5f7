/*
 * Builds a track of five lanes (left, centre, right and two lines) from the song's amplitudes and
 * extends it during play. Init smooths and rescales a clone of the amplitudes and turns it into a
 * spline. It hands the high-resolution points, normals and tangents to each segment creator
 * together with the mesh creator held in its matching field, then wires ContentGenerator and
 * pre-generates content before spawning the character. Update pushes the playback time into every
 * lane once and into ContentGenerator twice.
 */
using MusicRacer.LevelModules;
using System;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class RetroLevelLogic : MusicalLevelLogic
    {
        public TrackMeshCreator trackMeshCreatorLeft;
        public TrackMeshCreator trackMeshCreatorCenter;
        public TrackMeshCreator trackMeshCreatorRight;
        public TrackMeshCreator trackMeshCreatorLine0;
        public TrackMeshCreator trackMeshCreatorLine1;

        public TrackSegmentCreator trackSegmentCreatorLeft;
        public TrackSegmentCreator trackSegmentCreatorCenter;
        public TrackSegmentCreator trackSegmentCreatorRight;
        public TrackSegmentCreator trackSegmentCreatorLine0;
        public TrackSegmentCreator trackSegmentCreatorLine1;


        public override void Init()
        {
            base.Init();

            CreateCurves();

            GeneratePoints();

            var trackLength = AudioPlayerObj.Length_sec;
            // Coords goes to every segment creator before any PreGenerateSegments call.
            trackSegmentCreatorLeft.Coords = Coords;
            trackSegmentCreatorCenter.Coords = Coords;
            trackSegmentCreatorRight.Coords = Coords;
            trackSegmentCreatorLine0.Coords = Coords;
            trackSegmentCreatorLine1.Coords = Coords;

            // Read only after GeneratePoints, so the arrays come from this level's smoothed
            // amplitudes.
            var points = SplineBuilder.Points_hires.ToArray();
            var normals = SplineBuilder.Normals_hires.ToArray();
            var tangents = SplineBuilder.Tangents_hires.ToArray();

            // Each segment creator is paired with the mesh creator of the same name, and all of
            // them share points, normals and tangents.
            trackSegmentCreatorLeft.PreGenerateSegments(points, normals, tangents, trackMeshCreatorLeft, trackLength);
            trackSegmentCreatorCenter.PreGenerateSegments(points, normals, tangents, trackMeshCreatorCenter, trackLength);
            trackSegmentCreatorRight.PreGenerateSegments(points, normals, tangents, trackMeshCreatorRight, trackLength);
            trackSegmentCreatorLine0.PreGenerateSegments(points, normals, tangents, trackMeshCreatorLine0, trackLength);
            trackSegmentCreatorLine1.PreGenerateSegments(points, normals, tangents, trackMeshCreatorLine1, trackLength);
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = ContentManager;
            ContentGenerator.Coords = Coords;
            ContentGenerator.BeatMap = beatmap;
            ContentGenerator.TrackLengthInSec = trackLength;

            // Runs after all four ContentGenerator fields above are set.
            ContentGenerator.PreGenerateContent();

            SpawnCharacter();

            Resources.UnloadUnusedAssets();
            // The unload is started without awaiting it; Optimized mode lets the runtime choose
            // whether to collect now.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
        }

        protected override void Update()
        {
            base.Update();
            float time = AudioPlayerObj.Time_sec;
            trackSegmentCreatorLeft.TryCreateNext(time);
            trackSegmentCreatorCenter.TryCreateNext(time);
            trackSegmentCreatorRight.TryCreateNext(time);
            trackSegmentCreatorLine0.TryCreateNext(time);
            trackSegmentCreatorLine1.TryCreateNext(time);
            // Content gets two attempts each frame, lanes one.
            ContentGenerator.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
        }

        private void GeneratePoints()
        {
            amplitudesSmooth = (float[])amplitudes.Clone();
            // Measured on the untouched array, which the clone above keeps intact.
            var maxBeforeSmooth = Mathf.Max(amplitudes);

            ArrayUtils.GaussSmooth(amplitudesSmooth, 300);
            var maxAfterSmooth = Mathf.Max(amplitudesSmooth);

            // Raw peak 1.0 and smoothed peak 0.25 give targetStep 1.0 / 0.25 * 1.5 = 6, clamped to
            // 1 / 0.25 = 4, and 4 times the smoothed peak 0.25 is exactly 1.
            var targetStep = maxBeforeSmooth / maxAfterSmooth * 1.5f;

            // A silent track stays flat: its zero peak gives no gain.
            if (maxAfterSmooth > 0)
                ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(targetStep, 0, 1f / maxAfterSmooth));
            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }
    }
}
