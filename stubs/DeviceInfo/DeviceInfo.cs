// Stand-in for Plugin.DeviceInfo (James Montemagno's device info plugin): the Android device's id, platform and maker, read from Android.OS.Build.
namespace Plugin.DeviceInfo.Abstractions
{
    /// <summary>
    /// Only Android is defined here, while the plugin's Platform enum also lists the other
    /// platforms it supports.
    /// </summary>
    public enum Platform { Android }

    public interface IDeviceInfo
    {
        string Id { get; }
        Platform Platform { get; }
        string Manufacturer { get; }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();
    }

    class DeviceInfoImplementation : IDeviceInfo
    {
        public string Id => global::Android.OS.Build.Serial;
        public Platform Platform => Platform.Android;
        public string Manufacturer => global::Android.OS.Build.Manufacturer;
    }
}
