// How the host stands in for the Unity editor's serialized references: a component's empty
// reference fields get the object that a scene file would hold there, found or made by the rules
// below. Values that the scenes set are applied by the scene builders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public class Wiring
    {
        /// <summary>Types of which a scene holds one object that every reference shares.</summary>
        readonly HashSet<Type> shared;
        readonly Dictionary<Type, Component> sharedObjects = new Dictionary<Type, Component>();
        readonly Func<Type, string, Component> prefabFor;

        /// <summary>Whether new objects carry a blank mesh, as the objects of a 3D scene do.</summary>
        readonly bool withMesh;

        public Wiring(IEnumerable<Type> shared, Func<Type, string, Component> prefabFor = null, bool withMesh = false)
        {
            this.withMesh = withMesh;
            this.shared = new HashSet<Type>(shared);
            this.prefabFor = prefabFor;
        }

        public static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                        yield return f;
        }

        /// <summary>Types that a scene keeps on the object that refers to them.</summary>
        static readonly HashSet<Type> SameObject = new HashSet<Type> { typeof(CoordinatesAnchor.CoordsTr), typeof(MeshFilter), typeof(MeshRenderer), typeof(CanvasGroup), typeof(RectTransform) };

        public T Shared<T>() where T : Component => (T)Shared(typeof(T));

        Component Shared(Type type)
        {
            if (!sharedObjects.TryGetValue(type, out var c))
            {
                c = new GameObject(type.Name).AddComponent(type);
                sharedObjects[type] = c;
                Wire(c, false);
            }
            return c;
        }

        /// <summary>Adds a component on a new child (or root) object and wires it.</summary>
        public T Add<T>(string name, Transform parent = null, bool inPrefab = false) where T : Component => (T)Add(typeof(T), name, parent, inPrefab);

        public Component Add(Type type, string name, Transform parent, bool inPrefab)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            if (withMesh && !typeof(Renderer).IsAssignableFrom(type))
            {
                go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>();
            }
            var c = go.AddComponent(type);
            Wire(c, inPrefab);
            return c;
        }

        /// <summary>
        /// Fills the empty reference fields: the component on the same object or a parent, the
        /// scene's shared object (left empty in a prefab, as prefabs can't point into scenes), a
        /// prefab for a field named as one, else a new child object.
        /// </summary>
        public void Wire(Component c, bool inPrefab)
        {
            foreach (var f in Fields(c.GetType()))
            {
                var t = f.FieldType;
                if (t == typeof(GameObject) || t == typeof(Transform))
                {
                    if ((UnityEngine.Object)f.GetValue(c) == null)
                    {
                        var child = new GameObject(f.Name);
                        child.transform.SetParent(c.transform, false);
                        f.SetValue(c, t == typeof(GameObject) ? (object)child : child.transform);
                    }
                    continue;
                }
                if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t == typeof(MonoBehaviour) || (UnityEngine.Object)f.GetValue(c) != null) continue;
                var found = FindInParents(c, t);
                if (found == null && SameObject.Contains(t)) found = c.gameObject.AddComponent(t);
                if (found != null) { f.SetValue(c, found); continue; }
                if (shared.Contains(t)) { if (!inPrefab) f.SetValue(c, Shared(t)); continue; }
                if (f.Name.ToLowerInvariant().Contains("prefab") && prefabFor != null) { f.SetValue(c, prefabFor(t, f.Name)); continue; }
                f.SetValue(c, Add(t, f.Name, c.transform, inPrefab));
            }
        }

        static Component FindInParents(Component c, Type t)
        {
            for (var tr = c.transform; tr != null; tr = tr.parent)
            {
                var found = tr.gameObject.GetComponent(t);
                if (found != null) return found;
            }
            return null;
        }

        public static void Set(object target, string field, object value)
        {
            var f = Fields(target.GetType()).FirstOrDefault(x => x.Name == field) ?? throw new MissingFieldException(target.GetType().Name, field);
            f.SetValue(target, value);
        }

        /// <summary>A button named name under parent whose OnClick calls target's method, as a scene file's entry does.</summary>
        public static Button Button(Transform parent, string name, UnityEngine.Object target, string method, string label = null, string argument = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var button = go.AddComponent<Button>();
            EngineHost.AddPersistentListener(button.onClick, target, method, argument);
            go.AddComponent<Text>().text = label ?? name;
            return button;
        }

        /// <summary>An EventTrigger named name under parent whose entries call target's methods, as a scene file's entries do.</summary>
        public static EventTrigger Trigger(Transform parent, string name, UnityEngine.Object target, params (EventTriggerType id, string method, string argument)[] entries)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var trigger = go.AddComponent<EventTrigger>();
            foreach (var (id, method, argument) in entries)
            {
                var entry = new EventTrigger.Entry { eventID = id };
                EngineHost.AddPersistentListener(entry.callback, target, method, argument);
                trigger.triggers.Add(entry);
            }
            return trigger;
        }
    }
}
