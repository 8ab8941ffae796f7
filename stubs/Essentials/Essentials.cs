// Stand-in for Xamarin.Essentials (Microsoft's cross-platform device APIs): platform hooks, in-memory preferences, share sheet, launcher, connectivity.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // Nothing here keeps state about the activity, and no Essentials permission request is ever pending.
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }

    public static class Preferences
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static bool Get(string key, bool defaultValue) { lock (values) return values.TryGetValue(key, out var v) ? (bool)v : defaultValue; }
        public static void Set(string key, bool value) { lock (values) values[key] = value; }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static List<ShareTextRequest> Requests { get; } = new List<ShareTextRequest>(); // host: what the share sheet was given
        public static Task RequestAsync(ShareTextRequest request) { Requests.Add(request); return Task.CompletedTask; }
    }

    public static class Launcher
    {
        public static List<Uri> OpenedUris { get; } = new List<Uri>(); // host: URIs handed to the device to open
        public static Task<bool> TryOpenAsync(Uri uri) { OpenedUris.Add(uri); return Task.FromResult(true); }
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // host: the device's network access changes
        public static void HostSetNetworkAccess(NetworkAccess access)
        {
            if (access == NetworkAccess) return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
