// Stand-in for Xam.Plugins.Settings 3.x (Plugin.Settings.CrossSettings, ISettings): the values live
// in a JSON file in the personal folder, one file per settings file name, so they survive a restart
// as the phone's preferences do.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only the string, bool and int overloads are declared here, while the plugin's ISettings also
    /// gets and sets other types, such as long, double and DateTime, and has Remove, Clear and
    /// Contains.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; set; } = new FileSettings();
    }

    public class FileSettings : ISettings
    {
        private readonly object locker = new object();

        /// <summary>
        /// The file that holds the values of the given settings file name (null: the default one).
        /// </summary>
        public static string PathOf(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create),
                (fileName ?? "Xam.Plugins.Settings") + ".json");
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value, fileName);
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value, fileName);

        private T Get<T>(string key, T defaultValue, string fileName)
        {
            lock (locker)
            {
                JToken value;
                return Load(fileName).TryGetValue(key, out value) && value.Type != JTokenType.Null
                    ? value.ToObject<T>() : defaultValue;
            }
        }

        private bool Set<T>(string key, T value, string fileName)
        {
            lock (locker)
            {
                JObject values = Load(fileName);
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                string path = PathOf(fileName);
                File.WriteAllText(path + ".tmp", values.ToString());
                if (File.Exists(path))
                    File.Replace(path + ".tmp", path, null);
                else
                    File.Move(path + ".tmp", path);
                return true;
            }
        }

        private static JObject Load(string fileName)
        {
            string path = PathOf(fileName);
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }
    }
}
