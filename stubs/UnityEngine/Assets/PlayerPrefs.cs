// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): a dictionary kept in PlayerPrefs.json under
// Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> sValues;
        static string sFile;

        static Dictionary<string, JsonElement> values
        {
            get
            {
                // Keeps the prefs in a JSON file under persistentDataPath, reread whenever that
                // path changes; Unity keeps them in a platform store, such as the registry on
                // Windows.
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (file != sFile)
                {
                    sFile = file;
                    sValues = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
                }
                return sValues;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out JsonElement v) && v.TryGetInt32(out int i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }

        public static string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, value); }

        static void Set<T>(string key, T value)
        {
            values[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(sFile, JsonSerializer.Serialize(sValues));
        }
    }
}
