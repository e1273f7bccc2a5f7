/*
 * Plans one level's content in a single pass over the beat map. Spaced beats get crystals on
 * adjacent lanes with occasional pillars, beats above half the loudest value get an ark, and
 * buildings are queued at a fixed time step on random sides of the track. Lane and pillar picks
 * come from the level-seeded generator; building, side and timing choices use UnityEngine.Random.
 * The base class's end wall closes the level.
 */
using MathUtilsUnity;
using MusicRacer.LevelModules.LevelContents;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class New_KyotoContentCreator : LevelContentGeneratorBase
    {
        public override void PreGenerateContent()
        {
            base.PreGenerateContent();

            var random = new System.Random(PointsCreator.GetSeed()); // константный для данного уровня рандом

            // The loudest beat in the map sets the ark threshold used further down.
            var maxBeat = Mathf.Max(BeatMap);

            float lastZ = 0f;
            float lastT_sec = 0f;
            int currLineIndex = 0;
            for (int ie = 0; ie < BeatMap.Length; ie++)
            {
                // Same index-to-time mapping as the other creators: index ie of N entries sits at
                // t = ie / (N - 1) of the track.
                var t = ie / (float)(BeatMap.Length - 1);
                var t_sec = t * TrackLengthInSec;
                if (t_sec <= deadZone || t_sec >= TrackLengthInSec - deadZone)
                    continue;

                const float minDistToGenerateSec = 0.15f;
                if (BeatMap[ie] > 0)
                {
                    var newLineIndex = currLineIndex;

                    // Beats under 0.15 s after the previous positive beat get nothing; between
                    // 0.15 and 0.2 s the crystal stays on the current lane, and only past 0.2 s is
                    // a new adjacent lane drawn.
                    if (t_sec - lastT_sec > minDistToGenerateSec)
                    {
                        if (t_sec - lastT_sec > 0.2f)
                        {
                            for (int i = 0; i < 10; i++)
                                newLineIndex = random.Next(0, lines.Length);
                            while (System.Math.Abs(newLineIndex - currLineIndex) > 1)
                                for (int i = 0; i < 10; i++)
                                    newLineIndex = random.Next(0, lines.Length);
                        }

                        CreateCrystal(t, t_sec, lines[newLineIndex]);

                        // Roughly one beat in five where the normal's z is below 0.3 also gets a
                        // pillar, on a lane other than the crystal's.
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

                // Arks follow the beat value itself: with a maximum of 8, every beat above 4 gets
                // one, even when its crystal was skipped for spacing.
                if (BeatMap[ie] > maxBeat * 0.5f)
                {
                    CreateArk(t, t_sec);
                }

                // A building is planned whenever more than buildingStep seconds have passed since
                // the last one, regardless of the beat value.
                if (t_sec - lastZ > buildingStep)
                {
                    CreateBuilding(t, t_sec);
                    lastZ = t_sec;
                }
            }

            CreateEndWall();
        }
        
        public LevelContentObj building0_prefab;
        public LevelContentObj building1_prefab;
        public float buildingStep;
        public float buildingOffset_Tmax;
        public float buildingOffset_Xmin;
        public float buildingOffset_Xmax;
        void CreateBuilding(float t, float t_sec)
        {
            // delta is drawn once while planning; with buildingOffset_Tmax 10 and a draw of 4, the
            // building appears 34 s before its point and, unless near the end, is removed 68 s
            // after it.
            float delta = 30f + UnityEngine.Random.Range(0, buildingOffset_Tmax);
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj buildingPrefab;
                if (UnityEngine.Random.Range(0, 2) == 0)
                    buildingPrefab = building0_prefab;
                else
                    buildingPrefab = building1_prefab;

                var building = Instantiate(buildingPrefab);
                building.CoordsGoComponent.Coords = Coords;
                ContentManager.AddObj(building);

                if (t_sec < TrackLengthInSec - deadZone * 16f) // затем что в конце трассы всё равно добавится стена
                    ActionTimelineObj.Add(() => Destroy(building.gameObject), t_sec + delta * 2f);

                // Pushes the building along the track tangent by a random distance between
                // buildingOffset_Xmin and buildingOffset_Xmax; Mathf.Sign returns 1 for zero, so a
                // value of exactly 0.5 goes to the positive side.
                var delta_v = PointsCreator.GetTangent(t) * UnityEngine.Random.Range(buildingOffset_Xmin, buildingOffset_Xmax) *
                              Mathf.Sign(UnityEngine.Random.value - 0.5f);
                
                var buildingPos = PointsCreator.GetPoint(t) + delta_v;
                
                building.CoordsGoComponent.PosInCoords = buildingPos;
                // Identity rotation in track coordinates, so buildings do not turn with the track.
                building.CoordsGoComponent.RotationInCoords = Quaternion.identity;

                foreach(var observer in building.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
            }, t_sec - delta);
        }

        public LevelContentObj ark0_prefab;
        /// <summary>
        /// Queues an ark 6 s before its time point, placed on the track point, facing along the
        /// bitangent with the normal as up; unless near the end it is removed 12 s after the point.
        /// </summary>
        void CreateArk(float t, float t_sec)
        {
            ActionTimelineObj.Add(() =>
            {
                var ark = Instantiate(ark0_prefab);
                ContentManager.AddObj(ark);
                
                if (t_sec < TrackLengthInSec - deadZone * 16f) // затем что в конце трассы всё равно добавится стена
                    ActionTimelineObj.Add(() => Destroy(ark.gameObject), t_sec + 12f);
                
                ark.CoordsGoComponent.Coords = Coords;
                ark.CoordsGoComponent.PosInCoords = PointsCreator.GetPoint(t);
                
                var tangent = (Vector3)PointsCreator.GetBitangent(t);
                var normal = (Vector3)PointsCreator.GetNormal(t);
                var rot = Quaternion.LookRotation(tangent, normal);

                ark.CoordsGoComponent.RotationInCoords = rot;
                
                foreach(var observer in ark.GetComponentsInChildren<SoundUtils.ISpectrumObserver>())
                    observer.SpectrumFlowMonoBeh = _spectrumFlow;
            }
            , t_sec - 6f);
        }
    }
}
