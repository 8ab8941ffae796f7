// Stand-in for Mono.Android's Android.OS and Android.Net: device build info, data folder, real free-space measure, bundles, messages, URIs.
using System.IO;
using System.Linq;

namespace Android.OS
{
    public enum BuildVersionCodes { Q = 29 }

    public static class Build
    {
        public static string Manufacturer { get; set; } = "Google"; // host: the device maker
        public static string Serial { get; set; } = "unknown"; // host: the device serial
        // From Android 10 on, only privileged apps may read the serial.
        public static string GetSerial() => VERSION.SdkInt >= BuildVersionCodes.Q ? throw new System.Security.SecurityException("getSerial: The app does not meet the requirements to access device identifiers.") : Serial;
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q; // host: the Android version
        }
    }

    public static class Environment
    {
        // The device's /data folder: env ANDROID_DATA, else a folder under the temp dir; created on first use.
        public static Java.IO.File DataDirectory
        {
            get
            {
                var dir = System.Environment.GetEnvironmentVariable("ANDROID_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "android-data");
                Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }
    }

    public class StatFs : Java.Lang.Object
    {
        // host: size of the data partition in bytes; null = measure the real file system
        public static long? HostPartitionSize { get; set; }
        readonly long free;
        public StatFs(string path)
        {
            free = HostPartitionSize is long size
                ? System.Math.Max(0, size - new DirectoryInfo(path).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }).Sum(f => f.Length))
                : new DriveInfo(path).AvailableFreeSpace;
        }
        public long BlockSizeLong => 4096;
        public long AvailableBlocksLong => free / BlockSizeLong;
    }

    public interface IParcelable { }

    public sealed class Bundle : Java.Lang.Object, IParcelable { }

    public sealed class Message : Java.Lang.Object
    {
        public Java.Lang.Object Obj { get; set; }
        public bool Sent { get; private set; } // host: SendToTarget was called
        public void SendToTarget() => Sent = true;
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new System.ArgumentNullException(nameof(uriString)));
        public override string ToString() => text;
    }
}
