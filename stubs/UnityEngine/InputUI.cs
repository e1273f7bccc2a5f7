// Stand-in for the Unity engine's input, UI and audio-source types (UnityEngine, UnityEngine.UI,
// UnityEngine.EventSystems, UnityEngine.Events). Input comes from the host through EngineHost;
// UI objects keep their texts, colours and events and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27, LeftArrow = 276, RightArrow = 275 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
        public static Vector3 acceleration { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => pressedThisFrame.Contains(key);
        /// <summary>
        /// Only the Horizontal axis exists in this stub. It reads 1 for the right arrow and -1 for
        /// the left arrow, held through EngineHost, so holding both gives 0. Any other axis name
        /// gives 0, whereas Unity throws an ArgumentException for an axis that is not set up in the
        /// Input Manager.
        /// </summary>
        public static float GetAxisRaw(string axisName) =>
            axisName == "Horizontal" ? (held.Contains(KeyCode.RightArrow) ? 1f : 0f) - (held.Contains(KeyCode.LeftArrow) ? 1f : 0f) : 0f;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a PNG of the (blank) frame, under persistentDataPath for a relative name, as the device does.</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            // Unity captures the rendered frame at the end of the frame. This stub writes the file
            // at once, as a grey image the size of the screen times superSize, where a superSize
            // below 1 counts as 1.
            var path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Application.persistentDataPath, filename);
            System.IO.File.WriteAllBytes(path, Png.Blank(Screen.width * Math.Max(1, superSize), Screen.height * Math.Max(1, superSize)));
        }
    }

    /// <summary>A blank PNG of the given size (grey, uncompressed deflate blocks).</summary>
    static class Png
    {
        internal static byte[] Blank(int w, int h)
        {
            var raw = new System.IO.MemoryStream();
            var row = new byte[1 + w * 3];
            for (int i = 1; i < row.Length; i++) row[i] = 0x80;
            for (int y = 0; y < h; y++) raw.Write(row, 0, row.Length);
            var ms = new System.IO.MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new System.IO.MemoryStream();
            WriteInt(ihdr, w); WriteInt(ihdr, h); ihdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            Chunk(ms, "IHDR", ihdr.ToArray());
            var z = new System.IO.MemoryStream();
            using (var zl = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zl);
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }
        static void WriteInt(System.IO.Stream s, int v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(System.IO.Stream s, string type, byte[] data)
        {
            WriteInt(s, data.Length);
            var td = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(td, 0);
            data.CopyTo(td, 4);
            s.Write(td, 0, td.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1; }
            WriteInt(s, (int)~crc);
        }
    }

    [Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
    }

    public class RectTransform : Component
    {
        public enum Axis { Horizontal }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// Unity derives rect from the anchors and pivot. This stub centres it on the pivot and
        /// uses sizeDelta alone, so the default 100 by 100 size gives x and y of -50.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        /// <summary>Only the horizontal axis is used, so it sets the width.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = new Vector2(size, sizeDelta.y);
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>Keeps the triggers set on it; no animation runs.</summary>
    public class Animator : Behaviour
    {
        readonly HashSet<string> triggers = new HashSet<string>();
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public partial class Sprite : Object { }

    public class AudioSource : Behaviour
    {
        public bool mute { get; set; }
    }
}

namespace UnityEngine.Events
{
    /// <summary>A listener set in a scene file: copied with its object, its target mapped to the copy.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        /// <summary>The argument that the scene file gives the call, if any (empty for none, as a copy holds it); else the event's own.</summary>
        public string argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Calls the scene's listeners, each with the event's argument where its method takes one.</summary>
        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                var given = !string.IsNullOrEmpty(call.argument) ? new object[] { call.argument } : args;
                var method = call.target.GetType().GetMethods().First(m => m.Name == call.methodName && m.GetParameters().Length <= given.Length);
                var parameters = method.GetParameters();
                method.Invoke(call.target, given.Take(parameters.Length).Select((a, i) =>
                    a is string text && parameters[i].ParameterType != typeof(string) ? Convert.ChangeType(text, parameters[i].ParameterType, System.Globalization.CultureInfo.InvariantCulture) : a).ToArray());
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { InvokePersistent(new object[0]); foreach (var l in listeners.ToArray()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { InvokePersistent(new object[] { arg }); foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    /// <summary>A text field: setting text to a new value fires onValueChanged, as typing does.</summary>
    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>Fired when typing ends (the keyboard's Done); EngineHost.Submit stands in for the player.</summary>
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == (value ?? "")) return;
                m_Text = value ?? "";
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }

    /// <summary>A check box: setting isOn to a new value fires onValueChanged, as a tap does.</summary>
    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>A drop-down list: setting value to a new index shows that option in the caption and fires onValueChanged.</summary>
    public class Dropdown : Selectable
    {
        [Serializable] public class OptionData { public string text; public OptionData(string text) { this.text = text; } }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] Text m_CaptionText;
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public Text captionText { get => m_CaptionText; set => m_CaptionText = value; }
        public int value
        {
            get => m_Value;
            set
            {
                // This stub clamps before comparing and refreshes the caption even when the index
                // is unchanged. With no options, the value becomes 0 and the event fires if the
                // value was not already 0, whereas Unity returns without any change when the
                // options list is empty.
                value = Math.Max(0, Math.Min(value, m_Options.Count - 1));
                if (m_CaptionText != null && m_Options.Count > 0) m_CaptionText.text = m_Options[value].text;
                if (m_Value == value) return;
                m_Value = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : Behaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        float position = 1f;
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>
        /// Unity derives this value from the content's position inside the viewport. This stub only
        /// stores it, starting at 1 with no clamping, and on a change fires onValueChanged with x
        /// always 0 instead of the horizontal position.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get => position;
            set
            {
                if (position == value) return;
                position = value;
                m_OnValueChanged.Invoke(new Vector2(0, value));
            }
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public enum EventTriggerType { PointerDown = 2, PointerUp = 3, Drag = 5 }

    /// <summary>Relays the pointer and drag events that it receives to the entries of their type.</summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }
        [SerializeField] List<Entry> m_Delegates = new List<Entry>();
        public List<Entry> triggers { get => m_Delegates; set => m_Delegates = value; }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in m_Delegates.Where(e => e.eventID == id).ToList()) entry.callback.Invoke(eventData);
        }
        public void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
    }
}
