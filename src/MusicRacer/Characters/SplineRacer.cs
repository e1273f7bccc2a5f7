/*
 * Racer component that ties a character to the level: it holds the level logic, spline builder,
 * audio player, spectrum source and a displacement effect. Init points the content detector at
 * this object's CoordsTr and subscribes OnDetect, so each Pillar the detector reports makes the
 * DisplaceEffect blow. Setting ContentManager also hands the manager to the detector, so the
 * detector must already be assigned.
 */
using UnityEngine;
using CoordinatesAnchor;
using SoundUtils;
using MusicRacer.Logic;
using MusicRacer.LevelModules;
using MusicRacer.LevelModules.LevelContents;

namespace MusicRacer.Characters
{
    [RequireComponent(typeof(CoordsTr))]
    public class SplineRacer : CharacterBase
    {
        public Transform modelContainer;
        public AudioPlayer audioPlayer;
        public float tOffset;
        public float slideSpeed;
        public float slideLen;
        public float slideMin;
        public float slideMax;
        [SerializeField]
        protected Effects.DisplaceEffect displaceEffect;

        [SerializeField]
        protected TrackContentDetector contentDetector;
        protected LevelContentManager _contentManager;

        [SerializeField]
        private CoordsTr coordsGoComponent;

        virtual public LevelContentManager ContentManager
        {
            get
            {
                return _contentManager;
            }
            set
            {
                _contentManager = value;
                // Forwards the manager to the detector so both read the same content; throws if
                // contentDetector is still null.
                contentDetector.ContentManager = _contentManager;
            }
        }
        virtual public TrackContentDetector ContentDetector
        {
            get
            {
                return contentDetector;
            }
            set
            {
                contentDetector = value;
            }
        }
        virtual public MusicalLevelLogic LevelLogic { get; set; }
        virtual public ISplineBuilder SplineBuilder { get; set; }
        virtual public CoordsTr CoordsGoComponent
        {
            get
            {
                return coordsGoComponent;
            }
        }
        virtual public SpectrumFlow SpectrumFlowComponent { get; set; }
        virtual public Effects.DisplaceEffect DisplaceEffectObj
        {
            get
            {
                return displaceEffect;
            }
        }

        /// <summary>
        /// Must run before detection can reach OnDetect. Each call adds another subscription, so
        /// calling it twice makes one Pillar trigger Blow twice.
        /// </summary>
        public virtual void Init(MusicalLevelLogic musicalLevelLogic, ISplineBuilder splineBuilder, AudioPlayer audioPlayer)
        {
            LevelLogic = musicalLevelLogic;
            SplineBuilder = splineBuilder;
            contentDetector.coordsTr = coordsGoComponent;
            contentDetector.OnDetectEvent += OnDetect;
            this.audioPlayer = audioPlayer;
        }

        /// <summary>
        /// Empty in the base class; subclasses override it.
        /// </summary>
        virtual public void SetSlideOffset(float f)
        {
        }

        virtual protected void OnDetect(LevelContentObj obj)
        {
            // Exact type test: an object of a class derived from Pillar does not trigger the blow.
            if (obj.GetType() == typeof(Pillar))
            {
                DisplaceEffectObj.Blow();
            }
        }
    }
}
