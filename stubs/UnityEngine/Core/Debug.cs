// Stand-in for Unity's Debug, Gizmos, GUIUtility, Application, Screen and PlayerPrefs (Unity can't be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception, Object context) => LogError(exception);

        // Lines are only drawn in Unity's scene view: nothing to do here.
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f)
        {
        }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f)
        {
        }
    }

    // Editor-only drawing (OnDrawGizmos is never called here).
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    // The clipboard: kept in memory (the host may set it).
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Application
    {
        /// <summary>
        /// Both paths give Engine.DataPath here, whereas in Unity dataPath is the game's data
        /// folder and differs from persistentDataPath.
        /// </summary>
        public static string persistentDataPath => Engine.DataPath;
        public static string dataPath => Engine.DataPath;
        public static int targetFrameRate { get; set; } = -1;
        public static event Action quitting;

        /// <summary>
        /// Unlike Unity, nothing stops after Quit: the messages and the quitting event are sent and
        /// the preferences saved, but later frames still run.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            foreach (Component c in Engine.FindAll(typeof(MonoBehaviour), false).Cast<Component>()) Engine.SendMessage(c, "OnApplicationQuit");
            quitting?.Invoke();
            // As Unity, the preferences are written to disk when the application quits.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Only logs the address; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, unlike Unity, where these give the current window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static bool fullScreen { get; set; } = true;
    }

    // Kept in <Engine.DataPath>/PlayerPrefs.json, read when first used and written by Save().
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store _store;
        private static string FilePath => Path.Combine(Engine.DataPath, "PlayerPrefs.json");

        private static Store Data
        {
            get
            {
                if (_store == null)
                    _store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                return _store;
            }
        }

        internal static void Drop() => _store = null;

        public static int GetInt(string key, int defaultValue = 0) => Data.Ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.Floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.Strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, Data.Ints, value);
        public static void SetFloat(string key, float value) => Set(key, Data.Floats, value);
        public static void SetString(string key, string value) => Set(key, Data.Strings, value);
        public static bool HasKey(string key) => Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);

        private static void Set<T>(string key, Dictionary<string, T> into, T value)
        {
            DeleteKey(key);
            into[key] = value;
        }

        /// <summary>
        /// Unity also has DeleteAll, which this stub lacks.
        /// </summary>
        public static void DeleteKey(string key)
        {
            Data.Ints.Remove(key);
            Data.Floats.Remove(key);
            Data.Strings.Remove(key);
        }

        public static void Save()
        {
            Directory.CreateDirectory(Engine.DataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }
    }
}
