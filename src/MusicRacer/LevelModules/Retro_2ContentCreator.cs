/*
 * Builds one level's content in a single pass over the beat map. Spaced beats place crystals on
 * neighbouring lanes with an occasional pillar, beats above 70% of the average queue a palm, and
 * mountain pieces come at a fixed time spacing. Lane and pillar picks use the level-seeded
 * generator, while palms, mountains and their sides use UnityEngine.Random. After the pass it
 * tiles the ground, adds the background for three named quality settings and closes with the base
 * class's end wall.
 */
using System;
using MathUtilsUnity;
using MusicRacer.LevelModules.LevelContents;
using MusicRacer.Managers;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class Retro_2ContentCreator : LevelContentGeneratorBase
    {
        public override void PreGenerateContent()
        {
            base.PreGenerateContent();
            
            // The level seed makes every crystal lane and pillar draw repeat exactly for this
            // level.
            var random = new System.Random(PointsCreator.GetSeed()); // константный для данного уровня рандом

            // The average beat sets the palm threshold; with an average of 2, beats above 1.4 get
            // a palm.
            var averageBeat = ArrayUtils.Average(BeatMap);
            
            int currLineIndex = 0;

            float lastT = 0f, lastT_sec = 0f;
            for (int ie = 0; ie < BeatMap.Length; ie++)
            {
                // Beat index to track position: with 201 entries and a 100 s track, index 100
                // gives t 0.5 and t_sec 50.
                var t = ie / (float)(BeatMap.Length - 1);
                var t_sec = t * TrackLengthInSec;
                // Nothing is placed within deadZone seconds of the start or end, not even
                // mountains or palms.
                if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone)
                    continue;
                
                if (BeatMap[ie] > 0)
                {
                    var newLineIndex = currLineIndex;
                    // Because lastT_sec advances on every positive beat, beats 0.1 s apart leave
                    // only the first one with a crystal.
                    if (t_sec - lastT_sec > 0.2f)
                    {
                        if (t_sec - lastT_sec > 0.2f)
                        {
                            // The last of ten draws is kept and redrawn until it is within one
                            // lane of the current; with current lane 0, only 0 or 1 pass.
                            for (int i = 0; i < 10; i++)
                                newLineIndex = random.Next(0, lines.Length);
                            while (Math.Abs(newLineIndex - currLineIndex) > 1)
                                for (int i = 0; i < 10; i++)
                                    newLineIndex = random.Next(0, lines.Length);
                        }

                        CreateCrystal(t, t_sec, lines[newLineIndex]);

                        // A pillar is added on about one such beat in five when the normal's z is
                        // under 0.3, always on a different lane from the crystal.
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

                // Mountain spacing is purely by time: more than mountainsDelta_sec seconds since
                // the last ones.
                if (t_sec - lastT > mountainsDelta_sec)
                {
                    CreateMountains(t, t_sec);
                    lastT = t_sec;
                }

                // The palm check runs on every beat outside the dead zones, including beats whose
                // crystal was skipped for spacing.
                if (BeatMap[ie] > averageBeat * 0.7f)
                {
                    CreatePalm(t, t_sec);
                }
            }
            
            CreateGround();

            // Only these three quality names get a background.
            if(QualityManager.CurrQuality is "QualityHigh" or "QualityMedium" or "QualityLow")
                CreateBackground();

            CreateEndWall();
        }

        public LevelContentObj palm0_prefab;
        public LevelContentObj palm1_prefab;
        public float palmSlideOffset;
        /// <summary>
        /// Does nothing unless both palm prefabs are set; otherwise it queues a palm 5 s before its
        /// point, removed 10 s after it unless near the end.
        /// </summary>
        void CreatePalm(float t, float t_sec)
        {
            if(palm0_prefab == null || palm1_prefab == null)
                return;
            
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj palmPrefab;
                if(UnityEngine.Random.Range(0,2) == 0)
                    palmPrefab = palm0_prefab;
                else
                    palmPrefab = palm1_prefab;

                var palm = Instantiate(palmPrefab);
                ContentManager.AddObj(palm);
                
                if (t_sec < TrackLengthInSec - deadZone * 16f) // затем что в конце трассы всё равно добавится стена
                    ActionTimelineObj.Add(() => Destroy(palm.gameObject), t_sec + 10f);

                // Integer Range(0, 2) yields 0 or 1, so randOffset is -0.5 or 0.5 and the offset
                // below is exactly palmSlideOffset to one side along the tangent.
                var randOffset = UnityEngine.Random.Range(0,2) - 0.5f;
                var offset = PointsCreator.GetTangent(t) * randOffset * 2d * palmSlideOffset;

                palm.CoordsGoComponent.Coords = Coords;
                var tangent = PointsCreator.GetBitangent(t);
                var normal = (Vector3) PointsCreator.GetNormal(t);
                palm.CoordsGoComponent.PosInCoords = PointsCreator.GetPoint(t) + offset;
                // Forward is the bitangent and up is the track normal at that point.
                palm.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation((Vector3) tangent, normal);

                var localEulerAngles = palm.transform.localEulerAngles;
                // The local y angle is replaced with UnityEngine.Random.value, a number from 0 to
                // 1, in degrees.
                localEulerAngles.y = UnityEngine.Random.value;
                palm.transform.localEulerAngles = localEulerAngles;

                foreach(var observer in palm.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
            }, t_sec - 5f);
        }

        [Tooltip("https://creative.mail.ru/2021/playcanvas/gladkiy-ritm-zalog-uspesha-igry/#event_in_letter_008")]
        public float mountainsDelta_sec = 3f;
        /// <summary>
        /// Queues a mountain piece 10 s ahead of its point, removed 20 s after it unless within
        /// deadZone * 16 seconds of the end.
        /// </summary>
        void CreateMountains(float t, float t_sec)
        {
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj mountains = Instantiate(mountains_prefab);
                ContentManager.AddObj(mountains);

                if (t_sec < TrackLengthInSec - deadZone * 16f) // затем что в конце трассы всё равно добавится стена
                    ActionTimelineObj.Add(() => Destroy(mountains.gameObject), t_sec + 20f);

                // The side comes from the last of twenty draws: above 5000 puts the piece to the
                // right (mul 1), otherwise to the left.
                int mul = -1;
                int randomVal = 0;
                for (int i = 0; i < 20; i++)
                    randomVal = UnityEngine.Random.Range(0, 10001);
                if (randomVal > 5000)
                    mul = 1;
                
                var offset = Vector3d.right * mul * mountainsSlideOffset;

                mountains.CoordsGoComponent.Coords = Coords;
                // The (1, 0, 1) factor flattens the point onto the ground plane before the
                // sideways offset along world x.
                mountains.CoordsGoComponent.PosInCoords = PointsCreator.GetPoint(t) * new Vector3d(1, 0, 1) + offset;
            
                var localEulerAngles = mountains.transform.localEulerAngles;
                // A random 0 to 360 degree spin about local z varies the look of each piece.
                localEulerAngles.z = UnityEngine.Random.value * 360f;
                mountains.transform.localEulerAngles = localEulerAngles;

                foreach(var observer in mountains.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
            }, t_sec - 10f);
        }

        public Ground ground_prefab;
        public int groundLength;
        public LevelContentObj mountains_prefab;
        public float mountainsSlideOffset;
        /// <summary>
        /// Lays one ground tile per groundLength cell along z, found by sampling the track at about
        /// a hundred even time steps and queuing each tile 15 s before its first sample.
        /// </summary>
        void CreateGround()
        {
            var groundPosList = new System.Collections.Generic.Dictionary<int, float>();
            var sampleIterationOffset = TrackLengthInSec * 0.01f;
            for (var samplePos = 0f; samplePos < TrackLengthInSec; samplePos += sampleIterationOffset)
            {
                float t_sec = samplePos;
                // Sample seconds become a Points index, clamped to the last valid index.
                int pointIndex = (int) Mathf.Clamp(samplePos / TrackLengthInSec * PointsCreator.Points.Length, 0,
                    PointsCreator.Points.Length - 1);
                var point = PointsCreator.Points[pointIndex];

                double pointZ = point.z;
                // Rounding up to a multiple: groundLength 40 and z 90 give cell 120.
                int cellZ = Mathd.CeilToInt(pointZ / groundLength) * groundLength; // в какую ячейку попала текущая точка
                // Cells already in the dictionary are skipped, so revisited cells get no second
                // tile.
                if (!groundPosList.ContainsKey(cellZ))
                {
                    groundPosList.Add(cellZ, t_sec);
                    ActionTimelineObj.Add(
                        () =>
                        {
                            Ground ground = Instantiate(ground_prefab);
                            ContentManager.AddObj(ground);
                        
                            ground.CoordsGoComponent.Coords = Coords;
                            // Tiles are centred at x 0 and are never scheduled for removal here.
                            ground.CoordsGoComponent.PosInCoords = new Vector3d(0, 0, cellZ);

                            foreach (var observer in ground.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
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
        /// The background is made at once at the final track point, not through the timeline.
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
