// Stand-in for the Plugin.Settings package (not served here): the app's settings,
// kept as JSON in a file under LocalApplicationData so that they last between starts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, bool value);
        void Clear();
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> _Current = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => _Current.Value;
    }

    class FileSettings : ISettings
    {
        readonly object _locker = new object();

        string FilePath
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                return Path.Combine(folder, "settings.json");
            }
        }

        Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue);
        public long GetValueOrDefault(string key, long defaultValue) => Get(key, defaultValue);
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue);
        public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        public bool AddOrUpdateValue(string key, int value) => Set(key, value);
        public bool AddOrUpdateValue(string key, long value) => Set(key, value);
        public bool AddOrUpdateValue(string key, bool value) => Set(key, value);

        T Get<T>(string key, T defaultValue)
        {
            lock (_locker)
            {
                if (!Load().TryGetValue(key, out var text) || text == null)
                    return defaultValue;
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
        }

        bool Set<T>(string key, T value)
        {
            lock (_locker)
            {
                var values = Load();
                // A null value removes the key, so the next read gives the caller's default.
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                // Written aside then moved in place, so a program stopped mid-write keeps the old file.
                File.WriteAllText(FilePath + ".tmp", JsonConvert.SerializeObject(values));
                File.Move(FilePath + ".tmp", FilePath, true);
                return true;
            }
        }

        public void Clear()
        {
            lock (_locker)
                File.Delete(FilePath);
        }
    }
}
