// Stand-in for Xamarin.Essentials' Android build: the members the app calls. Preferences are kept
// in one file per shared name in the app's data folder, so they survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object _Lock = new object();

        public static string Get(string key, string defaultValue, string sharedName)
        {
            lock (_Lock)
                return Load(sharedName).TryGetValue(key, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// A null value removes the key, as Essentials does.
        /// </summary>
        public static void Set(string key, string value, string sharedName)
        {
            lock (_Lock)
            {
                Dictionary<string, string> values = Load(sharedName);
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Save(sharedName, values);
            }
        }

        public static void Remove(string key, string sharedName) => Set(key, null, sharedName);

        public static void Clear(string sharedName)
        {
            lock (_Lock)
                Save(sharedName, new Dictionary<string, string>());
        }

        /// <summary>
        /// The files hold JSON here, whereas Essentials on Android stores preferences through the
        /// platform's SharedPreferences.
        /// </summary>
        private static string PathOf(string sharedName)
        {
            string dir = Path.Combine(Android.App.Application.Context.FilesDir, "shared_prefs");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, sharedName + ".json");
        }

        private static Dictionary<string, string> Load(string sharedName)
        {
            string path = PathOf(sharedName);
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        private static void Save(string sharedName, Dictionary<string, string> values)
        {
            File.WriteAllText(PathOf(sharedName), JsonSerializer.Serialize(values));
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _Name;

        private DevicePlatform(string name)
        {
            _Name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => _Name == other._Name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _Name?.GetHashCode() ?? 0;

        public override string ToString() => _Name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Name and Model are fixed strings here, whereas Essentials reads both from the device.
        /// </summary>
        public static string Name => "Android Phone";
        public static string Model => "Stand-in Phone";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => global::Android.OS.Build.VERSION.Release;
    }

    public static class Browser
    {
        /// <summary>
        /// The last address opened.
        /// </summary>
        public static string LastOpened { get; private set; }

        /// <summary>
        /// Only records and prints the address here; Essentials opens it in a browser.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            LastOpened = uri;
            Console.WriteLine("Browser: " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Platform
    {
        /// <summary>
        /// Init and OnRequestPermissionsResult do nothing here; Essentials keeps the activity and
        /// completes pending permission requests.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
