// Stand-in for the Unity player's core loop (UnityEngine): lifecycle messages, the frame order,
// coroutines, Instantiate's hierarchy copy, deferred Destroy and scene loading. Internal: the game
// sees it through Object, GameObject, MonoBehaviour and SceneManager; the host through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<Component> all = new List<Component>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static readonly Queue<Action> sceneOps = new Queue<Action>();
        /// <summary>Work that the plugins' background threads hand back to the main thread, run at the start of each frame.</summary>
        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
        internal static void Post(Action action) => posted.Enqueue(action);
        /// <summary>Background operations (requests, programs) still running; their results come back through Post.</summary>
        internal static int pending;
        internal static void BeginBackground() => System.Threading.Interlocked.Increment(ref pending);
        internal static void EndBackground(Action result) { posted.Enqueue(result); System.Threading.Interlocked.Decrement(ref pending); }
        internal static SceneData activeScene, buildingScene;
        internal static int suspend, prefabMode;
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static void Reset()
        {
            all.Clear(); behaviours.Clear(); pendingAwake.Clear(); coroutines.Clear(); destroys.Clear();
            scenes.Clear(); sceneOps.Clear();
            while (posted.TryDequeue(out _)) { }
            activeScene = buildingScene = null;
            suspend = prefabMode = 0;
        }

        // ---- messages ----
        internal static void Send(Component c, string message)
        {
            var type = c.GetType();
            if (!messageCache.TryGetValue((type, message), out var m))
            {
                for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messageCache[(type, message)] = m;
            }
            if (m == null) return;
            try
            {
                var r = m.Invoke(c, null);
                if (r is IEnumerator e && message == "Start") Engine.StartCoroutine((MonoBehaviour)c, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        // ---- creation ----
        internal static void OnGameObjectCreated(GameObject go)
        {
            if (prefabMode > 0) { go.isPrefabRoot = true; return; }
            all.Add(go.tr);
            var scene = buildingScene ?? activeScene;
            go.sceneData = scene;
            scene?.roots.Add(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            Serialization.FillDefaults(c);
            go.components.Add(c);
            Register(c);
            return c;
        }

        static void Register(Component c)
        {
            if (c.go.IsPrefab) return;
            all.Add(c);
            if (c is MonoBehaviour mb) mb.createdFrame = Time.frameCount;
            if (suspend > 0) pendingAwake.Add(c);
            else Wake(c);
        }

        static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || !Object.Alive(mb) || mb.awoken || !mb.go.activeInHierarchy) return;
            mb.awoken = true;
            behaviours.Add(mb);
            Send(mb, "Awake");
            if (mb.enabledValue && Object.Alive(mb) && mb.go.activeInHierarchy && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Suspend() => suspend++;
        internal static void Resume()
        {
            if (--suspend > 0) return;
            var list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var c in list) Wake(c);
        }

        // ---- activation ----
        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfValue == value) return;
            bool before = go.activeInHierarchy;
            go.activeSelfValue = value;
            if (before != go.activeInHierarchy) ActivationChanged(go.tr, before);
        }

        internal static void ActivationChanged(Transform root, bool wasActive)
        {
            if (root.go.IsPrefab) return;
            foreach (var t in Subtree(root))
            {
                if (!wasActive && !t.go.activeInHierarchy) continue;
                foreach (var c in t.go.components.ToList())
                {
                    if (!(c is MonoBehaviour mb) || !Object.Alive(mb)) continue;
                    if (!wasActive)
                    {
                        if (!mb.awoken) { if (suspend > 0) { if (!pendingAwake.Contains(mb)) pendingAwake.Add(mb); } else Wake(mb); }
                        else if (mb.enabledValue && !mb.onEnableCalled) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
                    }
                    else if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                }
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledValue == value) return;
            b.enabledValue = value;
            if (!(b is MonoBehaviour mb) || !mb.go.activeInHierarchy || b.go.IsPrefab) return;
            if (!mb.awoken) { if (value && suspend == 0) Wake(mb); return; }
            if (value && !mb.onEnableCalled) { mb.onEnableCalled = true; Send(mb, "OnEnable"); }
            else if (!value && mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
        }

        internal static IEnumerable<Transform> Subtree(Transform t)
        {
            yield return t;
            foreach (var c in t.children.ToList())
                foreach (var d in Subtree(c)) yield return d;
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
        {
            if (t.parentTr == p) return;
            Vector3 pos = t.position, scale = t.lossyScale;
            Quaternion rot = t.rotation;
            bool wasActive = t.go.activeInHierarchy;
            var oldRoot = t.root.go;
            if (t.parentTr != null) t.parentTr.children.Remove(t);
            else oldRoot.sceneData?.roots.Remove(t.go);
            t.parentTr = p;
            if (p != null) { p.children.Add(t); t.go.sceneData = null; }
            else
            {
                t.go.sceneData = oldRoot.sceneData;
                t.go.isPrefabRoot = oldRoot.isPrefabRoot;
                t.go.sceneData?.roots.Add(t.go);
            }
            if (worldPositionStays)
            {
                t.position = pos;
                t.rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                t.localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            if (wasActive != t.go.activeInHierarchy) ActivationChanged(t, wasActive);
        }

        // ---- find ----
        internal static object FindObjects(Type type, bool first)
        {
            var result = new List<object>();
            foreach (var c in all.ToList())
            {
                if (!Object.Alive(c) || !c.go.activeInHierarchy || c.go.IsPrefab) continue;
                object o = type == typeof(GameObject) ? c is Transform ? c.go : null : c;
                if (o != null && type.IsInstanceOfType(o))
                {
                    if (first) return o;
                    result.Add(o);
                }
            }
            return first ? null : result;
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (Object.Alive(obj)) destroys.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                var subtree = Subtree(go.tr).ToList();
                foreach (var t in subtree)
                    foreach (var c in t.go.components.ToList()) Finish(c);
                foreach (var t in subtree) t.go.destroyed = true;
                if (go.tr.parentTr != null) go.tr.parentTr.children.Remove(go.tr);
                else go.sceneData?.roots.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                Finish(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Finish(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnableCalled) { mb.onEnableCalled = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            all.Remove(c);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            co.wait = null; co.resumeAt = co.resumeAtReal = 0; co.endOfFrame = false;
            while (true)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: co.resumeAt = Time.time + w.seconds; return;
                    case WaitForSecondsRealtime w: co.resumeAtReal = Time.unscaledTime + w.waitTime; return;
                    case WaitForEndOfFrame _: co.endOfFrame = true; return;
                    case Coroutine c: co.wait = c; return;
                    case AsyncOperation op: co.wait = op; return;
                    case IEnumerator e: co.stack.Push(e); continue;
                    default: return;
                }
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            if (co.endOfFrame != endOfFrame) return false;
            if (endOfFrame) return true;
            if (co.lastFrame == Time.frameCount) return false;
            if (co.wait is Coroutine c) return c.done;
            if (co.wait is AsyncOperation op) return op.isDone;
            if (co.resumeAtReal > 0) return Time.unscaledTime >= co.resumeAtReal;
            return Time.time >= co.resumeAt;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (!co.done && (!Object.Alive(co.owner) || !co.owner.go.activeInHierarchy)) co.done = true;
                if (!co.done && Ready(co, endOfFrame)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- frame ----
        internal static void RunFrame(float dt)
        {
            Time.Advance(dt);
            while (posted.TryDequeue(out var action)) action();
            while (sceneOps.Count > 0) sceneOps.Dequeue()();
            foreach (var mb in behaviours.ToList())
            {
                if (Object.Alive(mb) && !mb.started && mb.createdFrame < Time.frameCount && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            // One physics step per frame: FixedUpdate, then the bodies move.
            foreach (var mb in behaviours.ToList())
                if (Object.Alive(mb) && mb.started && mb.isActiveAndEnabled) Send(mb, "FixedUpdate");
            // Bodies advance by Time.fixedDeltaTime exactly once per frame, whatever dt was. Unity
            // runs as many fixed steps as the elapsed time needs, which can be none.
            foreach (Rigidbody body in (List<object>)FindObjects(typeof(Rigidbody), false)) body.Step(Time.fixedDeltaTime);
            foreach (var mb in behaviours.ToList())
                if (Object.Alive(mb) && mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            RunCoroutines(false);
            foreach (var mb in behaviours.ToList())
                if (Object.Alive(mb) && mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            RunCoroutines(true);
            var due = destroys.Where(d => d.time <= Time.time).ToList();
            destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<Object, Object>();
            Suspend();
            try
            {
                var copy = CopyTree(srcGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component src && !(src is Transform))
                        Serialization.CopyFields(src, (Component)pair.Value, map);
                copy.name = srcGo.name + "(Clone)";
                return map[original];
            }
            finally { Resume(); }
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            dst.activeSelfValue = src.activeSelfValue;
            map[src] = dst;
            map[src.tr] = dst.tr;
            dst.tr.localPosition = src.tr.localPosition;
            dst.tr.localRotation = src.tr.localRotation;
            dst.tr.localScale = src.tr.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform || !Object.Alive(c)) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.go = dst;
                if (c is Behaviour b) ((Behaviour)nc).enabledValue = b.enabledValue;
                dst.components.Add(nc);
                map[c] = nc;
            }
            foreach (var c in dst.components) if (!(c is Transform)) Register(c);
            foreach (var child in src.tr.children)
            {
                var cc = CopyTree(child.go, map);
                cc.tr.SetParent(dst.tr, false);
            }
            return dst;
        }

        // ---- scenes ----
        internal static SceneData Build(string name, Action<Scene> builder)
        {
            var data = new SceneData { name = name, loaded = true };
            scenes.Add(data);
            if (activeScene == null) activeScene = data;
            var prev = buildingScene;
            buildingScene = data;
            Suspend();
            try { builder(new Scene(data)); }
            finally { buildingScene = prev; Resume(); }
            return data;
        }

        internal static void Unload(SceneData data)
        {
            foreach (var go in data.roots.ToList()) DestroyNow(go);
            data.loaded = false;
            scenes.Remove(data);
            if (activeScene == data) activeScene = scenes.FirstOrDefault();
        }
    }

    internal class SceneData
    {
        internal string name;
        internal bool loaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    internal static class Serialization
    {
        /// <summary>
        /// The fields that Unity keeps: public or [SerializeField] ones of serializable types; for the
        /// engine's own types (this stand-in), all their state, as Unity serializes its built-in components.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Object).Assembly) && IsSerializable(f.FieldType))
                        yield return f;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            return IsElement(t);
        }

        static bool IsElement(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(t)
                && (!t.IsGenericType || t.Namespace == "UnityEngine" || !t.FullName.StartsWith("System.")));

        static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray
            && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        /// <summary>Unity creates serialized strings, [Serializable] class fields, arrays and lists that are null.</summary>
        internal static void FillDefaults(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                var v = f.GetValue(o);
                if (v == null) f.SetValue(o, DefaultFor(f.FieldType, depth));
                else if (IsPlainClass(f.FieldType)) FillDefaults(v, depth + 1);
            }
        }

        /// <summary>What Unity puts in a serialized field that holds nothing: "", an empty array, a new [Serializable] object.</summary>
        static object DefaultFor(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (typeof(Object).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null) return null;
            var fresh = Activator.CreateInstance(type);
            if (IsPlainClass(type)) FillDefaults(fresh, depth + 1);
            return fresh;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
        }

        static object CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return DefaultFor(type, depth);
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(type.GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), type.GetElementType(), map, depth), i);
                    return na;
                case IList l when type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(type);
                    foreach (var e in l) nl.Add(CopyValue(e, type.GetGenericArguments()[0], map, depth));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 7) return v;
            // The copy takes the value's runtime type, so a subclass instance stays a subclass.
            // Unity's serializer uses the field's declared type for [Serializable] classes, so the
            // subclass data is lost there.
            var copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
