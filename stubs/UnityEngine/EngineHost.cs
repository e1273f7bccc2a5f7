// Stand-in-only API (no Unity counterpart): what the Unity player and the scene files do. Only the
// host and the tests call it: set the data and music folders, build the first scene, register the
// scenes that the game loads by name, make prefabs, and run frames.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static string DataFolder { get; private set; } = Path.Combine(Path.GetTempPath(), "musicracer-data");
        static string musicFolder = "";

        /// <summary>
        /// The device's music folder. The device's Pictures folder is "Pictures" under the data folder;
        /// both are what Environment.SpecialFolder.MyMusic and MyPictures give, as on the device.
        /// </summary>
        public static string MusicFolder
        {
            get => musicFolder;
            set
            {
                musicFolder = value;
                var config = Path.Combine(DataFolder, "xdg");
                Directory.CreateDirectory(config);
                Directory.CreateDirectory(Path.Combine(DataFolder, "Pictures"));
                File.WriteAllText(Path.Combine(config, "user-dirs.dirs"),
                    $"XDG_MUSIC_DIR=\"{value}\"\nXDG_PICTURES_DIR=\"{Path.Combine(DataFolder, "Pictures")}\"\n");
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
        }
        /// <summary>Where the stand-ins print what a device would show or do (OpenURL, vibration, ...).</summary>
        public static Action<string> Output { get; set; } = Console.WriteLine;
        /// <summary>Where Debug.Log and its kin go.</summary>
        public static Action<string, object> LogSink { get; set; } = DefaultLog;
        static void DefaultLog(string kind, object message) => Console.Error.WriteLine(kind + ": " + message);

        internal static void Print(string line) => Output(line);
        internal static void Log(string kind, object message) => LogSink(kind, message);

        /// <summary>Starts a fresh world: no objects, scenes or pending work, the clock at zero.</summary>
        public static void Reset(string dataFolder)
        {
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            Output = Console.WriteLine;
            LogSink = DefaultLog;
            Engine.Reset();
            SceneManager.Reset();
            Time.Reset();
            PlayerPrefs.Forget();
            Social.Active = null;
            Purchasing.StoreStandIn.completeNext = false;
            AppodealAds.Unity.Api.Appodeal.Reset();
        }

        /// <summary>Builds the first scene at once and makes it active, as the player does at launch.</summary>
        public static Scene LoadFirstScene(string name, Action<Scene> builder)
        {
            var data = Engine.Build(name, builder);
            Engine.activeScene = data;
            return new Scene(data);
        }

        public static void RegisterScene(string name, Action<Scene> builder) => SceneManager.builders[name] = builder;

        /// <summary>Makes a prefab: a hierarchy held outside every scene that never gets messages.</summary>
        public static GameObject MakePrefab(string name, Action<GameObject> build)
        {
            Engine.prefabMode++;
            try
            {
                var root = new GameObject(name);
                build(root);
                return root;
            }
            finally { Engine.prefabMode--; }
        }

        public static void RunFrame(float dt) => Engine.RunFrame(dt);

        /// <summary>
        /// Runs frames for the given game time, as fast as they go; while background work (a
        /// download, a conversion) is running, each frame also lets dt of real time pass, so that
        /// the work keeps pace with the game's clock as on the device.
        /// </summary>
        public static void RunSeconds(float seconds, float dt = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += dt)
            {
                Engine.RunFrame(dt);
                if (Engine.pending > 0) System.Threading.Thread.Sleep((int)(dt * 1000));
            }
        }

        /// <summary>Adds a listener as a scene file holds it: it is copied with the object, pointing at the copy of target.</summary>
        public static void AddPersistentListener(Events.UnityEventBase unityEvent, Object target, string methodName, string argument = null) =>
            unityEvent.m_PersistentCalls.Add(new Events.PersistentCall { target = target, methodName = methodName, argument = argument });

        /// <summary>Holds a key down for one frame, then lets it go.</summary>
        public static void HoldKey(KeyCode key, float dt)
        {
            Input.held.Add(key);
            Input.pressedThisFrame.Add(key);
            Engine.RunFrame(dt);
            Input.held.Remove(key);
            Input.pressedThisFrame.Clear();
            Engine.RunFrame(dt);
        }

        /// <summary>Sets the device's tilt (Input.acceleration.x).</summary>
        public static void Tilt(float x) => Input.acceleration = new Vector3(x, 0, 0);

        /// <summary>One pointer goes down on target, moves by delta over the given seconds, and goes up, as the event system sends it.</summary>
        public static void Drag(MonoBehaviour target, Vector2 delta, float seconds, float dt)
        {
            var data = PointerDown(target);
            int frames = Math.Max(1, (int)(seconds / dt));
            for (int i = 0; i < frames; i++)
            {
                data.delta = delta / frames;
                data.position += data.delta;
                if (i == 0) (target as EventSystems.IBeginDragHandler)?.OnBeginDrag(data);
                (target as EventSystems.IDragHandler)?.OnDrag(data);
                Engine.RunFrame(dt);
            }
            data.delta = Vector2.zero;
            (target as EventSystems.IPointerUpHandler)?.OnPointerUp(data);
            (target as EventSystems.IEndDragHandler)?.OnEndDrag(data);
            Engine.RunFrame(dt);
        }

        /// <summary>One pointer goes down on target, stays for the given seconds, and goes up.</summary>
        public static void Hold(MonoBehaviour target, float seconds, float dt)
        {
            var data = PointerDown(target);
            RunSeconds(seconds, dt);
            (target as EventSystems.IPointerUpHandler)?.OnPointerUp(data);
            Engine.RunFrame(dt);
        }

        /// <summary>A pointer goes down on target at the centre of the screen.</summary>
        static EventSystems.PointerEventData PointerDown(MonoBehaviour target)
        {
            var data = new EventSystems.PointerEventData { position = new Vector2(Screen.width / 2f, Screen.height / 2f) };
            data.pressPosition = data.position;
            (target as EventSystems.IPointerDownHandler)?.OnPointerDown(data);
            return data;
        }

        /// <summary>Ends the session as the player does on quit: PlayerPrefs are written.</summary>
        public static void Shutdown() => PlayerPrefs.Save();
    }
}
