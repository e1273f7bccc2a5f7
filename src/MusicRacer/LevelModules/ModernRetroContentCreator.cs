/*
 * Plans one level's content in a single pass over the beat map. Beats that are far enough apart
 * get a crystal on a lane next to the previous one, sometimes with a pillar beside it, and
 * mountain pieces are queued at a fixed time spacing. Lane and pillar choices come from a
 * generator seeded with the level seed, while the deferred spawn callbacks use UnityEngine.Random
 * when they run. After the pass it queues ground tiles, adds a background for three named quality
 * levels and finishes with the base class's end wall.
 */
using System;
using MathUtilsUnity;
using MusicRacer.LevelModules.LevelContents;
using MusicRacer.Managers;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class ModernRetroContentCreator : LevelContentGeneratorBase
    {
        public override void PreGenerateContent()
        {
            base.PreGenerateContent();
            
            // Seeding with the level seed makes the lane and pillar draws below repeat identically
            // every time this level is generated.
            var random = new System.Random(PointsCreator.GetSeed()); // константный для данного уровня рандом

            int currLineIndex = 0;

            float lastT = 0f, lastT_sec = 0f;
            for (int ie = 0; ie < BeatMap.Length; ie++)
            {
                // Maps the beat index onto 0..1 along the track and then onto seconds; with 101
                // entries and a 120 s track, index 50 gives t 0.5 and t_sec 60.
                var t = ie / (float)(BeatMap.Length - 1);
                var t_sec = t * TrackLengthInSec;
                // Beats within deadZone seconds of either end produce no content at all, mountains
                // included.
                if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone)
                    continue;
                
                if (BeatMap[ie] > 0)
                {
                    var newLineIndex = currLineIndex;
                    // lastT_sec moves on every positive beat, even one that is skipped here, so a
                    // run of beats 0.1 s apart yields only its first crystal.
                    if (t_sec - lastT_sec > 0.2f)
                    {
                        if (t_sec - lastT_sec > 0.2f)
                        {
                            // Keeps the last of ten draws, then redraws until the lane is at most
                            // one step from the current one; with five lanes and current lane 2,
                            // only 1, 2 or 3 pass.
                            for (int i = 0; i < 10; i++)
                                newLineIndex = random.Next(0, lines.Length);
                            while (Math.Abs(newLineIndex - currLineIndex) > 1)
                                for (int i = 0; i < 10; i++)
                                    newLineIndex = random.Next(0, lines.Length);
                        }

                        CreateCrystal(t, t_sec, lines[newLineIndex]);

                        // On about one beat in five where the track normal's z is below 0.3, a
                        // pillar goes on a random lane other than the crystal's.
                        if (PointsCreator.GetNormal(t) is var normal && normal.z < 0.3f &&
                            random.Next(0, 5) == 0)
                        {
                            int pillarLineIndex = random.Next(0, lines.Length);
                            while (pillarLineIndex == newLineIndex)
                                pillarLineIndex = random.Next(0, lines.Length);
                            
                            CreatePillar(t, t_sec, lines[pillarLineIndex]);
                        }
                    }

                    currLineIndex = newLineIndex;
                    lastT_sec = t_sec;
                }

                // Mountains depend only on time: they are planned once more than
                // mountainsDelta_sec seconds have passed since the last ones.
                if (t_sec - lastT > mountainsDelta_sec)
                {
                    CreateMountains(t, t_sec);
                    lastT = t_sec;
                }
            }
            
            CreateGround();

            // Any CurrQuality value other than these three names skips the background.
            if(QualityManager.CurrQuality is "QualityHigh" or "QualityMedium" or "QualityLow")
                CreateBackground();

            CreateEndWall();
        }

        [Tooltip("https://creative.mail.ru/2021/playcanvas/gladkiy-ritm-zalog-uspesha-igry/#event_in_letter_008")]
        public float mountainsDelta_sec = 3f;
        /// <summary>
        /// Queues a mountain piece 10 s before its time point; it is removed 20 s after that point
        /// unless it lies within deadZone * 16 seconds of the end, where pieces stay until the end
        /// wall.
        /// </summary>
        void CreateMountains(float t, float t_sec)
        {
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj mountains = Instantiate(mountains_prefab);
                ContentManager.AddObj(mountains);

                if (t_sec < TrackLengthInSec - deadZone * 16f) // затем что в конце трассы всё равно добавится стена
                    ActionTimelineObj.Add(() => Destroy(mountains.gameObject), t_sec + 20f);

                // The last of twenty draws from 0 to 10000 picks the side: above 5000 goes right,
                // anything else goes left.
                int mul = -1;
                int randomVal = 0;
                for (int i = 0; i < 20; i++)
                    randomVal = UnityEngine.Random.Range(0, 10001);
                if (randomVal > 5000)
                    mul = 1;
                
                var offset = Vector3d.right * mul * mountainsSlideOffset;

                mountains.CoordsGoComponent.Coords = Coords;
                // Multiplying by (1, 0, 1) drops the track point's height, and the piece is then
                // shifted mountainsSlideOffset along world x.
                mountains.CoordsGoComponent.PosInCoords = PointsCreator.GetPoint(t) * new Vector3d(1, 0, 1) + offset;

                var localEulerAngles = mountains.transform.localEulerAngles;
                // A random spin of 0 to 360 degrees about local z keeps repeated pieces from
                // looking identical.
                localEulerAngles.z = UnityEngine.Random.value * 360f;
                mountains.transform.localEulerAngles = localEulerAngles;

                // Hands the shared spectrum flow to every spectrum observer in the piece so it can
                // follow the music.
                foreach(var observer in mountains.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
            }
            , t_sec - 10f);
        }

        public Ground ground_prefab;
        public int groundLength;
        public LevelContentObj mountains_prefab;
        public float mountainsSlideOffset;
        /// <summary>
        /// Samples the track about a hundred times at even time steps, finds the nearest track
        /// point for each, and queues one tile 15 s ahead of the first sample that falls into each
        /// groundLength-sized cell along z.
        /// </summary>
        void CreateGround()
        {
            var groundPosList = new System.Collections.Generic.Dictionary<int, float>();
            var sampleIterationOffset = TrackLengthInSec * 0.01f;
            for (var samplePos = 0f; samplePos < TrackLengthInSec; samplePos += sampleIterationOffset)
            {
                float t_sec = samplePos;
                // Converts sample seconds to a Points index and clamps it, so no sample can index
                // past the array.
                int pointIndex = (int)Mathf.Clamp(samplePos / TrackLengthInSec * PointsCreator.Points.Length, 0, PointsCreator.Points.Length - 1);
                var point = PointsCreator.Points[pointIndex];
                
                double pointZ = point.z;
                // Rounds up to a multiple of groundLength; with groundLength 50, z 120 gives cell
                // 150 and z -30 gives cell 0.
                int cellZ = Mathd.CeilToInt(pointZ / groundLength) * groundLength; // в какую ячейку попала текущая точка
                // One dictionary entry per cell means a cell the track crosses several times still
                // gets a single tile.
                if (!groundPosList.ContainsKey(cellZ))
                {
                    groundPosList.Add(cellZ, t_sec);
                    ActionTimelineObj.Add(
                        () =>
                        {
                            Ground ground = Instantiate(ground_prefab);
                            ContentManager.AddObj(ground);

                            ground.CoordsGoComponent.Coords = Coords;
                            // Tiles sit at x 0 whatever the track's x, and none are scheduled for
                            // removal here.
                            ground.CoordsGoComponent.PosInCoords = new Vector3d(0, 0, cellZ);

                            foreach(var observer in ground.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
                            {
                                observer.SpectrumFlowMonoBeh = _spectrumFlow;
                            }
                        },
                        t_sec - 15f);
                }
            }
        }

        public LevelContentObj background_prefab;
        /// <summary>
        /// Creates the background right away at the last track point instead of through the
        /// timeline.
        /// </summary>
        void CreateBackground()
        {
            var pos = PointsCreator.Points[PointsCreator.Points.Length - 1];
            LevelContentObj background = Instantiate(background_prefab);

            background.CoordsGoComponent.Coords = Coords;
            background.CoordsGoComponent.PosInCoords = pos;

            foreach(var observer in background.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
            {
                observer.SpectrumFlowMonoBeh = _spectrumFlow;
            }
        }
    }
}
