/*
 * Sets up a level with a centre and four line track-segment creators, all on the high-resolution
 * spline, each using a mesh creator found among its children. Init builds curves and smoothed
 * points, assigns Coords to every creator before any pre-generation, then pre-generates segments
 * and beat-based content, spawns the character, unloads assets and forces a full garbage
 * collection. Each frame, audio time drives every creator and four content-generation attempts.
 */
using MusicRacer.LevelModules;
using UnityEngine;

namespace MusicRacer.Logic
{
    public class Legacy_2LevelLogic : MusicalLevelLogic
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

            float trackLength_sec = AudioPlayerObj.Length_sec;



            // The high-resolution spline data are used by every creator in this level.
            MathUtilsUnity.Vector3d[] points_hires = SplineBuilder.Points_hires.ToArray();
            MathUtilsUnity.Vector3d[] normals_hires = SplineBuilder.Normals_hires.ToArray();
            MathUtilsUnity.Vector3d[] tangents_hires = SplineBuilder.Tangents_hires.ToArray();

            // Generate all segments before game start
            segCenter.Coords = Coords;
            segL0.Coords = Coords;
            segL1.Coords = Coords;
            segL2.Coords = Coords;
            segL3.Coords = Coords;

            segCenter.PreGenerateSegments(points_hires, normals_hires, tangents_hires, segCenter.GetComponentInChildren<TrackMeshCreator>(), trackLength_sec);
            segL0.PreGenerateSegments(points_hires, normals_hires, tangents_hires, segL0.GetComponentInChildren<TrackMeshCreator>(), trackLength_sec);
            segL1.PreGenerateSegments(points_hires, normals_hires, tangents_hires, segL1.GetComponentInChildren<TrackMeshCreator>(), trackLength_sec);
            segL2.PreGenerateSegments(points_hires, normals_hires, tangents_hires, segL2.GetComponentInChildren<TrackMeshCreator>(), trackLength_sec);
            segL3.PreGenerateSegments(points_hires, normals_hires, tangents_hires, segL3.GetComponentInChildren<TrackMeshCreator>(), trackLength_sec);


            // The content manager and generator are configured before pre-generation, which uses
            // them.
            ContentManager.audioTrackInfo = State.trackInfo;
            ContentGenerator.ContentManager = ContentManager;
            ContentGenerator.Coords = Coords;
            ContentGenerator.BeatMap = beatmap;
            ContentGenerator.TrackLengthInSec = trackLength_sec;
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
            segCenter.TryCreateNext(time_sec);
            segL0.TryCreateNext(time_sec);
            segL1.TryCreateNext(time_sec);
            segL2.TryCreateNext(time_sec);
            segL3.TryCreateNext(time_sec);

            // Spawn track segment mesh and content
            for (int i = 0; i < 4; i++)
            {
                ContentGenerator.TryCreateNext(time_sec);
            }

        }

        /// <summary>
        /// Same rescale as the other level logics, but with a narrower Gaussian width of 300, so
        /// the curve keeps more of the amplitude detail. The smoothed peak becomes min(1.5 × raw
        /// peak, 1).
        /// </summary>
        void GeneratePoints()
        {
            amplitudesSmooth = (float[])amplitudes.Clone();
            float max = Mathf.Max(amplitudes);
            ArrayUtils.GaussSmooth(amplitudesSmooth, 300);
            float maxSmooth = Mathf.Max(amplitudesSmooth);

            float coeff = max / maxSmooth * 1.5f;
            // Raw max 0.5 and smoothed max 0.4 give coeff 1.875, under the 2.5 cap, so the peak
            // becomes 0.75.
            ArrayUtils.Mul(amplitudesSmooth, Mathf.Clamp(coeff, 0f, 1f / maxSmooth));

            SplineBuilder.GeneratePoints(amplitudesSmooth);
        }



    }
}
