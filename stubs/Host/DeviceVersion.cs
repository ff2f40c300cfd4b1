// Stands in for the phone's Android version behind the app's IAndroidVersion.
namespace ZaltaZo.Host
{
    /// <summary>
    /// The Android version of the phone, the same one Xamarin.Essentials' DeviceInfo reports.
    /// </summary>
    public sealed class DeviceVersion : IAndroidVersion
    {
        /// <inheritdoc/>
        public int GetAndroidVersion() => Xamarin.Essentials.DeviceInfo.Version.Major;
    }
}
