// What the level scene files and the level prefabs hold: one scene per level logic, the level
// state prefabs that load them, the car prefabs and the in-level UI prefab. Art is blank: empty
// meshes, default materials.
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using CoordinatesAnchor;
using MusicRacer.Characters;
using MusicRacer.Effects;
using MusicRacer.LevelModules;
using MusicRacer.LevelModules.LevelContents;
using MusicRacer.Logic;
using MusicRacer.UI;
using MusicRacer.UI.Modules.SplineCarModules;
using ControlUI = MusicRacer.UI.Modules.SplineCarModules.ControlUI;
using SoundUtils;
using UIUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Level setup kept in static state. GameScenes.Boot calls Register before it makes the car
    /// prefabs, and MenuScene.Build reads StatePrefabs, so Register has to run before the menu
    /// scene is built. BuildLevel runs once for each load of a level scene, through the builder
    /// that Register hands to EngineHost.
    /// </summary>
    public static class LevelScenes
    {
        /// <summary>
        /// Each name gives a scene, a level state prefab, a logic type and a content creator type.
        /// GameScenes also builds a level PriceItem from each name, so "New_Kyoto" gets the
        /// achievement id ACHIEVEMENT_ID_LEVEL_NEW_KYOTO.
        /// </summary>
        public static readonly string[] Levels = { "Legacy", "Legacy_2", "Horizon", "Fireworks", "Celestial", "Colorful", "DistantLands", "New_Kyoto", "Seeker", "Vega", "Reborn", "Station", "Retro", "Retro_2" };

        /// <summary>The level state prefab of each level, by level name.</summary>
        public static readonly Dictionary<string, MusicalLevelState> StatePrefabs = new Dictionary<string, MusicalLevelState>();

        /// <summary>
        /// Given to each level-scene and prefab Wiring made here. BuildLevel asks the wiring for
        /// Camera, AudioPlayer, OffsettedSplineBuilder and SpectrumFlow through Shared&lt;T&gt;.
        /// </summary>
        static readonly Type[] SharedTypes = { typeof(SpectrumFlow), typeof(AudioPlayer), typeof(MusicalLevelJudge), typeof(LevelContentManager), typeof(SoundGroupUIFabric_0), typeof(Camera), typeof(OffsettedSplineBuilder) };

        /// <summary>
        /// Builds the full type name and looks it up in the assembly that defines
        /// MusicalLevelLogic. "Horizon" gives MusicRacer.Logic.HorizonLevelLogic, while "Colorful"
        /// is mapped to MusicRacer.Logic.Colorful_LevelLogic. Assembly.GetType returns null when no
        /// such type exists.
        /// </summary>
        public static Type LogicType(string level) => typeof(MusicalLevelLogic).Assembly.GetType("MusicRacer.Logic." + (level == "Colorful" ? "Colorful_" : level) + "LevelLogic");
        /// <summary>
        /// Has no special case, so "Seeker" gives MusicRacer.LevelModules.SeekerContentCreator.
        /// BuildLevel uses this only when its creatorType argument is null.
        /// </summary>
        public static Type CreatorType(string level) => typeof(MusicalLevelLogic).Assembly.GetType("MusicRacer.LevelModules." + level + "ContentCreator");

        /// <summary>The in-level UI prefab that the level scenes' UI fabric instantiates.</summary>
        public static SplineCarUIModule UIPrefab { get; private set; }

        /// <summary>
        /// Cleared first so that a second Boot keeps only the state prefabs made by this call.
        /// </summary>
        public static void Register(StartMenuState menuStatePrefab)
        {
            StatePrefabs.Clear();
            // The UI prefab is made once per Register. It is held in a local so that every scene
            // builder registered below gets this same instance.
            var uiPrefab = UIPrefab = MakeUIModulePrefab();
            foreach (var level in Levels)
            {
                // The foreach variable is a fresh variable on each pass, so each lambda builds its
                // own level.
                EngineHost.RegisterScene(level, scene => BuildLevel(level, uiPrefab, scene));
                // The prefab is named like "HorizonLevelState", and its sceneName matches the
                // scene name registered just above.
                StatePrefabs[level] = EngineHost.MakePrefab(level + "LevelState", go =>
                {
                    var state = go.AddComponent<MusicalLevelState>();
                    state.sceneName = level;
                    // Points each level state back at the StartMenuState prefab that Boot made,
                    // whose sceneName is the menu scene.
                    state.startMenuState_prefab = menuStatePrefab;
                }).GetComponent<MusicalLevelState>();
            }
        }

        /// <summary>
        /// The prefab factory of every Wiring built here, and it calls itself through a new Wiring
        /// for nested fields. A LevelContentObj request is narrowed by name: Configure asks for
        /// "crystals0", which starts with "crystal", so it gets a Crystal.
        /// </summary>
        static Component Prefab(Type type, string name)
        {
            if (type == typeof(LevelContentObj) && name.StartsWith("crystal")) type = typeof(Crystal);
            if (type == typeof(LevelContentObj) && name.StartsWith("pillar")) type = typeof(Pillar);
            // No caching: each call makes a separate new prefab, even for a repeated name.
            return EngineHost.MakePrefab(name, go =>
            {
                var c = go.AddComponent(type);
                // A new wiring with this same method as its factory, so the prefab's own component
                // fields are filled by the same rules, one level further down.
                var wiring = new Wiring(SharedTypes, Prefab, true);
                if (c is LevelContentObj)
                {
                    // Content objects get coordinates and a 2×2×2 box collider.
                    go.AddComponent<CoordsTr>();
                    go.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
                }
                // A GameObject can hold only one Renderer, so a component that is itself a
                // Renderer gets no MeshFilter or MeshRenderer. The tile mesh has two vertices and
                // no triangles, so only its 40×40 bounds matter.
                if (!(c is Renderer))
                {
                    // A blank 40-unit tile: the grounds are laid end to end by their mesh's length.
                    go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-20, 0, -20), new Vector3(20, 0, 20) } };
                    go.AddComponent<MeshRenderer>();
                }
                if (c is ParticleSystem) go.AddComponent<SpectrumColorReaction>();
                // Wiring comes first so that Configure sees what the wiring left. For example,
                // Configure fills only the arrays that are still null or empty afterwards.
                wiring.Wire(c, true);
                Configure(c);
            }).GetComponent(type);
        }

        /// <summary>Builds a level scene as its scene file would hold it.</summary>
        public static MusicalLevelLogic BuildLevel(string level, SplineCarUIModule uiPrefab, UnityEngine.SceneManagement.Scene scene, Type creatorType = null)
        {
            // Fields of type SplineCarUIModule all get the one prefab from Register; every other
            // prefab request goes to Prefab.
            var wiring = new Wiring(SharedTypes, (t, n) => t == typeof(SplineCarUIModule) ? uiPrefab : Prefab(t, n), true);
            new GameObject("SceneEntryPoint").AddComponent<SceneEntryPoint>();
            var camera = wiring.Shared<Camera>();
            // The MainCamera tag is what Camera.main looks for.
            camera.tag = "MainCamera";
            // The CinemachineBrain lets Cinemachine virtual cameras, such as the one in the UI
            // prefab, drive this camera.
            camera.gameObject.AddComponent<CinemachineBrain>();
            var bloom = camera.gameObject.AddComponent<Kino.Bloom>();
            camera.gameObject.AddComponent<BloomSetter>();
            var quality = camera.gameObject.AddComponent<CamQualitySetter>();
            quality.bloomEffect = bloom;
            // CamQualitySetter is handed both effects that sit on the same camera.
            quality.gaussianBlurEffect = camera.gameObject.AddComponent<GaussianBlur>();
            var snow = new GameObject("Snow").AddComponent<Snow>();
            // Snow's ParticleSystem member holds a GameObject, a child of the Snow object, which
            // carries the actual ParticleSystem.
            snow.ParticleSystem = new GameObject("SnowParticles");
            snow.ParticleSystem.transform.SetParent(snow.transform, false);
            snow.ParticleSystem.AddComponent<ParticleSystem>();
            var effects = new GameObject("SoundEffects").AddComponent<AudioSource>();
            effects.mute = true;
            effects.gameObject.AddComponent<AudioSourceRandomFXPlay>();
            // The volume component sits on the shared AudioPlayer's object.
            var volume = wiring.Shared<AudioPlayer>().gameObject.AddComponent<AudioPlayerVolume>();
            wiring.Wire(volume, false);
            volume.smoothSpeed = 5f;
            // These values are set after Wire, so they win over anything wiring set. Current and
            // target are both 1, so playback starts at full volume with nothing to smooth toward.
            volume.TargetVolume = volume.CurrVolume = 1f;
            var spline = wiring.Shared<OffsettedSplineBuilder>();

            // The cast throws if LogicType names a type that doesn't derive from
            // MusicalLevelLogic.
            var logic = (MusicalLevelLogic)new GameObject("LevelLogic").AddComponent(LogicType(level));
            var creator = (LevelContentGeneratorBase)new GameObject("ContentCreator").AddComponent(creatorType ?? CreatorType(level));
            // The logic, the creator and the spline are linked to each other by hand, before Wire
            // runs on the creator and the logic.
            Wiring.Set(logic, "splineBuilderMonoBeh", spline);
            Wiring.Set(logic, "_contentGenerator", creator);
            Wiring.Set(creator, "pointsCreator", spline);
            Wiring.Set(creator, "_levelLogic", logic);
            var observer = new GameObject("CoordsObserver").AddComponent<CoordsObserverCamFollower>();
            // The observer's CoordsTr is the same object that the logic gets below.
            observer.CoordsTrObj = observer.gameObject.AddComponent<CoordsTr>();
            Wiring.Set(logic, "_coordsObserverTr", observer.CoordsTrObj);
            wiring.Wire(creator, false);
            wiring.Wire(logic, false);
            // Scenery that the low qualities leave out.
            var decoration = new GameObject("Decoration").AddComponent<MusicRacer.QualityDisabler>();
            // Quality level names that QualityDisabler is given for the decoration object.
            decoration.targetQuality = new[] { "QualityLow", "QualityMinimal" };
            // The spectrum visuals that some scenes hold.
            if (level == "Vega")
            {
                // The Vega visualizer has 64 points and follows the main camera.
                var visualizer = wiring.Add<VegaVisualizer>("VegaVisualizer", null);
                visualizer.target = camera.transform;
                visualizer.pointsCount = 64;
                visualizer.step = 1f;
                visualizer.smooth = 10f;
                visualizer.centerScale = Vector3.one;
                visualizer.centerMaterial = new Material((Shader)null);
            }
            if (level == "Horizon")
            {
                var waves = wiring.Add<Waves>("Waves", null);
                // The bind connects the waves to the wiring's shared SpectrumFlow.
                var bind = waves.gameObject.AddComponent<SpectrumFlowBind>();
                bind.SpectrumFlow = wiring.Shared<SpectrumFlow>();
                bind.target = waves;
            }
            if (level == "Fireworks")
            {
                var spheres = wiring.Add<SpheresGroup>("Spheres", null);
                spheres.SpheresCount = 8;
                spheres.Force = 5f;
            }
            // The search includes inactive children. A grid, when the logic holds one, gets a path
            // generator that takes its points from the shared spline.
            var grid = logic.GetComponentInChildren<TetraGrid>(true);
            if (grid != null)
            {
                var generator = grid.gameObject.AddComponent<TetraChunkPathCorrectedGenerator>();
                generator.pointsCreator = spline;
                Wiring.Set(grid, "generatorComponent", generator);
            }
            // Configure runs on every component of every root object, inactive ones included.
            // ToList takes a snapshot first because Configure can create objects while it runs.
            // Objects it creates that way, such as a new TrackMeshCreator, are set up directly
            // instead. Components already configured as prefabs are left unchanged by the guards
            // in Configure.
            foreach (var c in scene.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<Component>(true)).ToList())
                Configure(c);
            return logic;
        }

        /// <summary>The values that the scene files give each kind of object.</summary>
        static void Configure(Component c)
        {
            // The pattern switch takes the first case the runtime type matches. Types that no case
            // lists are left untouched.
            switch (c)
            {
                case OffsettedSplineBuilder s:
                    // A straight 0→1 outro curve with an outro length of 20.
                    s.outroCurve = AnimationCurve.Linear(0, 0, 1, 1);
                    s.outroLen = 20;
                    break;
                case LevelContentGeneratorBase g:
                    // Three values, 14 apart, centred on 0.
                    Wiring.Set(g, "lines", new[] { -14f, 0f, 14f });
                    if (g is SeekerContentCreator seeker) { seeker.cellStep = 1f; seeker.hexCellStep = 2f; seeker.monStep = 3f; }
                    // Only array fields that are null or empty are filled, so a second pass keeps
                    // the existing items. For example, an empty component array field "crystals"
                    // gets two new prefabs, "crystals0" and "crystals1". Element types other than
                    // double and Component are left as they are.
                    foreach (var f in Wiring.Fields(g.GetType()).Where(f => f.FieldType.IsArray))
                    {
                        var value = (Array)f.GetValue(g);
                        if (value != null && value.Length > 0) continue;
                        var element = f.FieldType.GetElementType();
                        if (element == typeof(double)) f.SetValue(g, new double[] { 0.25, 0.25 });
                        else if (typeof(Component).IsAssignableFrom(element))
                        {
                            var items = Array.CreateInstance(element, 2);
                            for (int i = 0; i < 2; i++) items.SetValue(Prefab(element, f.Name + i), i);
                            f.SetValue(g, items);
                        }
                    }
                    break;
                case TrackSegmentCreator t:
                    // A child TrackMeshCreator is added only when none is found.
                    // GetComponentInChildren also checks the object itself, so repeated passes
                    // don't stack mesh creators.
                    t.maxPointsPerSegment = 40;
                    if (t.GetComponentInChildren<TrackMeshCreator>() == null) Contour(new GameObject("MeshCreator").AddComponent<TrackMeshCreator>(), t.transform);
                    break;
                case TrackMeshCreator m:
                    // Only a creator without contour points gets the default profile, and it stays
                    // where it is because the parent passed is null.
                    if (m.contourGizmo == null || m.contourGizmo.Length == 0) Contour(m, null);
                    break;
                case TetraGrid grid:
                    // A 4×4 grid of sectors, each 40×40 units with a density of 4 along each axis.
                    grid.gridSizeX = grid.gridSizeZ = 4;
                    grid.sectorSize = new Vector2(40f, 40f);
                    grid.sectorLocalSize = Vector2.one;
                    grid.sectorDensX = grid.sectorDensZ = 4;
                    grid.sectorLifetime = 2f;
                    grid.height = 5f;
                    break;
                case Waveflow w:
                    w.arcsCount = 4; w.arcDens = 8; w.radius_min = 10; w.radius_max = 40; w.fillingAngle = 90; w.arcTrisHei = 1;
                    break;
                case TrackContentDetector d:
                    d.radius = 2f;
                    // -1 sets every bit, so the mask covers every layer.
                    d.mask = -1;
                    break;
            }
        }

        /// <summary>A flat road profile, 10 units wide, given by gizmo points as the scenes do.</summary>
        static void Contour(TrackMeshCreator m, Transform parent)
        {
            // Passing false keeps local values, so a child's contour points sit relative to their
            // creator.
            if (parent != null) m.transform.SetParent(parent, false);
            // Makes three child points at x = -5, 0 and 5, which are 10 units apart end to end.
            // uv_x gives one value per point: -5→0, 0→0.5, 5→1.
            m.contourGizmo = new[] { -5f, 0f, 5f }.Select(x =>
            {
                var g = new GameObject("Contour");
                g.transform.SetParent(m.transform, false);
                g.transform.localPosition = new Vector3(x, 0, 0);
                return g.transform;
            }).ToArray();
            m.uv_x = new[] { 0f, 0.5f, 1f };
        }

        /// <summary>A car prefab: the racer, its model with coloured parts and wheels, engine flame and content detector.</summary>
        public static SplineCar MakeCarPrefab(string name)
        {
            // The prefab name doubles as the car's Codename. GameScenes passes each PriceItem's
            // itemName, for example "Car_Default".
            return EngineHost.MakePrefab(name, go =>
            {
                var car = go.AddComponent<SplineCar>();
                car.Codename = name;
                car.slideSpeed = 0.1f;
                var model = new GameObject("Model");
                model.transform.SetParent(go.transform, false);
                car.modelContainer = model.transform;
                // The displace effect lives on the model container, not on the car root.
                Wiring.Set(car, "displaceEffect", model.AddComponent<DisplaceEffect>());
                Part<ColoredCarBody>(model.transform, "Body");
                Part<ColoredCarGlass>(model.transform, "Glass");
                Part<ColoredCarSpoiler>(model.transform, "Spoiler");
                // Four wheels, each with a disk and a tire part under it.
                for (int i = 0; i < 4; i++)
                {
                    var wheel = new GameObject("Wheel" + i).AddComponent<CarWheel>();
                    wheel.transform.SetParent(model.transform, false);
                    Part<ColoredCarWheelDisk>(wheel.transform, "Disk");
                    Part<ColoredCarWheelTire>(wheel.transform, "Tire");
                }
                var engine = new GameObject("Engine");
                engine.transform.SetParent(model.transform, false);
                engine.AddComponent<ParticleSystem>();
                engine.AddComponent<ParticleSystemRenderer>();
                engine.AddComponent<EngineParticle>();
                var detector = new GameObject("Detector").AddComponent<TrackContentDetector>();
                detector.transform.SetParent(model.transform, false);
                // The detector is configured directly, which gives it radius 2 and every layer.
                Configure(detector);
                Wiring.Set(car, "contentDetector", detector);
                Wiring.Set(car, "coordsGoComponent", go.GetComponent<CoordsTr>());
                go.AddComponent<CarColorSetter>();
            }).GetComponent<SplineCar>();
        }

        /// <summary>
        /// Makes a named child with an empty mesh and a MeshRenderer, then adds T to that same
        /// object.
        /// </summary>
        static void Part<T>(Transform parent, string name) where T : Component
        {
            var part = new GameObject(name);
            part.transform.SetParent(parent, false);
            part.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            part.AddComponent<MeshRenderer>();
            part.AddComponent<T>();
        }

        /// <summary>The in-level UI: camera rig, HUD, steering, pause and photo menus, end screen and orbit panel.</summary>
        public static SplineCarUIModule MakeUIModulePrefab()
        {
            return EngineHost.MakePrefab("SplineCarUIModule", go =>
            {
                var module = go.AddComponent<SplineCarUIModule>();
                // This wiring has no shared types.
                var wiring = new Wiring(new Type[0]);
                var vcam = wiring.Add<CinemachineVirtualCamera>("VirtualCamera", go.transform, true);
                wiring.Add<CinemachineBasicMultiChannelPerlin>("Noise", vcam.transform, true);
                Wiring.Set(module, "_virtualCamera", vcam);
                // An intro length of 2 with an ease-in-out 0→1 curve.
                Wiring.Set(module, "_introLen", 2f);
                Wiring.Set(module, "_introCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));

                // These helpers read a field by its exact name, for objects that wiring created.
                // First throws when no field has that name, and the cast throws when the value's
                // type doesn't match.
                Component Field(object o, string n) => (Component)Wiring.Fields(o.GetType()).First(f => f.Name == n).GetValue(o);
                GameObject Go(object o, string n) => (GameObject)Wiring.Fields(o.GetType()).First(f => f.Name == n).GetValue(o);
                var controls = wiring.Add<ControlUI>("ControlUI", go.transform, true);
                foreach (var control in new[] { "tapsControl", "accelControl" })
                    ((Component)Wiring.Fields(typeof(ControlUI)).First(f => f.Name == control).GetValue(controls)).gameObject.SetActive(false);
                // The search includes inactive objects, so the joystick is found even inside a
                // control that was just deactivated.
                var taps = controls.GetComponentInChildren<TapsJoystickControl>(true);
                Wiring.Button(taps.transform, "Left", taps, nameof(taps.MoveLeft), "<");
                Wiring.Button(taps.transform, "Right", taps, nameof(taps.MoveRight), ">");

                var main = new GameObject("MainUI").AddComponent<MainUI>();
                main.transform.SetParent(go.transform, false);
                var progress = new GameObject("Progress").AddComponent<RectTransform>();
                progress.transform.SetParent(main.transform, false);
                var bar = new GameObject("Bar").AddComponent<RectTransform>();
                bar.transform.SetParent(progress.transform, false);
                // The progress container and bar are set by hand before Wire runs on MainUI.
                Wiring.Set(main, "progressContainer", progress);
                Wiring.Set(main, "whiteProgressImage", bar);
                wiring.Wire(main, true);
                // Each label is moved under its own object, so hiding scoresGo or comboGo also
                // hides its label.
                Field(main, "scoresLabel").transform.SetParent(Go(main, "scoresGo").transform, false);
                Field(main, "comboLabel").transform.SetParent(Go(main, "comboGo").transform, false);
                Wiring.Set(module, "mainUI", main);
                Wiring.Set(module, "controlUI", controls);

                var pause = wiring.Add<PauseUI>("PauseUI", go.transform, true);
                Wiring.Set(module, "pauseUI", pause);
                Wiring.Set(pause, "alphaLerpSpeed", 10f);
                Wiring.Button(Go(pause, "pauseButton").transform, "Pause", pause, nameof(pause.ShowPauseMenu), "||");
                Wiring.Button(Go(pause, "pauseCinematicButton").transform, "Pause", pause, nameof(pause.ShowPauseMenu), "||");
                // The cinematic pause button exists but starts hidden.
                Go(pause, "pauseCinematicButton").SetActive(false);
                var menu = new GameObject("Menu").AddComponent<CanvasGroup>();
                menu.transform.SetParent(pause.transform, false);
                Wiring.Set(pause, "menuCanvasGroup", menu);
                Wiring.Button(menu.transform, "Resume", pause, nameof(pause.HidePauseMenu));
                Wiring.Button(menu.transform, "Restart", pause, nameof(pause.Restart));
                Wiring.Button(menu.transform, "Menu", pause, nameof(pause.GoToMenu));
                Wiring.Button(menu.transform, "Photo", pause, nameof(pause.ScreenshotMode));
                // The pause menu's four buttons start hidden, together with their menu.
                menu.gameObject.SetActive(false);
                var timer = Go(pause, "timerGameObject");
                Field(pause, "timerLabel").transform.SetParent(timer.transform, false);
                // The timer label goes under the timer object, which starts hidden.
                timer.SetActive(false);

                // The orbit panel lies under the photo menu, which takes the drags while it is open.
                var orbit = wiring.Add<OrbitalCameraUI>("OrbitalCameraUI", go.transform, true);
                module.OrbitalCameraUI = orbit;

                var shot = wiring.Add<ScreenshotMenuUI>("ScreenshotMenuUI", go.transform, true);
                Wiring.Set(module, "screenshotMenuUI", shot);
                Wiring.Set(shot, "sens", new Vector2(0.2f, 0.2f));
                Wiring.Set(shot, "moveSpeed", 5f);
                // Drags on DragArea go to OnDrag.
                Wiring.Trigger(shot.transform, "DragArea", shot, (EventTriggerType.Drag, nameof(shot.OnDrag), null));
                // Each movement button sends its value on pointer down and "0" on pointer up, so
                // movement lasts only while the button is held. "Back" calls MoveForward with
                // "-1", and "Left" calls MoveRight with "-1".
                foreach (var (name, method, value) in new[] { ("Forward", nameof(shot.MoveForward), "1"), ("Back", nameof(shot.MoveForward), "-1"), ("Left", nameof(shot.MoveRight), "-1"), ("Right", nameof(shot.MoveRight), "1") })
                    Wiring.Trigger(shot.transform, name, shot, (EventTriggerType.PointerDown, method, value), (EventTriggerType.PointerUp, method, "0")).gameObject.AddComponent<Text>().text = name;
                Wiring.Button(shot.transform, "TakePhoto", shot, nameof(shot.TakeScreenshot));
                Wiring.Button(Go(shot, "shareButton").transform, "Share", shot, nameof(shot.ShareLastScreenshot));
                Wiring.Button(shot.transform, "Close", shot, nameof(shot.CloseMenu));
                shot.gameObject.SetActive(false);

                var end = wiring.Add<EndScreenUI>("EndScreenUI", go.transform, true);
                Wiring.Set(module, "endScreenUI", end);
                var group = Field(end, "groupAlphaSetter");
                group.name = "EndScreen";
                // Range(1, 3) gives Star1, Star2 and Star3, each a "*" label under the end screen
                // group that starts hidden.
                var stars = Enumerable.Range(1, 3).Select(i => { var s = new GameObject("Star" + i); s.transform.SetParent(group.transform, false); s.AddComponent<Text>().text = "*"; s.SetActive(false); return s; }).ToArray();
                Wiring.Set(end, "stars", stars);
                Field(end, "trackInfoLabel").transform.SetParent(group.transform, false);
                Go(end, "statsGo").transform.SetParent(group.transform, false);
                // The three stat values sit under statsGo, which in turn sits under the end screen
                // group.
                foreach (var f in new[] { "beatsCountValue", "comboValue", "scoresValue" }) Field(end, f).transform.SetParent(Go(end, "statsGo").transform, false);
                Wiring.Button(group.transform, "Restart", end, nameof(end.Restart));
                Wiring.Button(group.transform, "Menu", end, nameof(end.GoToMenu));
                group.gameObject.SetActive(false);

                // The module itself is wired last, after all the fields set on it by hand.
                wiring.Wire(module, true);
            }).GetComponent<SplineCarUIModule>();
        }
    }
}
