// Stand-in for the Unity engine (UnityEngine.JsonUtility, ISerializationCallbackReceiver): reads and writes the
// serialized fields of objects as JSON, as Unity's serializer chooses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
            {
                JsonFields.WriteObject(writer, obj, 0);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            object obj = JsonFields.Empty(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc) JsonFields.ReadInto(objectToOverwrite, doc.RootElement, null);
        }
    }

    /// <summary>The JSON form of the serialized fields.</summary>
    internal static class JsonFields
    {
        const int MaxDepth = 10;

        /// <summary>The fields the core's serializer keeps whose type JSON can hold (not dictionaries, delegates, …).</summary>
        static FieldInfo[] Fields(Type type) { return Serializer.SerializedFields(type).Where(f => IsSerializable(f.FieldType)).ToArray(); }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSingle(t.GetElementType());
            if (IsList(t)) return IsSingle(t.GetGenericArguments()[0]);
            return IsSingle(t);
        }

        static bool IsSingle(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return !t.IsAbstract && !t.IsArray && !IsList(t) && !t.ContainsGenericParameters && t.Assembly != typeof(object).Assembly
                && t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>The value Unity's serializer puts in a field that has none: "", an empty array or list, a new object.</summary>
        internal static object Empty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (typeof(Object).IsAssignableFrom(t)) return null;
            object obj = t.IsValueType ? Activator.CreateInstance(t) : Serializer.New(t);
            if (!t.IsPrimitive && !t.IsEnum) Serializer.FillNulls(obj);
            return obj;
        }

        internal static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (!double.IsFinite(d)) w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
                else if (v is float f) w.WriteNumberValue(f);
                else w.WriteNumberValue(d);
            }
            else if (v is ulong u) w.WriteNumberValue(u);
            else if (t.IsPrimitive || t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            else if (t.IsArray || IsList(t))
            {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IList)v) WriteValue(w, item, ElementType(t), depth);
                w.WriteEndArray();
            }
            else if (depth > MaxDepth) w.WriteNullValue();
            else WriteObject(w, v ?? Empty(t), depth);
        }

        /// <summary>Sets the serialized fields of target that json names; resolve turns a JSON value into a UnityEngine.Object
        /// (null: such fields are left as they are). Components and textures also take public settable properties by name.</summary>
        internal static void ReadInto(object target, JsonElement json, Func<JsonElement, Type, Object> resolve)
        {
            // Top-level JSON that is not an object, such as an array or a bare number, sets no
            // field here and raises no error, though OnAfterDeserialize still runs; Unity's
            // JsonUtility.FromJson throws an ArgumentException because the JSON must represent an
            // object type.
            if (json.ValueKind == JsonValueKind.Object)
            {
                FieldInfo[] fields = Fields(target.GetType());
                foreach (JsonProperty p in json.EnumerateObject())
                {
                    FieldInfo f = Array.Find(fields, x => x.Name == p.Name);
                    if (f != null)
                    {
                        f.SetValue(target, ReadValue(p.Value, f.FieldType, f.GetValue(target), resolve));
                        continue;
                    }
                    // Unity's serializer reads and writes fields only, never properties. Here a
                    // JSON key that names no serialized field can also set a property of the same
                    // name on any Component, MonoBehaviours included, or on any Texture.
                    PropertyInfo prop = target is Component || target is Texture ? target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
                    if (prop != null && prop.CanWrite && prop.CanRead && prop.GetIndexParameters().Length == 0 && IsSerializable(prop.PropertyType))
                    {
                        prop.SetValue(target, ReadValue(p.Value, prop.PropertyType, prop.GetValue(target), resolve));
                    }
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object ReadValue(JsonElement v, Type t, object existing, Func<JsonElement, Type, Object> resolve)
        {
            if (typeof(Object).IsAssignableFrom(t)) return resolve != null ? resolve(v, t) : existing;
            if (v.ValueKind == JsonValueKind.Null) return existing ?? Empty(t);
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive)
            {
                CultureInfo ci = CultureInfo.InvariantCulture;
                if (v.ValueKind == JsonValueKind.String) return Convert.ChangeType(double.Parse(v.GetString(), ci), t, ci);
                return v.TryGetInt64(out long l) ? Convert.ChangeType(l, t, ci) : Convert.ChangeType(v.GetDouble(), t, ci);
            }
            if (t.IsArray || IsList(t))
            {
                Type e = ElementType(t);
                var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                if (v.ValueKind == JsonValueKind.Array) foreach (JsonElement item in v.EnumerateArray()) items.Add(ReadValue(item, e, null, resolve));
                if (!t.IsArray) return items;
                Array array = Array.CreateInstance(e, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            if (v.ValueKind == JsonValueKind.Array && t.IsValueType && t.Namespace == "UnityEngine")
            {
                object boxed = existing ?? Activator.CreateInstance(t);
                System.Reflection.FieldInfo[] fs = Serializer.SerializedFields(t);
                int i = 0;
                foreach (JsonElement item in v.EnumerateArray())
                {
                    if (i < fs.Length) fs[i].SetValue(boxed, ReadValue(item, fs[i].FieldType, null, resolve));
                    i++;
                }
                return boxed;
            }
            object obj = existing ?? Empty(t);
            ReadInto(obj, v, resolve);
            return obj;
        }
    }
}
