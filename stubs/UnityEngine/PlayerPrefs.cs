// Stand-in for UnityEngine's PlayerPrefs: kept in PlayerPrefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Separate maps per type let one key hold an int, a float and a string at once; in Unity,
        /// setting a key replaces its value of any type.
        /// </summary>
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store _store;
        private static string _path;

        /// <summary>
        /// Loaded on first use from the persistent data folder of that moment.
        /// </summary>
        private static Store Data
        {
            get
            {
                if (_store == null)
                {
                    _path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                    _store = File.Exists(_path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_path)) : new Store();
                }
                return _store;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Data.Ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float value;
            return Data.Floats.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Data.Strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Data.Ints[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            Data.Floats[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Data.Strings[key] = value;
            Save();
        }

        public static void Save()
        {
            string json = JsonSerializer.Serialize(Data);
            File.WriteAllText(_path, json);
        }
    }
}
