// Stand-in for Xam.Plugins.Settings: CrossSettings.Current, an ISettings whose string values last between runs in
// a file in the app's folder (<app folder>/shared_prefs/settings.json).
namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only string values are kept in this stub. The ISettings of Xam.Plugins.Settings also has
    /// overloads for numbers, bool, DateTime and Guid, each with an optional file name, and it has
    /// Contains and Clear.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);

        bool AddOrUpdateValue(string key, string value);

        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;
    using Android.StandIn;
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();

        private sealed class SettingsImplementation : ISettings
        {
            private readonly object gate = new object();
            private Dictionary<string, string> values;
            private string loadedFrom;

            private static string FilePath => Path.Combine(Phone.AppFolder, "shared_prefs", "settings.json");

            public string GetValueOrDefault(string key, string defaultValue)
            {
                lock (gate)
                {
                    return Values().TryGetValue(key, out var value) ? value : defaultValue;
                }
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                lock (gate)
                {
                    var values = Values();
                    if (values.TryGetValue(key, out var old) && old == value)
                    {
                        return false;
                    }

                    values[key] = value;
                    Save();
                    return true;
                }
            }

            public void Remove(string key)
            {
                lock (gate)
                {
                    if (Values().Remove(key))
                    {
                        Save();
                    }
                }
            }

            private void Save()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(loadedFrom));
                File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
            }

            private Dictionary<string, string> Values()
            {
                var path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                    loadedFrom = path;
                }

                return values;
            }
        }
    }
}
