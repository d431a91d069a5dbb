// Stand-in for the Unity engine (UnityEngine.Resources, TextAsset): loads prefabs, ScriptableObject assets and text
// assets from the Resources folder beside the build, once each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string mText;

        public TextAsset(string text) { mText = text; }

        public string text { get { return mText; } }
    }

    public static class Resources
    {
        static readonly string[] sExtensions = { ".prefab.json", ".asset.json", ".sprite.json", ".txt", ".json", ".csv", ".xml" };
        static readonly Dictionary<string, Object> sLoaded = new Dictionary<string, Object>();

        static string root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string ext in sExtensions)
            {
                Object asset = Match(LoadFile(Path.Combine(root, path) + ext), systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(root, path);
            if (!Directory.Exists(dir)) return new T[0];
            var result = new List<T>();
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Match(LoadFile(file), typeof(T)) is T asset) result.Add(asset);
            }
            return result.ToArray();
        }

        /// <summary>The asset itself if it is of the type asked for, else a prefab's component of that type, else null.</summary>
        internal static Object Match(Object asset, Type type)
        {
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>Placeholder art: a blank sprite of the size the file gives, { "width": w, "height": h, "pixelsPerUnit": p }.</summary>
        static Object BlankSprite(string json, Action<Object> register)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                JsonElement e = doc.RootElement;
                int w = e.GetProperty("width").GetInt32(), h = e.GetProperty("height").GetInt32();
                float ppu = e.TryGetProperty("pixelsPerUnit", out JsonElement p) ? p.GetSingle() : 100f;
                // Unity builds a sprite from the image file, but this stub makes a blank texture
                // of the given size and centres the pivot; the default of 100 pixels per unit
                // matches Unity's Sprite.Create.
                Sprite sprite = Sprite.Create(new Texture2D(w, h, TextureFormat.ARGB32, false, false), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), ppu);
                register(sprite);
                return sprite;
            }
        }

        static Object LoadFile(string file)
        {
            file = Path.GetFullPath(file);
            if (sLoaded.TryGetValue(file, out Object asset) && asset != null) return asset;
            if (!File.Exists(file)) return null;
            string fileName = Path.GetFileName(file);
            string ext = sExtensions.FirstOrDefault(e => fileName.EndsWith(e, StringComparison.OrdinalIgnoreCase));
            if (ext == null) return null;
            string name = fileName.Substring(0, fileName.Length - ext.Length);
            Action<Object> register = o => { o.name = name; sLoaded[file] = o; };
            if (ext == ".prefab.json") return PrefabReader.ReadPrefab(File.ReadAllText(file), register);
            if (ext == ".asset.json") return PrefabReader.ReadAsset(File.ReadAllText(file), register);
            if (ext == ".sprite.json") return BlankSprite(File.ReadAllText(file), register);
            asset = new TextAsset(File.ReadAllText(file));
            register(asset);
            return asset;
        }
    }
}
