// Stand-in for Xamarin.Essentials' SecureStorage: the phone's store for secrets, kept apart from the app's preferences
// in a file of its own in the app's folder (<app folder>/secure_storage.json) that only the phone's user may read.
namespace Xamarin.Essentials
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.Json;
    using System.Threading.Tasks;
    using Android.StandIn;

    public static class SecureStorage
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(Phone.AppFolder, "secure_storage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            ArgumentNullException.ThrowIfNull(value);
            lock (Gate)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }

            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Read();
                if (!values.Remove(key))
                {
                    return false;
                }

                Write(values);
                return true;
            }
        }

        private static Dictionary<string, string> Read()
        {
            var path = FilePath;
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        private static void Write(Dictionary<string, string> values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var options = new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.Write };
            if (!OperatingSystem.IsWindows())
            {
                options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            }

            using var stream = new FileStream(path, options);
            // The values are written as plain JSON text. On Android, Xamarin.Essentials instead
            // encrypts each value with a key held in the Android KeyStore and stores it in shared
            // preferences.
            JsonSerializer.Serialize(stream, values);
        }
    }
}
