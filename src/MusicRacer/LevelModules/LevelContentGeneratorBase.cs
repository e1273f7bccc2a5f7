/*
 * Schedules the level's pickups and obstacles on a time-keyed ActionTimeline and places them on
 * the track spline. Derived generators queue content by calling CreateCrystal, CreatePillar and
 * CreateEndWall with a spline parameter t, a song time in seconds and a side offset; each call
 * only adds an action to the timeline. Callers pass the current time to TryCreateNext, which
 * returns whatever ActionTimeline.TryInvokeNext reports for that time. A spawn action creates a
 * prefab, registers it with ContentManager, positions it in Coords from PointsCreator's frame at
 * t, and hooks its spectrum observers to the shared SpectrumFlow. Awake must run first, since it
 * builds the timeline and resolves PointsCreator.
 */
using ActionTimelines;
using CoordinatesAnchor;
using MathUtilsUnity;
using MusicRacer.LevelModules.LevelContents;
using MusicRacer.Logic;
using SoundUtils;
using UnityEngine;

namespace MusicRacer.LevelModules
{
    public class LevelContentGeneratorBase : MonoBehaviour
    {
        public LevelContentManager ContentManager { get; set; }
        public CoordsSystem Coords { get; set; }
        public SoundUtils.SpectrumFlow SpectrumFlowComponent { get { return _spectrumFlow; } }

        public ActionTimeline ActionTimelineObj { get; protected set; }

        public float[] BeatMap { get; set; }
        public float TrackLengthInSec { get; set; }

        public ISplineBuilder PointsCreator { get; protected set; }
        /// <summary>
        /// Count of crystals queued by CreateCrystal; MusicalLevelJudge divides the score by this
        /// times ScoreCost to rate the run. It stays 0 in cinematic mode.
        /// </summary>
        public int MaxCrystalsCount { get; protected set; }

        [SerializeField] protected MusicalLevelLogic _levelLogic;
        [SerializeField] protected SoundUtils.SpectrumFlow _spectrumFlow;
        [SerializeField] protected MonoBehaviour pointsCreator;
        [SerializeField] protected float[] lines;
        /// <summary>
        /// Seconds. The judge ends the race when less than this remains of the track, and the spawn
        /// code leaves content undestroyed in the last deadZone × 16 seconds (32 s at the default
        /// 2).
        /// </summary>
        [SerializeField] protected float deadZone = 2f;
        /// <summary>
        /// Number of spline points back from the last one where the end wall stands.
        /// PointsCreator.Points must hold at least this many entries, or the index in CreateEndWall
        /// is out of range.
        /// </summary>
        [SerializeField] protected int endWallOffset = 100;
        [SerializeField] protected LevelContentObj crystal_prefab;
        [SerializeField] protected LevelContentObj pillar_prefab;
        [SerializeField] protected LevelContentObj endWall_prefab;

        public MusicalLevelLogic LevelLogic
        {
            get
            {
                return _levelLogic;
            }
            set
            {
                _levelLogic = value;
            }
        }

        public float DeadZone { get { return deadZone; } set { deadZone = value; } }

        public virtual void PreGenerateContent()
        {

        }

        public virtual bool TryCreateNext(float t)
        {
            // Content appears only when this is called, so creation follows the caller's clock.
            return ActionTimelineObj.TryInvokeNext(t);
        }

