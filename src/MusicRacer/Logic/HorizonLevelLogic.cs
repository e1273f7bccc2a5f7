/*
 * Sets up a level whose six track-segment creators each pair with an explicit mesh creator: four
 * line creators and a centre creator use the high-resolution spline and one back creator uses the
 * coarse spline. Init runs the shared base setup, builds curves and points from smoothed
 * amplitudes, pre-generates every segment and the beat-based content, then spawns the character
 * and forces asset unloading and a full garbage collection. Each frame, the audio player's time
 * drives every creator and two content-generation attempts.
 */
using MusicRacer.LevelModules;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class HorizonLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator segmentCreatorCenter;
        public TrackSegmentCreator segmentCreatorBack;
        public TrackSegmentCreator segmentCreatorLine0;
        public TrackSegmentCreator segmentCreatorLine1;
        public TrackSegmentCreator segmentCreatorLine2;
        public TrackSegmentCreator segmentCreatorLine3;

        public TrackMeshCreator meshCreatorCenter;
        public TrackMeshCreator meshCreatorBack;
        public TrackMeshCreator meshCreatorLine0;
        public TrackMeshCreator meshCreatorLine1;
        public TrackMeshCreator meshCreatorLine2;
        public TrackMeshCreator meshCreatorLine3;

        public override void Init()
        {
            // Base setup runs first; the fields used below come from it.
            base.Init();

            CreateCurves();
            // Points must exist before the spline arrays are read below.
            GeneratePoints();

            float trackLength_sec = AudioPlayerObj.Length_sec;


            MathUtilsUnity.Vector3d[] points_hires = SplineBuilder.Points_hires.ToArray();
            MathUtilsUnity.Vector3d[] normals_hires = SplineBuilder.Normals_hires.ToArray();
            MathUtilsUnity.Vector3d[] tangents_hires = SplineBuilder.Tangents_hires.ToArray();

            // The coarse arrays are used only by the back creator.
            MathUtilsUnity.Vector3d[] points = SplineBuilder.Points;
            MathUtilsUnity.Vector3d[] normals = SplineBuilder.Normals;
            MathUtilsUnity.Vector3d[] tangents = SplineBuilder.Tangents;


            // Generate all segments before game start
            segmentCreatorCenter.Coords = Coords;
            // Each creator gets Coords right before its pre-generation, using the song length as
            // the time span.
            segmentCreatorCenter.PreGenerateSegments(points_hires, normals_hires, tangents_hires, meshCreatorCenter, trackLength_sec);

            segmentCreatorBack.Coords = Coords;
            segmentCreatorBack.PreGenerateSegments(points, normals, tangents, meshCreatorBack, trackLength_sec);

            segmentCreatorLine0.Coords = Coords;
            segmentCreatorLine0.PreGenerateSegments(points_hires, normals_hires, tangents_hires, meshCreatorLine0, trackLength_sec);

            segmentCreatorLine1.Coords = Coords;
            segmentCreatorLine1.PreGenerateSegments(points_hires, normals_hires, tangents_hires, meshCreatorLine1, trackLength_sec);

            segmentCreatorLine2.Coords = Coords;
            segmentCreatorLine2.PreGenerateSegments(points_hires, normals_hires, tangents_hires, meshCreatorLine2, trackLength_sec);
            segmentCreatorLine3.Coords = Coords;
            segmentCreatorLine3.PreGenerateSegments(points_hires, normals_hires, tangents_hires, meshCreatorLine3, trackLength_sec);


            // The content manager and generator are configured before pre-generation, which uses
            // them.
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = ContentManager;
            ContentGenerator.Coords = Coords;
            ContentGenerator.BeatMap = beatmap;
            ContentGenerator.TrackLengthInSec = trackLength_sec;
            ContentGenerator.PreGenerateContent();



            // The character is spawned only once track and content exist.
            SpawnCharacter();


            Resources.UnloadUnusedAssets();
            // Forces a full, blocking collection after the setup allocations, before play starts.
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
        }

        protected override void Update()
        {
            base.Update();

            // Audio playback time is the single clock for spawning.
            float time_sec = AudioPlayerObj.Time_sec;

            // Spawn track segment mesh and content
            segmentCreatorCenter.TryCreateNext(time_sec);
            segmentCreatorBack.TryCreateNext(time_sec);
            segmentCreatorLine0.TryCreateNext(time_sec);
            segmentCreatorLine1.TryCreateNext(time_sec);
            segmentCreatorLine2.TryCreateNext(time_sec);
            segmentCreatorLine3.TryCreateNext(time_sec);

            // Spawn track segment mesh and content
            ContentGenerator.TryCreateNext(time_sec);
            // Two attempts per frame let content catch up when more than one item is due.
            ContentGenerator.TryCreateNext(time_sec);

        }

        /// <summary>
        /// Gaussian-smooths the amplitudes with width 400 and rescales so the smoothed peak becomes
        /// min(1.5 × raw peak, 1), then builds spline points from them.
        /// </summary>
        void GeneratePoints()
        {
            amplitudesSmooth = (float[])amplitudes.Clone();
            float max = Mathf.Max(amplitudes);
            ArrayUtils.GaussSmooth(amplitudesSmooth, 400);
            float maxSmooth = Mathf.Max(amplitudesSmooth);

            float coeff = max / maxSmooth * 1.5f;
            // Example: raw max 0.8 and smoothed max 0.4 give coeff 3.0, capped to 2.5, so the peak
            // becomes 1.0; a raw max of 0.5 gives 1.875 and a peak of 0.75.
            ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(coeff, 0f, 1f / maxSmooth));

            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }



    }
}
