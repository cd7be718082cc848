using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace CyviRa.Saving
{
    /// <summary>
    /// Keeps the saveables by key; reads save.json under Application.persistentDataPath when first
    /// used and writes every saveable back on Save.
    /// </summary>
    public class SaveManager
    {
        private const string FILE_NAME = "save.json";

        private static SaveManager _instance;
        public static SaveManager Instance => _instance ??= new SaveManager();

        private readonly JsonObject _data;
        private readonly Dictionary<string, Saveable> _saveables = new Dictionary<string, Saveable>();

        private static string FilePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

        private SaveManager()
        {
            _data = File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)).AsObject() : new JsonObject();
        }

        /// <summary>
        /// The saveable for this key: the saved value if the file holds one, else a copy of the default.
        /// </summary>
        public Saveable<T> GetSaveable<T>(string key, T defaultValue)
        {
            if (!_saveables.TryGetValue(key, out Saveable saveable))
            {
                JsonNode node = _data[key] ?? JsonSerializer.SerializeToNode(defaultValue);
                saveable = new Saveable<T>(key, node == null ? default : node.Deserialize<T>());
                _saveables.Add(key, saveable);
            }

            return (Saveable<T>)saveable;
        }

        public void Save()
        {
            foreach (Saveable saveable in _saveables.Values)
            {
                _data[saveable.Key] = saveable.ToJson();
            }

            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, _data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Returns an array of the defaults' length: saved entries where there are some, defaults after.
        /// </summary>
        public T[] NormalizeSaveableArray<T>(Saveable<T[]> saveable, T[] saved, T[] defaults)
        {
            T[] result = (T[])defaults.Clone();
            if (saved != null)
            {
                Array.Copy(saved, result, Math.Min(saved.Length, result.Length));
            }

            saveable.Value = result;
            return result;
        }
    }
}
