// Stand-in for the Unity engine: PlayerPrefs, kept in memory and saved to one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> store;

        // Env var PLAYERPREFS_FILE, default playerprefs.json in the working folder.
        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string p && p != "" ? p : "playerprefs.json";

        static Dictionary<string, object> Store { get { if (store == null) Load(); return store; } }

        /// <summary>Empties the store; the file is not read again until Load().</summary>
        public static void ResetInMemory() { store = new Dictionary<string, object>(); }

        /// <summary>Reads the file (an absent file gives an empty store).</summary>
        public static void Load()
        {
            store = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            var raw = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
            foreach (var kv in raw ?? new Dictionary<string, object>())
                store[kv.Key] = kv.Value switch { long l => (int)l, double d => (float)d, var v => v?.ToString() ?? "" };
        }

        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Store, Formatting.Indented)); }

        static void Set(string key, object value) { Store[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key, int defaultValue = 0) => Store.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Store.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }
}
