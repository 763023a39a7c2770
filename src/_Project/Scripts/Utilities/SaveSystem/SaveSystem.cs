/*
 * Stores values from ISaveable objects as JSON strings under string keys in one of two files, one
 * for settings and one for game data. Each file holds a serialized list of key and value entries.
 * Save reads the whole file, replaces or appends the entry for its key, rewrites the file and
 * raises OnChangedSave. Load reads the file and finds the entry, falling back to a new T when the
 * file, container or key is missing or reading fails. The folder is beside the data folder in the
 * editor and desktop players, and under persistentDataPath elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace _Project.Scripts.Utilities.SaveSystem
{
    public class SaveSystem : MonoBehaviour
    {
        /// <summary>
        /// Values are kept as already-serialized JSON strings, so one container can hold entries of
        /// different types.
        /// </summary>
        [Serializable]
        private class SaveEntry
        {
            [SerializeField] private string _key;
            [SerializeField] private string _value;
            public string Key => _key;
            public string Value => _value;

            public SaveEntry(string key, string jsonValue)
            {
                _key = key;
                _value = jsonValue;
            }
        }

        [Serializable]
        private class SaveDataContainer
        {
            [SerializeField] private List<SaveEntry> _entries = new();
            public List<SaveEntry> Entries => _entries;
        }

        /// <summary>
        /// Raised in Awake and after every completed Save, but not by ClearData.
        /// </summary>
        public event Action OnChangedSave = delegate { };

        private const string SETTINGS_FILE_NAME = "settings_save.json";
        private const string GAME_FILE_NAME = "game_save.json";

        private void Awake()
        {
            OnChangedSave?.Invoke();
        }

        /// <summary>
        /// Creates the Saves folder if it is absent, so every call can touch the disk.
        /// </summary>
        private string GetFullPath(bool isSettings = false)
        {
            string fileName = isSettings ? SETTINGS_FILE_NAME : GAME_FILE_NAME;

            string saveDirectory;
            if (Application.isEditor ||
                Application.platform == RuntimePlatform.WindowsPlayer ||
                Application.platform == RuntimePlatform.OSXPlayer ||
                Application.platform == RuntimePlatform.LinuxPlayer)
            {
                // The folder sits under the parent of Application.dataPath.
                saveDirectory = Path.Combine(Directory.GetParent(Application.dataPath).FullName, "Saves");
            }
            else
            {
                saveDirectory = Path.Combine(Application.persistentDataPath, "Saves");
            }

            if (!Directory.Exists(saveDirectory))
            {
                Directory.CreateDirectory(saveDirectory);
            }

            return Path.Combine(saveDirectory, fileName);
        }

        public void Save<T>(string key, ISaveable<T> saveable, bool isSettings = false)
        {
            string fullPath = GetFullPath(isSettings);
            SaveDataContainer container = new SaveDataContainer();

            if (File.Exists(fullPath))
            {
                // If the existing file is unreadable, the error is logged, the file is kept beside
                // as .bak and saving goes on with an empty container.
                try
                {
                    string existing = File.ReadAllText(fullPath);
                    // Falls back to an empty container if deserializing gives null.
                    container = JsonUtility.FromJson<SaveDataContainer>(existing) ?? new SaveDataContainer();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                    File.Copy(fullPath, fullPath + ".bak", true);
                }
            }

            // Serializes the saveable's current value by itself before it is wrapped in an entry.
            string newValue = JsonUtility.ToJson(saveable.GetT());

            // Keys are compared exactly and only the first match is replaced, so saving "audio"
            // twice leaves one entry.
            int index = container.Entries.FindIndex(e => e.Key == key);

            SaveEntry entry = new SaveEntry(key, newValue);
            if (index >= 0)
            {
                container.Entries[index] = entry;
            }
            else
            {
                container.Entries.Add(entry);
            }

            // Every entry read earlier is written back, so other keys survive; the file is
            // replaced as a whole and pretty printed.
            string json = JsonUtility.ToJson(container, true);
            File.WriteAllText(fullPath, json);

            OnChangedSave?.Invoke();
        }

        /// <summary>
        /// T needs a parameterless constructor for the fallbacks. Every path, including failures,
        /// ends by calling SetT.
        /// </summary>
        public void Load<T>(string key, ISaveable<T> saveable, bool isSettings = false) where T : new()
        {
            string fullPath = GetFullPath(isSettings);

            if (!File.Exists(fullPath))
            {
                saveable.SetT(new T());
                return;
            }

            try
            {
                string json = File.ReadAllText(fullPath);
                SaveDataContainer container = JsonUtility.FromJson<SaveDataContainer>(json);

                if (container == null || container.Entries == null)
                {
                    saveable.SetT(new T());
                    return;
                }

                SaveEntry entry = container.Entries.Find(e => e.Key == key);
                // An entry with an empty key is treated as not found.
                if (entry != null && !string.IsNullOrEmpty(entry.Key))
                {
                    T valueObj = JsonUtility.FromJson<T>(entry.Value);
                    saveable.SetT(valueObj != null ? valueObj : new T());
                }
                else
                {
                    saveable.SetT(new T());
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                saveable.SetT(new T());
            }
        }

        /// <summary>
        /// Deletes the whole file, so every key in it is lost, not only one.
        /// </summary>
        public void ClearData(bool isSettings = false)
        {
            string fullPath = GetFullPath(isSettings);

            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }
    }
}
