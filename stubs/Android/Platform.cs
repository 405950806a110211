// Stand-in for the Android platform: the members of Java, Android.OS, Android.Util, Android.Net,
// Android.Content and Android.Runtime that the Android head calls, doing the plain work they do there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    /// <summary>
    /// Logcat: each call prints one "L/tag: message" line to standard output.
    /// </summary>
    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            Console.WriteLine($"{level}/{tag}: {msg}");
            // Always 0 in this stub, where Android's Log methods return the number of bytes
            // written.
            return 0;
        }
    }

    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 33 and release "13" in this stub, where Android reports the running
            /// device, so every SDK check in the head sees 33.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    /// <summary>
    /// String values by key, as the head stores and reads them.
    /// </summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _Values = new Dictionary<string, string>();

        public bool ContainsKey(string key) => _Values.ContainsKey(key);
        public string GetString(string key) => _Values.TryGetValue(key, out string value) ? value : null;
        public void PutString(string key, string value) => _Values[key] = value;
        public ICollection<string> KeySet() => _Values.Keys.ToList();
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _Text;

        private Uri(string text)
        {
            _Text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        /// <summary>
        /// The authority as written (user info, host and port), not decoded.
        /// </summary>
        public string EncodedAuthority
        {
            get
            {
                int start = _Text.IndexOf("//", StringComparison.Ordinal);
                if (start < 0)
                    return null;
                string rest = _Text.Substring(start + 2);
                int end = rest.IndexOfAny(new[] { '/', '?', '#' });
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public override string ToString() => _Text;
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// A common phone screen: 1080 x 2340 pixels at density 2.75.
        /// </summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } =
            new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 2340, Density = 2.75f };
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>
    /// Answers from the app's AndroidManifest.xml, found beside the running program.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        internal static XElement Manifest =>
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            XElement manifest = Manifest;
            // A name other than the manifest's package raises InvalidOperationException here,
            // where Android throws PackageManager.NameNotFoundException, so a catch for that type
            // will not catch this.
            if ((string)manifest.Attribute("package") != packageName)
                throw new InvalidOperationException("Package not installed: " + packageName);
            return new PackageInfo { PackageName = packageName, VersionName = (string)manifest.Attribute(AndroidNs + "versionName") };
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public string PackageName => (string)PackageManager.Manifest.Attribute("package");
        public PackageManager PackageManager { get; } = new PackageManager();
        public Resources Resources { get; } = new Resources();

        /// <summary>
        /// This app's private data folder: STANDIN_DATA_DIR when set, else one under the user's
        /// local application data.
        /// </summary>
        public string FilesDir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("STANDIN_DATA_DIR");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "android-standin", PackageName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            // Any other name gives null in this stub, where Android returns the matching system
            // service.
            return name == NotificationService ? Android.App.NotificationManager.Instance : null;
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent(string action, Android.Net.Uri data = null)
        {
            Action = action;
            Data = data;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        /// <summary>
        /// The activity class this intent names, if any.
        /// </summary>
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public IList<string> Categories { get; } = new List<string>();
        /// <summary>
        /// Null until an extra is put, as on Android.
        /// </summary>
        public Android.OS.Bundle Extras { get; private set; }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            if (Extras == null)
                Extras = new Android.OS.Bundle();
            Extras.PutString(name, value);
            return this;
        }
    }
}
