// Stand-in for the Unity engine: the serializer's rules (which fields are serialized), its filling of null
// serialized fields, and Instantiate's copy of a hierarchy with references inside it pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly sEngine = typeof(Object).Assembly;

        /// <summary>The fields Unity serializes on a type: public or [SerializeField], not static, const, readonly or [NonSerialized].
        /// On the stand-ins' own components every field but the engine's bookkeeping is kept.</summary>
        public static FieldInfo[] SerializedFields(Type type)
        {
            lock (sFields)
            {
                if (sFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject)) break;
                    bool engine = t.Assembly == sEngine;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (engine || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && CanSerialize(f.FieldType, 0))) list.Add(f);
                    }
                }
                fields = list.ToArray();
                sFields[type] = fields;
                return fields;
            }
        }

        /// <summary>The field types Unity serializes: primitives, enums, strings, objects, the engine's structs,
        /// [Serializable] classes and structs, and arrays and lists of those (not of arrays or lists).</summary>
        static bool CanSerialize(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return depth == 0 && t.GetArrayRank() == 1 && CanSerialize(t.GetElementType(), 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return depth == 0 && CanSerialize(t.GetGenericArguments()[0], 1);
            if (t.IsInterface || t.IsAbstract && !typeof(Events.UnityEventBase).IsAssignableFrom(t) || t == typeof(object)) return false;
            return t.Assembly == sEngine || t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
                && (t.IsDefined(typeof(SerializableAttribute), false) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)));
        }

        internal static object New(Type t)
        {
            ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Gives each null serialized field of a serializable type a value, as Unity's serializer does.</summary>
        public static void FillNulls(object target) { FillNulls(target, 0); }

        static void FillNulls(object target, int depth)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsSerializableClass(t)) value = New(t);
                    else continue;
                    f.SetValue(target, value);
                }
                if (value != null && !t.IsValueType && IsSerializableClass(t) && !(value is IList)) FillNulls(value, depth + 1);
            }
        }

        internal static object Copy(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false) && depth <= 10)
            {
                // A boxed copy already: its Object fields are pointed into the clone like a class's.
                CopyFields(value, value, map, depth + 1);
                return value;
            }
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return value;
            if (depth > 10) return null;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(Copy(item, t.GetGenericArguments()[0], map, depth + 1));
                return list;
            }
            if (IsSerializableClass(t))
            {
                object copy = New(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return t.Assembly == sEngine ? value : Skip;
        }

        internal static readonly object Skip = new object();

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object v = Copy(f.GetValue(from), f.FieldType, map, depth);
                if (v != Skip) f.SetValue(to, v);
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component comp)
            {
                GameObject go = (GameObject)Clone(comp.gameObject, parent, worldPositionStays, position, rotation, comp, out Component result);
                return result;
            }
            if (original is GameObject g) return Clone(g, parent, worldPositionStays, position, rotation, null, out _);
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)ScriptableObject.CreateInstance(so.GetType());
                Serializer.CopyFields(so, copy, null, 0);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            // Any other Object is copied member by member here, so its reference fields are shared
            // with the original, and it gets a new instance id. Unity instead makes such copies
            // inside the engine.
            Object clone = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            clone.NewIdentity();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        static GameObject Clone(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, Component wanted, out Component result)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject root = Build(original, map, pairs);
            foreach (var pair in pairs)
            {
                if (pair.from is Transform ft)
                {
                    var tt = (Transform)pair.to;
                    tt.localPosition = ft.localPosition;
                    tt.localRotation = ft.localRotation;
                    tt.localScale = ft.localScale;
                }
                Serializer.CopyFields(pair.from, pair.to, map, 0);
                if (pair.from is Behaviour fb) ((Behaviour)pair.to).SetEnabledSilently(fb.enabled);
                Serializer.FillNulls(pair.to);
            }
            root.name = original.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
                if (worldPositionStays && position == null)
                {
                    root.transform.position = original.transform.position;
                    root.transform.rotation = original.transform.rotation;
                }
            }
            else if (original.transform.parent != null && position == null)
            {
                root.transform.position = original.transform.position;
                root.transform.rotation = original.transform.rotation;
            }
            if (position != null) root.transform.position = position.Value;
            if (rotation != null) root.transform.rotation = rotation.Value;
            root.SetActive(original.isPrefabAsset ? original.prefabActive : original.activeSelf);
            result = wanted == null ? null : (Component)map[wanted];
            return root;
        }

        static GameObject Build(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(original.name);
            go.SetActive(false);
            go.layer = original.layer;
            go.tag = original.tag;
            go.isStatic = original.isStatic;
            map[original] = go;
            foreach (Component c in original.mComponents)
            {
                if (c.mDestroyed) continue;
                Component copy;
                if (c is Transform)
                {
                    if (c.GetType() != typeof(Transform)) go.AddComponent(c.GetType());
                    copy = go.transform;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.AddClonedComponent(copy);
                }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in original.transform.mChildren)
            {
                GameObject childCopy = Build(child.gameObject, map, pairs);
                childCopy.transform.SetParent(go.transform, false);
                if (child.gameObject.activeSelf) childCopy.SetActive(true);
            }
            return go;
        }
    }

    public partial class Object
    {
        internal void NewIdentity() { mInstanceID = sNextID++; mDestroyed = false; }
    }

    public partial class Behaviour
    {
        internal void SetEnabledSilently(bool value) { mEnabledField = value; }
    }
}
