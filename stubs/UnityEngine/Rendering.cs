// Stand-in for the Unity engine's rendering types (UnityEngine). Nothing is drawn: meshes,
// materials and curves keep and compute their data (bounds, normals, property values, curve
// values) so that the game reads what Unity would give it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
        public Vector3 max { get => center + extents; set => SetMinMax(min, value); }
        public void SetMinMax(Vector3 lo, Vector3 hi) { center = (lo + hi) * 0.5f; extents = (hi - lo) * 0.5f; }
        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = Vector3.Min(min, p), hi = Vector3.Max(max, p);
            center = (lo + hi) * 0.5f; extents = (hi - lo) * 0.5f;
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        /// <summary>
        /// Unlike vertices, these arrays are kept and returned as the same instance, so editing a
        /// returned array edits the mesh; Unity returns a new copy on each read.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Bounds bounds { get; set; }
        public int vertexCount => verts.Length;
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Vector3 lo = verts[0], hi = verts[0];
            foreach (var v in verts) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;
        public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }
        /// <summary>As in Unity, reading mesh gives this filter its own copy of a shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (shared == null) { shared = new Mesh(); instanced = true; }
                if (!instanced)
                {
                    // Tangents are not copied, so the instance starts with none, while Unity's
                    // instantiated mesh keeps them.
                    var copy = new Mesh { name = shared.name + " Instance", vertices = shared.vertices, normals = shared.normals, uv = shared.uv, colors = shared.colors, triangles = shared.triangles };
                    copy.bounds = shared.bounds;
                    shared = copy; instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new Dictionary<int, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? "Default"; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var p in source.props) props[p.Key] = p.Value; }

        public void SetColor(string n, Color v) => props[Shader.PropertyToID(n)] = v;
        public void SetColor(int id, Color v) => props[id] = v;
        public Color GetColor(string n) => GetColor(Shader.PropertyToID(n));
        public Color GetColor(int id) => props.TryGetValue(id, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string n, float v) => props[Shader.PropertyToID(n)] = v;
        public void SetVector(string n, Vector4 v) => props[Shader.PropertyToID(n)] = v;
        public void SetFloatArray(string n, float[] values) => props[Shader.PropertyToID(n)] = (float[])values.Clone();
        public void SetTexture(string n, Texture t) => props[Shader.PropertyToID(n)] = t;
    }

    public class Renderer : Component
    {
        Material[] shared = { new Material((Shader)null) };
        bool instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { shared = new[] { value }; instanced = false; } }
        /// <summary>As in Unity, reading material gives this renderer its own material instances.</summary>
        public Material material { get => materials.FirstOrDefault(); set { shared = new[] { value }; instanced = true; } }

        /// <summary>World-space box around the mesh of this object's MeshFilter.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z)));
                return world;
            }
        }
        public Material[] materials
        {
            get
            {
                if (!instanced) { shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray(); instanced = true; }
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Makes a new texture on every call, ignores depthBuffer, and ReleaseTemporary does
        /// nothing, so unlike Unity no temporary texture is pooled or reused.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture { width = width, height = height };
        public static void ReleaseTemporary(RenderTexture temp) { }
        public void DiscardContents() { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both overloads draw nothing and leave dest unchanged, where Unity renders source into
        /// dest, through the material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public class Camera : Behaviour
    {
        public float aspect => (float)Screen.width / Screen.height;
        public static Camera[] allCameras => ((List<object>)Engine.FindObjects(typeof(Camera), false)).Cast<Camera>().Where(c => c.enabled).ToArray();
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    /// <summary>Hermite curve through its keys, clamped outside them, as Unity evaluates it.</summary>
    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// A public field handed out by reference, so changing an element changes the curve at
        /// once, while Unity's keys gives a copy that must be assigned back; an array assigned here
        /// is not re-sorted, though Evaluate assumes ascending times.
        /// </summary>
        public Keyframe[] keys;
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, s), new Keyframe(timeEnd, valueEnd, s, 0));
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (keys[i + 1].time < time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Linear blend between colour keys and between alpha keys.</summary>
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public Color Evaluate(float time)
        {
            var c = Blend(colorKeys.Select(k => (k.time, new Vector4(k.color.r, k.color.g, k.color.b, 0))).ToArray(), time);
            var a = Blend(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), time);
            return new Color(c.x, c.y, c.z, a.x);
        }

        static Vector4 Blend((float t, Vector4 v)[] keys, float time)
        {
            keys = keys.OrderBy(k => k.t).ToArray();
            if (time <= keys[0].t) return keys[0].v;
            for (int i = 0; i + 1 < keys.Length; i++)
                if (time <= keys[i + 1].t)
                {
                    float f = (time - keys[i].t) / Math.Max(1e-6f, keys[i + 1].t - keys[i].t);
                    return keys[i].v + (keys[i + 1].v - keys[i].v) * f;
                }
            return keys[keys.Length - 1].v;
        }
    }

    public class ParticleSystem : Component
    {
        readonly MainData mainData = new MainData();
        readonly ShapeData shapeData = new ShapeData();
        public MainModule main => new MainModule(mainData);
        public ShapeModule shape => new ShapeModule(shapeData);

        class MainData { public float startSpeed = 5f, startSpeedMultiplier = 1f; }
        class ShapeData { public float length = 5f; }

        /// <summary>Writes through to its particle system, as Unity's module structs do.</summary>
        public struct MainModule
        {
            readonly MainData d;
            internal MainModule(object d) { this.d = (MainData)d; }
            public MinMaxCurve startSpeed { get => d.startSpeed; set => d.startSpeed = value.constant; }
            public float startSpeedMultiplier { get => d.startSpeedMultiplier; set => d.startSpeedMultiplier = value; }
        }

        public struct ShapeModule
        {
            readonly ShapeData d;
            internal ShapeModule(object d) { this.d = (ShapeData)d; }
            public float length { get => d.length; set => d.length = value; }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
