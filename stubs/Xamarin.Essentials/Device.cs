// Stand-in for Xamarin.Essentials DeviceInfo, DeviceDisplay, Connectivity and VersionTracking: this machine as a phone.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Facts about the device.
    /// </summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// The operating system version: this stand-in is an Android 13 phone.
        /// </summary>
        public static Version Version => new Version(13, 0);

        /// <summary>
        /// The device's name: this machine's name.
        /// </summary>
        public static string Name => Environment.MachineName;

        /// <summary>
        /// The kind of device: a phone.
        /// </summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    /// <summary>
    /// A kind of device.
    /// </summary>
    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string _idiom;

        DeviceIdiom(string idiom) => _idiom = idiom;

        /// <summary>
        /// A phone.
        /// </summary>
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        /// <inheritdoc/>
        public bool Equals(DeviceIdiom other) => _idiom == other._idiom;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => _idiom?.GetHashCode() ?? 0;

        /// <inheritdoc/>
        public override string ToString() => _idiom ?? string.Empty;

        /// <summary>
        /// Same kind of device.
        /// </summary>
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

        /// <summary>
        /// Different kinds of device.
        /// </summary>
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    /// <summary>
    /// An operating system family.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _platform;

        DevicePlatform(string platform) => _platform = platform;

        /// <summary>
        /// Android.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        /// <summary>
        /// iOS.
        /// </summary>
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        /// <inheritdoc/>
        public bool Equals(DevicePlatform other) => _platform == other._platform;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => _platform?.GetHashCode() ?? 0;

        /// <inheritdoc/>
        public override string ToString() => _platform ?? string.Empty;
    }

    /// <summary>
    /// The device's screen.
    /// </summary>
    public static class DeviceDisplay
    {
        /// <summary>
        /// The main screen: a 1080 x 2400 pixel phone screen at density 2.625 (411 units wide).
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2400, 2.625);
    }

    /// <summary>
    /// Size of a screen in pixels and its pixels per unit.
    /// </summary>
    public readonly struct DisplayInfo
    {
        /// <summary>
        /// Creates the screen facts.
        /// </summary>
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public double Width { get; }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public double Height { get; }

        /// <summary>
        /// Pixels per unit.
        /// </summary>
        public double Density { get; }
    }

    /// <summary>
    /// Network state.
    /// </summary>
    public static class Connectivity
    {
        /// <summary>
        /// What the network reaches: this machine's servers, which stand in for the internet.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    /// <summary>
    /// What the network reaches.
    /// </summary>
    public enum NetworkAccess
    {
        /// <summary>Not known.</summary>
        Unknown,
        /// <summary>No network.</summary>
        None,
        /// <summary>Local network only.</summary>
        Local,
        /// <summary>Internet behind a sign-in.</summary>
        ConstrainedInternet,
        /// <summary>Internet.</summary>
        Internet
    }

    /// <summary>
    /// The installed app's version.
    /// </summary>
    public static class VersionTracking
    {
        /// <summary>
        /// Version of the running app's assembly (the one holding Application.Current, else the entry assembly), as "major.minor.build".
        /// </summary>
        public static string CurrentVersion
        {
            get
            {
                var assembly = Application.Current?.GetType().Assembly ?? System.Reflection.Assembly.GetEntryAssembly();
                return assembly?.GetName().Version?.ToString(3) ?? "1.0.0";
            }
        }
    }
}
