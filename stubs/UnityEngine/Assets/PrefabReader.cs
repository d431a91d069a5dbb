// Stand-in for the Unity engine (prefab and ScriptableObject assets): builds them from the JSON files in Resources.
// A prefab, "Path/Name.prefab.json", is one GameObject (the root's name is the file's name; every key is optional):
//   { "name": "Child", "active": true, "layer": 0, "tag": "Untagged",
//     "position": [x, y, z], "rotation": [x, y, z] (local euler angles), "scale": [x, y, z],
//     "components": [ { "type": "Namespace.Class+Nested", "fields": { "fieldName": value, ... } } ],
//     "children": [ { same shape } ] }
// Field values are JsonUtility's (numbers, enums as ints or names, strings, arrays, objects; an engine struct such as
// a Vector2 or Color also as an array [x, y] / [r, g, b, a]); a component or a texture asset also takes
// public settable properties (e.g. "enabled": false). A field of a UnityEngine.Object type takes null,
// { "ref": "Resources/Path" } (another prefab, asset or text asset) or { "local": "Child/Path" } /
// { "local": "Child/Path", "component": "TypeName" } (an object of the same prefab; "" is the root).
// A listed Transform or [RequireComponent] component already there is reused, not added twice.
// A ScriptableObject asset, "Path/Name.asset.json", is { "type": "Namespace.Class", "fields": { ... } }; the same file
// with another asset type (e.g. "UnityEngine.AnimatorOverrideController") makes a plain asset of that type.
// Placeholder art, "Path/Name.sprite.json", is a blank sprite: { "width": w, "height": h, "pixelsPerUnit": p }.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class PrefabReader
    {
        static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

        internal static GameObject ReadPrefab(string json, Action<Object> register)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                var fields = new List<(Component, JsonElement)>();
                GameObject root = Build(doc.RootElement, null, fields);
                register(root);
                foreach ((Component c, JsonElement f) in fields) JsonFields.ReadInto(c, f, (v, t) => Resolve(v, t, root));
                return root;
            }
        }

        internal static Object ReadAsset(string json, Action<Object> register)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                Type type = FindType(doc.RootElement.GetProperty("type").GetString());
                Object asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type);
                register(asset);
                if (doc.RootElement.TryGetProperty("fields", out JsonElement f)) JsonFields.ReadInto(asset, f, (v, t) => Resolve(v, t, null));
                return asset;
            }
        }

        static GameObject Build(JsonElement e, Transform parent, List<(Component, JsonElement)> fields)
        {
            var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject");
            bool active = !e.TryGetProperty("active", out JsonElement a) || a.GetBoolean();
            if (parent == null)
            {
                go.isPrefabAsset = true;
                go.SetActive(false);
                go.prefabActive = active;
            }
            else
            {
                go.transform.SetParent(parent, false);
                go.SetActive(active);
            }
            if (e.TryGetProperty("layer", out JsonElement layer)) go.layer = layer.GetInt32();
            if (e.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
            if (e.TryGetProperty("position", out JsonElement p)) go.transform.localPosition = Vector(p);
            if (e.TryGetProperty("rotation", out JsonElement r)) go.transform.localEulerAngles = Vector(r);
            if (e.TryGetProperty("scale", out JsonElement s)) go.transform.localScale = Vector(s);
            if (e.TryGetProperty("components", out JsonElement components))
            {
                var listed = new List<Component>();
                foreach (JsonElement ce in components.EnumerateArray())
                {
                    string typeName = ce.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null)
                    {
                        Debug.LogWarning("Prefab component type not found: " + typeName);
                        continue;
                    }
                    Component c = go.GetComponents(type).FirstOrDefault(x => x.GetType() == type && !listed.Contains(x)) ?? go.AddComponent(type);
                    listed.Add(c);
                    if (ce.TryGetProperty("fields", out JsonElement f)) fields.Add((c, f));
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray()) Build(child, go.transform, fields);
            }
            return go;
        }

        static Vector3 Vector(JsonElement e)
        {
            float[] v = e.EnumerateArray().Select(x => x.GetSingle()).ToArray();
            return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
        }

        static Object Resolve(JsonElement v, Type type, GameObject root)
        {
            if (v.ValueKind != JsonValueKind.Object) return null;
            if (v.TryGetProperty("ref", out JsonElement path)) return Resources.Load(path.GetString(), type);
            if (root == null || !v.TryGetProperty("local", out JsonElement local)) return null;
            Transform t = local.GetString() == "" ? root.transform : root.transform.Find(local.GetString());
            if (t == null) return null;
            if (!v.TryGetProperty("component", out JsonElement c)) return Resources.Match(t.gameObject, type);
            string name = c.GetString();
            return Resources.Match(t.gameObject.GetComponents(typeof(Component)).FirstOrDefault(x => x.GetType().Name == name || x.GetType().FullName == name), type);
        }

        internal static Type FindType(string name)
        {
            lock (sTypes)
            {
                if (sTypes.TryGetValue(name, out Type type)) return type;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(name);
                    if (type != null) return sTypes[name] = type;
                }
                return null;
            }
        }
    }
}
