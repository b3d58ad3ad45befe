// Stand-in for UnityEngine.PlayerPrefs: string settings kept in PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file;   // the file the values were read from (and are written back to)
        static bool dirty;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) { Values[key] = value; dirty = true; }
        public static void DeleteAll() { Values.Clear(); dirty = true; }

        public static void Save()
        {
            var v = Values;
            File.WriteAllText(file, JsonSerializer.Serialize(v));
            dirty = false;
        }

        // As the engine does when the app pauses or ends: write what changed.
        internal static void Flush() { if (dirty && values != null) Save(); }

        // The next access re-reads the file (a new start of the app).
        internal static void Reset() { Flush(); values = null; file = null; }
    }
}
