// Stand-in for the Xam.Plugins.Settings plug-in (the phone's key-value preferences): the values are
// kept for real in a JSON file in the app's data folder (AppData.Folder), so they survive a restart.
using System.Collections.Generic;
using System.IO;
using KnowYourCustomer.Stubs;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Entry point of the settings plug-in.
    /// </summary>
    public static class CrossSettings
    {
        /// <summary>
        /// The one settings store.
        /// </summary>
        public static ISettings Current { get; } = new JsonFileSettings();
    }

    /// <summary>
    /// Keeps each store in the data folder as "{fileName}.json" ("settings.json" when no file name is
    /// given), a JSON object of string values. The file is read and written at each call.
    /// </summary>
    internal class JsonFileSettings : ISettings
    {
        private readonly object _lock = new object();

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            lock (_lock)
            {
                return Load(fileName).TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (_lock)
            {
                var path = FilePath(fileName);
                var values = Load(fileName);
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        private static Dictionary<string, string> Load(string fileName)
        {
            var path = FilePath(fileName);

            if (!File.Exists(path))
                return new Dictionary<string, string>();

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                   ?? new Dictionary<string, string>();
        }

        private static string FilePath(string fileName)
        {
            return Path.Combine(AppData.Folder, (string.IsNullOrEmpty(fileName) ? "settings" : fileName) + ".json");
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// A key-value store that persists across restarts.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// The saved value of key, or defaultValue when none is saved.
        /// </summary>
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        /// <summary>
        /// Saves value under key; true when saved.
        /// </summary>
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}
