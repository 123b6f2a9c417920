// Stand-in for the Plugin.Settings package (not served by NuGet): the app's settings kept in a
// JSON file, as a phone keeps them between starts. The file is SOLTENO_SETTINGS, else
// solteno-settings.json in the system temp folder; it is read on every call, so a new path takes
// effect at once.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static JsonFileSettings Current { get; } = new JsonFileSettings();
    }

    public class JsonFileSettings
    {
        readonly object gate = new object();

        public static string FilePath =>
            Environment.GetEnvironmentVariable("SOLTENO_SETTINGS") ?? Path.Combine(Path.GetTempPath(), "solteno-settings.json");

        Dictionary<string, string> Read()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        void Write(Dictionary<string, string> values)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            lock (gate)
                return Read().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null)
        {
            lock (gate)
            {
                var values = Read();
                values[key] = value;
                Write(values);
                return true;
            }
        }

        public void Remove(string key, string fileName = null)
        {
            lock (gate)
            {
                var values = Read();
                if (values.Remove(key)) Write(values);
            }
        }
    }
}
