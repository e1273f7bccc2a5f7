/*
 * Entry point of a level scene. MusicalLevelState sets State and calls Init once the scene loads.
 * Init wires the judge, resolves the spline builder, reads the game mode, prepares audio, spectrum
 * flow and the coordinate system, then starts playback after 2 s. Update pumps the action queue
 * and lets Coords follow the observer each frame. Of the protected helpers, CreateCurves analyses
 * the track into the beatmap and amplitude arrays. SpawnCharacter builds the racer and connects it
 * to the judge, spectrum and UI; it needs Coords, so it must run after Init. Pause and UnPause
 * stop and resume audio and game time together.
 */
using SoundUtils;
using Vector3 = UnityEngine.Vector3;

using MusicRacer.Characters;
using MusicRacer.LevelModules;
using MusicRacer.UI;
using StateMachines;
using ActionTimelines;
using MathUtilsUnity;
using UnityEngine;
using CoordinatesAnchor;
using UnityEngine.SceneManagement;
using MusicRacer.Managers;

namespace MusicRacer.Logic
{
    //точка входа для уровня
    public class MusicalLevelLogic : MonoBehaviour
    {
        [SerializeField] protected MonoBehaviour splineBuilderMonoBeh;
        [SerializeField] protected SoundUtils.SpectrumFlow _spectrumFlow;
        [SerializeField] protected CoordsTr _coordsObserverTr;
        [SerializeField] protected MusicalLevelJudge _judge;
        [SerializeField] protected LevelModules.LevelContentManager _contentManager;
        [SerializeField] protected LevelContentGeneratorBase _contentGenerator;
        [SerializeField] protected AudioPlayer _audioPlayerObj;
        [SerializeField] protected SoundGroupUIFabric_0 _uiFabric;

        /// <summary>
        /// Slide range and length are copied onto the character in SpawnCharacter, so changes made
        /// after spawning do not reach an existing character.
        /// </summary>
        [SerializeField] protected float _slideMin = -14f;
        [SerializeField] protected float _slideMax = 14f;
        [SerializeField] protected float _slideLen = 14f;

        //движение пальцем по экрану
        public float SlideMin { get { return _slideMin; } set { _slideMin = value; } }
        public float SlideMax { get { return _slideMax; } set { _slideMax = value; } }
        public float SlideLen { get { return _slideLen; } set { _slideLen = value; } }

        protected ActionQueue actionsQueue = new ActionQueue(9999, 9999);

        //всё что связано с анализатором звука
        protected float[] beatmap;
        protected float[] amplitudes;
        protected float[] amplitudesSmooth;

        public CoordsSystem Coords { get; protected set; }
        public SplineRacer Character { get; protected set; }
        public virtual ISplineBuilder SplineBuilder { get; set; }

        public MusicalLevelState State { get; set; }

        public string GameMode { get; set; }

        public SoundGroupUIFabric_0 UiFabric
        {
            get
            {
                return _uiFabric;
            }
            set
            {
                _uiFabric = value;
            }
        }

        public SpectrumFlow SpectrumFlowObj
        {
            get
            {
                return _spectrumFlow;
            }
            set
            {
                _spectrumFlow = value;
            }
        }

        public CoordsTr CoordsObserverTr
        {
            get
            {
                return _coordsObserverTr;
            }
            set
            {
                _coordsObserverTr = value;
            }
        }

        public MusicalLevelJudge Judge
        {
            get
            {
                return _judge;
            }
        }

        public LevelContentManager ContentManager
        {
            get
            {
                return _contentManager;
            }
            set
            {
                _contentManager = value;
            }
        }

        public LevelContentGeneratorBase ContentGenerator
        {
            get
            {
                return _contentGenerator;
            }
            set
            {
                _contentGenerator = value;
            }
        }

        public AudioPlayer AudioPlayerObj
        {
            get
            {
                return _audioPlayerObj;
            }
            set
            {
                _audioPlayerObj = value;
            }
        }

        public virtual void GoToMenu()
        {
            // The loading screen is shown and hidden around the state switch.
            MainManager.Instance.ShowLoadingScreen();
            State.GoToMenu();
            MainManager.Instance.HideLoadingScreen();
        }

        public virtual void Restart()
        {
            // The loading screen stays up here; Init hides it once the reloaded scene calls it.
            MainManager.Instance.ShowLoadingScreen();
            State.RestartLevel();
        }

