/*
 * Sets up a level with five track-segment creators on the coarse spline, a tetrahedron grid that
 * follows the character and a waveflow ring sharing the level's coordinate system. Init builds
 * curves and smoothed points, initializes the grid, pre-generates segments and beat-based content,
 * spawns the character, then unloads assets and forces a full garbage collection. Each frame,
 * audio time drives the creators and content, and the character's coordinate position is passed to
 * the grid.
 */
using MusicRacer.LevelModules;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class LegacyLevelLogic : MusicalLevelLogic
    {
        public TrackSegmentCreator trackSegmentCreatorLeft;
        public TrackSegmentCreator trackSegmentCreatorCenter;
        public TrackSegmentCreator trackSegmentCreatorRight;

        public TrackSegmentCreator trackSegmentCreatorL0;
        public TrackSegmentCreator trackSegmentCreatorL1;

        public TetraGrid tetraGrid;

        public Waveflow waveflow;

        public override void Init()
        {
            base.Init();

            CreateCurves();
            GeneratePoints();

            tetraGrid.Coords = Coords;
            // Coords is set before Init so the grid sees the coordinate system from the start.
            tetraGrid.Init();

            // Waveflow reads Coords.Offset every frame, so it is assigned here before play.
            waveflow.Coords = Coords;

            float trackLength = AudioPlayerObj.Length_sec;

            MathUtilsUnity.Vector3d[] points = SplineBuilder.Points;
            MathUtilsUnity.Vector3d[] normals = SplineBuilder.Normals;
            MathUtilsUnity.Vector3d[] tangents = SplineBuilder.Tangents;

            // Generate all segments before game start
            trackSegmentCreatorLeft.Coords = Coords;
            // Each creator's mesh creator is found among its own children.
            trackSegmentCreatorLeft.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorLeft.GetComponentInChildren<TrackMeshCreator>(), trackLength);

            trackSegmentCreatorCenter.Coords = Coords;
            trackSegmentCreatorCenter.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorCenter.GetComponentInChildren<TrackMeshCreator>(), trackLength);

            trackSegmentCreatorRight.Coords = Coords;
            trackSegmentCreatorRight.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorRight.GetComponentInChildren<TrackMeshCreator>(), trackLength);

            trackSegmentCreatorL0.Coords = Coords;
            trackSegmentCreatorL0.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorL0.GetComponentInChildren<TrackMeshCreator>(), trackLength);

            trackSegmentCreatorL1.Coords = Coords;
            trackSegmentCreatorL1.PreGenerateSegments(points, normals, tangents, trackSegmentCreatorL1.GetComponentInChildren<TrackMeshCreator>(), trackLength);

            // The content manager and generator are configured before pre-generation, which uses
            // them.
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = ContentManager;
            ContentGenerator.Coords = Coords;
            ContentGenerator.BeatMap = beatmap;
            ContentGenerator.TrackLengthInSec = trackLength;
            ContentGenerator.PreGenerateContent();



            SpawnCharacter();


            Resources.UnloadUnusedAssets();
            // Forces a full, blocking collection after the setup allocations.
            System.GC.Collect(System.GC.MaxGeneration, System.GCCollectionMode.Forced);
        }

        protected override void Update()
        {
            base.Update();

            float time_sec = AudioPlayerObj.Time_sec;

            // Spawn track segment mesh and content
            trackSegmentCreatorLeft.TryCreateNext(time_sec);
            trackSegmentCreatorCenter.TryCreateNext(time_sec);
            trackSegmentCreatorRight.TryCreateNext(time_sec);

            // The grid recentres on this position in its own Update.
            tetraGrid.ObserverPositionInCoords = Character.CoordsGoComponent.PosInCoords;

            // Spawn track segment mesh and content

            ContentGenerator.TryCreateNext(time_sec);
            // Two content attempts per frame let content catch up when several items are due.
            ContentGenerator.TryCreateNext(time_sec);

            trackSegmentCreatorL0.TryCreateNext(time_sec);
            trackSegmentCreatorL1.TryCreateNext(time_sec);
        }

        /// <summary>
        /// Gaussian-smooths the amplitudes with width 400 and rescales so the smoothed peak becomes
        /// min(1.5 × raw peak, 1): raw max 0.8 and smoothed 0.4 give a capped factor of 2.5 and a
        /// peak of 1.0.
        /// </summary>
        void GeneratePoints()
        {
            amplitudesSmooth = (float[])amplitudes.Clone();
            float max = Mathf.Max(amplitudes);
            ArrayUtils.GaussSmooth(amplitudesSmooth, 400);
            float maxSmooth = Mathf.Max(amplitudesSmooth);

            float coeff = max / maxSmooth * 1.5f;
            ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(coeff, 0f, 1f / maxSmooth));

            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }



    }
}
