// Stand-in for Mono.Android's Android.Content (+ .PM, .Res), Android.Util, Android.Preferences, Android.Provider: contexts, intents, packages, preferences, settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public static List<Intent> StartedIntents { get; } = new List<Intent>(); // host: every activity the app started
        public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>(); // host: the device's granted permissions
        static readonly Resources resources = new Resources();
        static readonly ContentResolver resolver = new ContentResolver();

        public string PackageName => AppManifest.Package;
        public PackageManager PackageManager { get; } = new PackageManager();
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources => resources;
        public ContentResolver ContentResolver => resolver;
        public Context ApplicationContext => Android.App.Application.Context;
        public Java.IO.File FilesDir => AppFolder("files");
        public Java.IO.File CacheDir => AppFolder("cache");

        static Java.IO.File AppFolder(string name)
        {
            var dir = Path.Combine(Android.OS.Environment.DataDirectory.Path, "data", AppManifest.Package, name);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public Permission CheckSelfPermission(string permission) => GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        /// <summary>
        /// Only adds the intent to StartedIntents. Nothing is launched, and there is no
        /// ActivityNotFoundException when no activity could handle it, as Android would throw.
        /// </summary>
        public virtual void StartActivity(Intent intent) => StartedIntents.Add(intent);
    }

    public sealed class ContentResolver : Java.Lang.Object { internal ContentResolver() { } }

    [Flags] public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW", ActionGetContent = "android.intent.action.GET_CONTENT",
            ActionChooser = "android.intent.action.CHOOSER", CategoryDefault = "android.intent.category.DEFAULT",
            CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryOpenable = "android.intent.category.OPENABLE",
            ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";
        internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        List<string> categories;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }
        public Intent(Intent o)
        {
            (Action, Data, Type, Package, Flags) = (o.Action, o.Data, o.Type, o.Package, o.Flags);
            categories = o.categories == null ? null : new List<string>(o.categories);
            foreach (var e in o.extras) extras[e.Key] = e.Value;
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Package { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public ICollection<string> Categories => categories;
        public int? RequestCode { get; internal set; } // host: the request code given to StartActivityForResult

        public Intent AddCategory(string category) { (categories ??= new List<string>()).Add(category); return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.OS.IParcelable value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.GetValueOrDefault(name) as string;
        public Android.OS.IParcelable GetParcelableExtra(string name) => extras.GetValueOrDefault(name) as Android.OS.IParcelable;
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        void Apply();
        bool Commit();
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum LaunchMode { Standard = 0, SingleTask = 2 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1, FullSensor = 10 }
    [Flags] public enum ConfigChanges { ScreenSize = 0x400 }
    [Flags] public enum PackageInfoFlags { }

    public class ApplicationInfo : Java.Lang.Object { public bool Enabled { get; set; } }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        static readonly Dictionary<string, PackageInfo> installed = new Dictionary<string, PackageInfo>();

        // host: install (or replace) another package on the device
        public static void HostInstall(string packageName, string versionName, bool enabled = true) =>
            installed[packageName] = new PackageInfo { PackageName = packageName, VersionName = versionName, ApplicationInfo = new ApplicationInfo { Enabled = enabled } };
        public static void HostUninstall(string packageName) => installed.Remove(packageName); // host

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Flags are ignored. A package added through HostInstall always reports VersionCode 0,
            // where Android gives the installed version code.
            if (packageName == AppManifest.Package)
                return new PackageInfo { PackageName = packageName, VersionName = AppManifest.VersionName, VersionCode = AppManifest.VersionCode, ApplicationInfo = new ApplicationInfo { Enabled = true } };
            return packageName != null && installed.TryGetValue(packageName, out var info) ? info : throw new NameNotFoundException(packageName);
        }

        public class NameNotFoundException : Exception { public NameNotFoundException(string name) : base(name) { } }
    }

    // The app's own AndroidManifest.xml, copied next to the app by the build.
    static class AppManifest
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static XElement root;
        static XElement Root => root ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
        internal static string Package => (string)Root.Attribute("package");
        internal static string VersionName => (string)Root.Attribute(A + "versionName");
        internal static int VersionCode => (int?)Root.Attribute(A + "versionCode") ?? 0;
    }
}

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        internal Resources() { }
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }
        /// <summary>
        /// Reads from an Assets folder next to the app rather than from the package. A missing file
        /// throws System.IO's FileNotFoundException, not the Java one Android throws.
        /// </summary>
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed values until the host sets them, where Android reports the device's real display.
        /// </summary>
        public int WidthPixels { get; set; } = 1080; // host-settable display size
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        static readonly Preferences device = new Preferences();
        /// <summary>
        /// The context is ignored, and every caller gets the same in-memory store. It is lost when
        /// the process ends, unlike Android's, which is kept in a file.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => device;

        sealed class Preferences : Java.Lang.Object, ISharedPreferences
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public string GetString(string key, string defValue) { lock (values) return values.TryGetValue(key, out var v) ? (string)v : defValue; }
            public bool GetBoolean(string key, bool defValue) { lock (values) return values.TryGetValue(key, out var v) ? (bool)v : defValue; }
            public ISharedPreferencesEditor Edit() => new Editor(this);

            sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
            {
                readonly Preferences prefs;
                readonly Dictionary<string, object> changes = new Dictionary<string, object>();
                public Editor(Preferences prefs) { this.prefs = prefs; }
                public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
                public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
                /// <summary>
                /// Writes at once, like Commit. Android's Apply also updates memory at once but
                /// writes to disk in the background, and Commit reports whether that write
                /// succeeded, while here it always returns true.
                /// </summary>
                public void Apply() => Commit();
                public bool Commit()
                {
                    lock (prefs.values)
                        foreach (var c in changes)
                            if (c.Value == null) prefs.values.Remove(c.Key); else prefs.values[c.Key] = c.Value;
                    return true;
                }
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSettings = "android.settings.SETTINGS";

        public static class Global
        {
            public static Dictionary<string, object> HostValues { get; } = new Dictionary<string, object>(); // host: the device's global settings
            /// <summary>
            /// The resolver is ignored. Values come only from HostValues, and any missing name
            /// gives def.
            /// </summary>
            public static float GetFloat(Android.Content.ContentResolver cr, string name, float def) =>
                HostValues.TryGetValue(name, out var v) ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : def;
        }
    }
}
