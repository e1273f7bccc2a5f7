// Stand-in for the Unity engine's object model (UnityEngine): Object, GameObject, Component,
// Behaviour, MonoBehaviour and Transform. Lifecycle messages, coroutines, Instantiate and Destroy
// follow the rules in DESIGN.md; the frame loop itself lives in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space { World, Self }
    public enum HideFlags { HideAndDontSave = 61 }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = !Alive(a), bn = !Alive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && !Alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original);

        public static Object FindObjectOfType(Type type) => Engine.FindObjects(type, true) as Object;
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => ((List<object>)Engine.FindObjects(typeof(T), false)).ConvertAll(o => (T)o).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly Transform tr;
        internal bool activeSelfValue = true;
        internal bool isPrefabRoot;
        internal SceneData sceneData;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = new Transform();
            tr.go = this;
            this.components.Add(tr);
            Engine.OnGameObjectCreated(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (tr.parentTr == null || tr.parentTr.go.activeInHierarchy);
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        internal bool IsPrefab => tr.root.go.isPrefabRoot;
        public Scene scene => new Scene(IsPrefab ? null : tr.root.go.sceneData);

        public void SetActive(bool value) => Engine.SetActive(this, value);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (Alive(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(tr, includeInactive, l);
            return l.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> l)
        {
            if (!includeInactive && !t.go.activeInHierarchy) return;
            foreach (var c in t.go.components) if (Alive(c) && c is T x) l.Add(x);
            foreach (var child in t.children) Collect(child, includeInactive, l);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parentTr)
                if (t.go.activeInHierarchy)
                    foreach (var c in t.go.components) if (Alive(c) && c is T x) return x;
            return default;
        }

        public static GameObject Find(string name)
        {
            foreach (var o in (List<object>)Engine.FindObjects(typeof(Transform), false))
                if (((Transform)o).name == name) return ((Transform)o).go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled { get => enabledValue; set => Engine.SetEnabled(this, value); }
        public bool isActiveAndEnabled => enabledValue && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;
        internal int createdFrame;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTr;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = Quaternion.Normalize(value); }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTr == null ? localPos : parentTr.TransformPoint(localPos);
            set => localPos = parentTr == null ? value : parentTr.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTr == null ? localRot : parentTr.rotation * localRot;
            set => localRotation = parentTr == null ? value : Quaternion.Inverse(parentTr.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentTr == null ? localScl : Vector3.Scale(parentTr.lossyScale, localScl);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTr == null ? local : parentTr.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentTr == null ? p : parentTr.InverseTransformPoint(p);
            return InvScale(Quaternion.Inverse(localRot) * (local - localPos), localScl);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v)
        {
            var local = localRot * Vector3.Scale(localScl, v);
            return parentTr == null ? local : parentTr.TransformVector(local);
        }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            var local = parentTr == null ? v : parentTr.InverseTransformVector(v);
            return InvScale(Quaternion.Inverse(localRot) * local, localScl);
        }
        static Vector3 InvScale(Vector3 v, Vector3 s) =>
            new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

        public void Rotate(Vector3 euler, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get => parentTr; set => SetParent(value, true); }
        public Transform root => parentTr == null ? this : parentTr.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p, bool worldPositionStays) => Engine.SetParent(this, p, worldPositionStays);


        /// <summary>
        /// Enumerates a copy of the child list taken when the loop starts, so reparenting children
        /// inside a foreach still visits each of them; in Unity the loop walks the live child list
        /// and skips children that are moved out while it runs.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }
}
