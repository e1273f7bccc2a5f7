// Stand-in for UnityEngine.JsonUtility with Unity's rules: the public and [SerializeField] fields
// of [Serializable] types, lists and arrays, no properties or dictionaries, and the
// ISerializationCallbackReceiver calls. The JSON itself is written and read by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                    WriteObject(w, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                // Unity's FromJson rejects types derived from UnityEngine.Object, such as
                // MonoBehaviour or ScriptableObject, with an ArgumentException. This stub has no
                // such check and simply creates the instance through Activator.
                var obj = Activator.CreateInstance(type, true);
                ReadObject(doc.RootElement, obj);
                return obj;
            }
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (var f in Serialization.SerializedFields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type type)
        {
            switch (v)
            {
                case null when type == typeof(string): w.WriteStringValue(""); return;
                case null when type.IsArray || typeof(IList).IsAssignableFrom(type): w.WriteStartArray(); w.WriteEndArray(); return;
                case null when typeof(Object).IsAssignableFrom(type): w.WriteStartObject(); w.WriteNumber("instanceID", 0); w.WriteEndObject(); return;
                // A null field of a serializable class type is written here as an empty object.
                // Unity instead writes a default instance of that class with all of its fields.
                case null: w.WriteStartObject(); w.WriteEndObject(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); return;
                case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
                case IList list:
                    var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    w.WriteStartArray();
                    foreach (var item in list) WriteValue(w, item, element);
                    w.WriteEndArray();
                    return;
            }
            if (type.IsPrimitive) { w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            WriteObject(w, v);
        }

        static void ReadObject(JsonElement e, object obj)
        {
            if (e.ValueKind == JsonValueKind.Object)
                foreach (var f in Serialization.SerializedFields(obj.GetType()))
                    if (e.TryGetProperty(f.Name, out var p)) f.SetValue(obj, ReadValue(p, f.FieldType, f.GetValue(obj)));
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object ReadValue(JsonElement e, Type type, object current)
        {
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : current;
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True;
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive) return Convert.ChangeType(e.GetRawText(), type, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type)) return current;
            if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                if (e.ValueKind == JsonValueKind.Array)
                    foreach (var item in e.EnumerateArray()) items.Add(ReadValue(item, element, element.IsValueType ? Activator.CreateInstance(element) : null));
                if (type.IsArray)
                {
                    var a = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                var l = (IList)Activator.CreateInstance(type);
                foreach (var item in items) l.Add(item);
                return l;
            }
            var obj = current ?? Activator.CreateInstance(type, true);
            ReadObject(e, obj);
            return obj;
        }
    }
}