        public virtual void Pause()
        {
            AudioPlayerObj.Pause();
            // Setting timeScale to 0 freezes scaled-time game logic along with the audio. UnPause
            // must be called to restore both, as EndScreenUI does before leaving.
            Time.timeScale = 0f;
        }

        public virtual void UnPause()
        {
            AudioPlayerObj.UnPause();
            Time.timeScale = 1f;
        }

        public FMOD.CHANNEL_CALLBACK channelCallback;

        public virtual void Init()
        {
            MainManager.Instance.HideLoadingScreen();

            // Set first so the judge has its volume component before anything can be detected;
            // AudioPlayerObj must already be assigned.
            _judge.Logic = this;
            SplineBuilder = (ISplineBuilder)splineBuilderMonoBeh;

            object mode;
            // The mode comes from the level arguments under LevelMode. Without arguments or
            // without that key it defaults to LevelMode_Standard.
            if (State.LevelArgs != null && State.LevelArgs.TryGetValue("LevelMode", out mode))
            {
                GameMode = (string)mode;
            }
            else
            {
                GameMode = "LevelMode_Standard";
            }

            AudioPlayerObj.SetSound(State.sound);
            SpectrumFlowObj.Init();

            Coords = new CoordsSystem(2000f, true, false, true);
            Coords.Observer = CoordsObserverTr.Tr;

            // Rewinds the channel and the sound data to the start, so a sound reused after a
            // restart plays from the beginning.
            AudioPlayerObj.ChannelObj.setPosition(0, FMOD.TIMEUNIT.PCM);
            AudioPlayerObj.SoundObj.seekData(0);

            AudioPlayerObj.PlayDelayed(2f);
        }

        protected virtual void Update()
        {
            // Runs queued actions every frame, before the observer check.
            actionsQueue.UpdateActionQueue();

            if (Coords != null)
            {
                Coords.CheckObserverPos();
            }
        }

        protected void CreateCurves()
        {
            float[][] channels;
            // Analyses the whole sound with 2048-sample windows. It fills channels, whose
            // channels[0].Length is the bin count used below, and the amplitudes field.
            SoundUtils.TrackAnalyzer.AnalyzeTrack(AudioPlayerObj.SoundObj, 2048, SoundUtils.TrackAnalyzer.FFTWindowing.Magic, AudioPlayerObj.Length_pcm / 2048 * 2, 32, out channels, out amplitudes);

            // Two bands: lower bins 0..lowEnd and upper bins highStart..highEnd; the bins between
            // them are left out of the beat map.
            int lowEnd = (int)(0.036363635f * (channels[0].Length - 1));
            // Example: with 1024 bins, 1023 × 0.0364 truncates to 37 and 1023 × 0.1455 to 148, so
            // bins 0..37 and 148..1023 are used.
            int highStart = (int)(0.14545454f * (channels[0].Length - 1));
            int highEnd = channels[0].Length - 1;

            TrackAnalyzer.GetBeatmap(channels, 0, lowEnd, out beatmap);

            float[] beatmap2;
            TrackAnalyzer.GetBeatmap(channels, highStart, highEnd, out beatmap2);

            // Merges the second band's map with beatmap through ArrayUtils.Sum.
            ArrayUtils.Sum(beatmap, beatmap2);
        }

        protected void SpawnCharacter()
        {
            // Uses the prefab stored on State, so State must be set. Coords from Init must exist
            // before this runs.
            Character = Instantiate(State.character_prefab);
            Character.LevelLogic = this;
            Character.SpectrumFlowComponent = SpectrumFlowObj;
            Character.ContentManager = ContentManager;
            Character.CoordsGoComponent.Coords = Coords;
            Character.slideMin = _slideMin;
            Character.slideMax = _slideMax;
            Character.slideLen = _slideLen;
            Character.Init(this, SplineBuilder, AudioPlayerObj);
            // Routes every content detection to the judge for scoring.
            Character.ContentDetector.OnDetectEvent += Judge.OnDetected;

            ISpectrumObserver[] observers = Character.GetComponentsInChildren<ISpectrumObserver>();
            foreach (ISpectrumObserver item in observers)
            {
                item.SpectrumFlowMonoBeh = SpectrumFlowObj;
            }

            // The UI module is built last, after the character is fully set up.
            UiFabric.CreateModule(Character);
        }
    }
}
