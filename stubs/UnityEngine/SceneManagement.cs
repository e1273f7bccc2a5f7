// Stand-in for UnityEngine.SceneManagement: scenes are built by the builders that the host
// registers by name (EngineHost.RegisterScene); loads and unloads happen on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;
        /// <summary>
        /// A scene with no data gives an empty array here, unlike Unity, which throws an
        /// ArgumentException for an invalid scene.
        /// </summary>
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Where(g => Object.Alive(g)).ToArray();
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void Reset() { sceneLoaded = null; sceneUnloaded = null; builders.Clear(); }

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.activeScene = scene.data;
            return true;
        }

        public static Scene GetSceneByName(string name) => new Scene(Engine.scenes.FirstOrDefault(s => s.name == name));

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!builders.TryGetValue(sceneName, out var builder))
                throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            Engine.sceneOps.Enqueue(() =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (var s in Engine.scenes.ToList()) UnloadNow(s);
                var data = Engine.Build(sceneName, builder);
                if (mode == LoadSceneMode.Single) Engine.activeScene = data;
                sceneLoaded?.Invoke(new Scene(data), mode);
            });
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) throw new ArgumentException("Scene to unload is invalid");
            var op = new AsyncOperation();
            Engine.sceneOps.Enqueue(() =>
            {
                if (scene.data.loaded) UnloadNow(scene.data);
                op.isDone = true;
            });
            return op;
        }

        static void UnloadNow(SceneData data)
        {
            Engine.Unload(data);
            sceneUnloaded?.Invoke(new Scene(data));
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null || !scene.isLoaded) throw new ArgumentException("Only root GameObjects can be moved to a loaded scene");
            go.sceneData?.roots.Remove(go);
            go.sceneData = scene.data;
            scene.data.roots.Add(go);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
