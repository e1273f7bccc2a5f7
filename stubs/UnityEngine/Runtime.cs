// Stand-in for the Unity engine's runtime services (UnityEngine): Time, Debug, PlayerPrefs (kept
// in a file under the data folder), Application, Screen, Resources, the yield instructions and
// the attributes that the game's scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Fixed at 0.02 and read-only; Unity's default is also 0.02, but there scripts may set it.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Log("log", message);
        public static void LogError(object message) => EngineHost.Log("error", message);
        public static void LogException(Exception exception) => EngineHost.Log("exception", exception);
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string FilePath => Path.Combine(EngineHost.DataFolder, "PlayerPrefs.json");
        static Store S => store ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();

        internal static void Forget() => store = null;

        public static void DeleteKey(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
        public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => S.floats.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) { DeleteKey(key); S.ints[key] = value; }
        public static void SetFloat(string key, float value) { DeleteKey(key); S.floats[key] = value; }
        public static void SetString(string key, string value) { DeleteKey(key); S.strings[key] = value; }
        public static void Save()
        {
            Directory.CreateDirectory(EngineHost.DataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(S));
        }
    }

    public enum SystemLanguage { English = 10 }

    public static class Application
    {
        public static string persistentDataPath => Dir("persistent");
        public static string temporaryCachePath => Dir("cache");
        public static string dataPath => Dir("app");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        /// <summary>The game runs as on its Android device, whose plugins the Java bridge replaces.</summary>
        public static bool isMobilePlatform => true;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>
        /// Only prints the address, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.Print("OpenURL: " + url);
        static string Dir(string name) { var d = Path.Combine(EngineHost.DataFolder, name); Directory.CreateDirectory(d); return d; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 420f;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// Width and height change at once, while Unity applies a resolution change only when the
        /// current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Reports done at once and unloads nothing, while Unity unloads unreferenced assets and
        /// completes the operation later.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
        /// <summary>The game ships no Resources folder here, so nothing is found.</summary>
        public static Object Load(string path) => null;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        internal object wait;
        internal float resumeAt, resumeAtReal;
        internal int lastFrame;
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;
        public bool isDone
        {
            get => done;
            internal set { done = value; if (value) completed?.Invoke(this); }
        }
        public event Action<AsyncOperation> completed;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Stand-in for Unity's old WWW request. No outside host is contacted: a request is answered
    /// on a background thread by this machine's network state. It fails when no network interface
    /// other than loopback is up, and otherwise succeeds with an empty body. As in Unity, error is
    /// null until the request is done.
    /// </summary>
    public class WWW : IDisposable
    {
        readonly System.Threading.Tasks.Task<string> request;

        public WWW(string url)
        {
            request = System.Threading.Tasks.Task.Run(() => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? null : "Cannot resolve destination host");
        }

        public bool isDone => request.IsCompleted;
        public string error => isDone ? request.Result : null;
        public string text => "";
        /// <summary>Nothing native to release here.</summary>
        public void Dispose() { }
    }
}