        protected virtual void Awake()
        {
            // Throws InvalidCastException if the assigned component does not implement
            // ISplineBuilder.
            PointsCreator = (ISplineBuilder)pointsCreator;
            ActionTimelineObj = new ActionTimeline();
        }
        protected virtual void CreateCrystal(float t, float t_sec, float offset)
        {
            if (LevelLogic.GameMode == "LevelMode_Cinematic")
            {
                return;
            }

            // Counted when the crystal is queued, before its spawn action runs, so the total is
            // final once generation finishes.
            MaxCrystalsCount++;
            // The spawn runs 2 s before the crystal's song time so it is already on the track when
            // reached. For a t_sec under 2 the key is negative.
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj crystal = Instantiate(crystal_prefab);
                ContentManager.AddObj(crystal);

                // Example: with a 180 s track and deadZone 2 the limit is 180 − 32 = 148 s. A
                // crystal due at 100 s is removed at 100.5 s, while one due at 150 s stays until
                // the scene ends.
                if (t_sec < TrackLengthInSec - deadZone * 2 * 8)
                {
                    ActionTimelineObj.Add(() =>
                        {
                            Destroy(crystal.gameObject);
                        }, t_sec + 0.5f);
                }

                crystal.CoordsGoComponent.Coords = Coords;
                // Point on the spline at t, pushed sideways by offset units along the builder's
                // tangent vector.
                crystal.CoordsGoComponent.PosInCoords = PointsCreator.GetPoint(t) + PointsCreator.GetTangent(t) * offset;

                Vector3 v1 = (Vector3)PointsCreator.GetBitangent(t);
                Vector3 v3 = (Vector3)PointsCreator.GetNormal(t);
                // Faces along the bitangent, with the normal as up.
                crystal.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(v1, v3);

                ISpectrumObserver[] observers = crystal.GetComponentsInChildren<ISpectrumObserver>();
                foreach (ISpectrumObserver item in observers)
                {
                    item.SpectrumFlowMonoBeh = _spectrumFlow;
                }
            }, t_sec - 2f);
        }

        protected virtual void CreatePillar(float t, float t_sec, float offset)
        {
            if (LevelLogic.GameMode == "LevelMode_Free" || LevelLogic.GameMode == "LevelMode_Cinematic")
            {
                return;
            }

            // Pillars are queued 5 s ahead of their song time, earlier than crystals, and are
            // removed 1.25 s after it.
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj pillar = Instantiate(pillar_prefab);
                ContentManager.AddObj(pillar);

                if (t_sec < TrackLengthInSec - deadZone * 2 * 8)
                {
                    ActionTimelineObj.Add(() =>
                    {
                        Destroy(pillar.gameObject);
                    }, t_sec + 1.25f);
                }

                pillar.CoordsGoComponent.Coords = Coords;
                pillar.CoordsGoComponent.PosInCoords = PointsCreator.GetPoint(t) + PointsCreator.GetTangent(t) * offset;
                Vector3 v1 = (Vector3)PointsCreator.GetBitangent(t);
                // Pillars with a positive offset face the opposite way from those on the other
                // side.
                if (offset > 0)
                    v1 = -v1;
                Vector3 v3 = (Vector3)PointsCreator.GetNormal(t);
                pillar.CoordsGoComponent.RotationInCoords = Quaternion.LookRotation(v1, v3);

                ISpectrumObserver[] observers = pillar.GetComponentsInChildren<ISpectrumObserver>();
                foreach (ISpectrumObserver item in observers)
                {
                    item.SpectrumFlowMonoBeh = _spectrumFlow;
                }
            }, t_sec - 5f);
        }

        protected virtual void CreateEndWall()
        {
            // Keyed at 0 s, so the wall exists from the first time the timeline is advanced and is
            // never scheduled for removal.
            ActionTimelineObj.Add(() =>
            {
                LevelContentObj wall = Instantiate(endWall_prefab);
                ContentManager.AddObj(wall);

                wall.CoordsGoComponent.Coords = Coords;
                Vector3 v1 = (Vector3)PointsCreator.GetBitangent(0.99f);
                // Flattened to the horizontal plane so the wall stands upright whatever the track
                // slope is at 99% of the spline.
                v1.y = 0;
                Vector3d[] points = PointsCreator.Points;
                wall.CoordsGoComponent.PosInCoords = points[points.Length - endWallOffset];
                // Set on the transform itself, unlike crystals and pillars, whose rotation goes
                // through RotationInCoords.
                wall.transform.rotation = Quaternion.LookRotation(v1, Vector3.up);

                ISpectrumObserver[] observers = wall.GetComponentsInChildren<ISpectrumObserver>();
                foreach (ISpectrumObserver item in observers)
                {
                    item.SpectrumFlowMonoBeh = _spectrumFlow;
                }

                // Clears any roll left over after the look rotation.
                Vector3 vec = wall.transform.localEulerAngles;
                vec.z = 0;
                wall.transform.localEulerAngles = vec;

            }, 0f);
        }
    }
}
