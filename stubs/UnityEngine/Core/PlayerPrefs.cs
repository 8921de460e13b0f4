// Stand-in for UnityEngine.PlayerPrefs: keys persist to a JSON file in the persistent data folder on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {
    /// <summary>
    /// PlayerPrefs keeps values in memory and writes them as JSON only when Save is called.
    /// </summary>
    public static class PlayerPrefs {
        static Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// With an empty persistentDataPath, Save and Reload do nothing and values live only in
        /// memory, unlike Unity, which always persists them.
        /// </summary>
        static string FilePath => Application.persistentDataPath.Length == 0 ? null : Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Reload() {
            values = new Dictionary<string, object>();
            var path = FilePath;
            if (path == null || !File.Exists(path)) return;
            var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));
            foreach (var pair in stored) {
                values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : pair.Value;
            }
        }

        public static void Save() {
            var path = FilePath;
            if (path == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(values));
        }

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();

        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }
}
