// Stand-in for Xamarin.Essentials Connectivity and DeviceInfo: they report what DEVICE_NETWORK
// (default Internet) and DEVICE_PLATFORM (default Android) say.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            (NetworkAccess)Enum.Parse(typeof(NetworkAccess), Environment.GetEnvironmentVariable("DEVICE_NETWORK") ?? "Internet");
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        public DevicePlatform(string name) => this.name = name;

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => new DevicePlatform(Environment.GetEnvironmentVariable("DEVICE_PLATFORM") ?? "Android");

        /// <summary>
        /// Model is a fixed name here, where Xamarin.Essentials reports the device's own model.
        /// </summary>
        public static string Model => "TextDevice";
    }
}
