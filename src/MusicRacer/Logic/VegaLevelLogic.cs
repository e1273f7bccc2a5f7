/*
 * Builds an eight-lane track (centre, four lines, B0, B1 and a background lane) from the song's
 * amplitudes and extends it as the song plays. Init smooths and rescales a clone of the amplitudes
 * and has SplineBuilder build the path. Each segment creator gets this level's Coords, the shared
 * high-resolution points, normals and tangents, and the mesh creator from its matching field.
 * ContentGenerator is then configured, content is pre-generated and the character spawned. Update
 * advances all eight lanes once per frame and ContentGenerator twice.
 */
using MusicRacer.LevelModules;
using System;
using System.Linq;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class VegaLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator trackSegmentCreatorCenter;
        public TrackSegmentCreator trackSegmentCreatorLine0;
        public TrackSegmentCreator trackSegmentCreatorLine1;
        public TrackSegmentCreator trackSegmentCreatorLine2;
        public TrackSegmentCreator trackSegmentCreatorLine3;
        public TrackSegmentCreator trackSegmentCreatorB0;
        public TrackSegmentCreator trackSegmentCreatorB1;
        public TrackSegmentCreator trackSegmentCreatorBackground;

        public TrackMeshCreator trackMeshCreatorCenter;
        public TrackMeshCreator trackMeshCreatorLine0;
        public TrackMeshCreator trackMeshCreatorLine1;
        public TrackMeshCreator trackMeshCreatorLine2;
        public TrackMeshCreator trackMeshCreatorLine3;
        public TrackMeshCreator trackMeshCreatorB0;
        public TrackMeshCreator trackMeshCreatorB1;
        public TrackMeshCreator trackMeshCreatorBackground;


        public override void Init()
        {
            base.Init();
            // CreateCurves sits between base.Init and GeneratePoints; the spline arrays further
            // down are read only after GeneratePoints has built the spline from the smoothed
            // amplitudes.
            CreateCurves();

            GeneratePoints();

            // Read once and passed both to every lane and to ContentGenerator, so lanes and
            // content share one length in seconds.
            float trackLength = AudioPlayerObj.Length_sec;
            // All eight creators take Coords before any of them pre-generates segments.
            trackSegmentCreatorCenter.Coords = Coords;
            trackSegmentCreatorLine0.Coords = Coords;
            trackSegmentCreatorLine1.Coords = Coords;
            trackSegmentCreatorLine2.Coords = Coords;
            trackSegmentCreatorLine3.Coords = Coords;
            trackSegmentCreatorB0.Coords = Coords;
            trackSegmentCreatorB1.Coords = Coords;
            trackSegmentCreatorBackground.Coords = Coords;

            var points = SplineBuilder.Points_hires.ToArray();
            var normals = SplineBuilder.Normals_hires.ToArray();
            var tangents = SplineBuilder.Tangents_hires.ToArray();

            // Each segment creator is paired with the mesh creator of the same name, and all eight
            // share points, normals and tangents. A mismatched pair would build a lane with the
            // wrong mesh.
            trackSegmentCreatorCenter.PreGenerateSegments(points, normals, tangents, trackMeshCreatorCenter, trackLength);
            trackSegmentCreatorLine0.PreGenerateSegments(points, normals, tangents, trackMeshCreatorLine0, trackLength);
            trackSegmentCreatorLine1.PreGenerateSegments(points, normals, tangents, trackMeshCreatorLine1, trackLength);
            trackSegmentCreatorLine2.PreGenerateSegments(points, normals, tangents, trackMeshCreatorLine2, trackLength);
            trackSegmentCreatorLine3.PreGenerateSegments(points, normals, tangents, trackMeshCreatorLine3, trackLength);
            trackSegmentCreatorB0.PreGenerateSegments(points, normals, tangents, trackMeshCreatorB0, trackLength);
            trackSegmentCreatorB1.PreGenerateSegments(points, normals, tangents, trackMeshCreatorB1, trackLength);
            trackSegmentCreatorBackground.PreGenerateSegments(points, normals, tangents, trackMeshCreatorBackground, trackLength);
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = ContentManager;
            ContentGenerator.Coords = Coords;
            ContentGenerator.BeatMap = beatmap;
            ContentGenerator.TrackLengthInSec = trackLength;

            // Runs only after every ContentGenerator field above has been set.
            ContentGenerator.PreGenerateContent();
            SpawnCharacter();


            UnityEngine.Resources.UnloadUnusedAssets();
            // Optimized mode lets the runtime choose whether to collect now, and the unload above
            // is not awaited.
            System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Optimized);
        }

        protected override void Update()
        {
            base.Update();
            float time = AudioPlayerObj.Time_sec;
            trackSegmentCreatorCenter.TryCreateNext(time);
            trackSegmentCreatorLine0.TryCreateNext(time);
            trackSegmentCreatorLine1.TryCreateNext(time);
            trackSegmentCreatorLine2.TryCreateNext(time);
            trackSegmentCreatorLine3.TryCreateNext(time);
            trackSegmentCreatorB0.TryCreateNext(time);
            trackSegmentCreatorB1.TryCreateNext(time);
            trackSegmentCreatorBackground.TryCreateNext(time);
            // ContentGenerator is polled twice per frame, after every lane.
            ContentGenerator.TryCreateNext(time);
            ContentGenerator.TryCreateNext(time);
        }

        private void GeneratePoints()
        {
            // The clone leaves amplitudes raw for maxBeforeSmooth.
            amplitudesSmooth = (float[])amplitudes.Clone();
            var maxBeforeSmooth = Mathf.Max(amplitudes);

            ArrayUtils.GaussSmooth(amplitudesSmooth, 400);
            var maxAfterSmooth = Mathf.Max(amplitudesSmooth);

            // Raw peak 0.7 and smoothed peak 0.35 give 0.7 / 0.35 * 1.5 = 3, above the cap 1 /
            // 0.35 ≈ 2.86, so the factor becomes 2.86 and times 0.35 gives 1.
            var targetStep = maxBeforeSmooth / maxAfterSmooth * 1.5f;

            // A silent track stays flat: its zero peak gives no gain.
            if (maxAfterSmooth > 0)
                ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(targetStep, 0, 1f / maxAfterSmooth));
            // SplineBuilder receives the rescaled clone, never the raw amplitudes.
            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }
    }
}
