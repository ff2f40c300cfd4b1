// Stands in for the phone's build settings: points the app at the servers on this machine and
// registers the device stand-ins behind the app's platform interfaces.
using System;
using Xamarin.Forms;

namespace ZaltaZo.Host
{
    /// <summary>
    /// Settings from environment variables (shared with the server and the tests), and the
    /// DependencyService registrations the Android head made.
    /// </summary>
    public static class PhoneSetup
    {
        /// <summary>
        /// The command-line options and the environment variables they set.
        /// </summary>
        public static readonly (string Option, string Variable, string Default)[] Settings =
        {
            ("--url", "ZALTAZO_URL", "http://127.0.0.1:5080/"),
            ("--signalr-host", "ZALTAZO_SIGNALR_HOST", "127.0.0.1:5080"),
            ("--signalr-secure", "ZALTAZO_SIGNALR_SECURE", "false"),
            ("--storage", "ZALTAZO_STORAGE", "UseDevelopmentStorage=true"),
            ("--data-dir", "ZALTAZO_DATA_DIR", "(your local app data)/ZaltaZo"),
        };

        /// <summary>
        /// The phone's calendar.
        /// </summary>
        public static DeviceCalendar Calendar { get; } = new DeviceCalendar();

        /// <summary>
        /// Sets the app's server statics from the environment (loopback and the storage emulator
        /// by default) and registers the device stand-ins; call before the app is created.
        /// </summary>
        public static void Apply()
        {
            AppShellViewModel.URL = Setting("ZALTAZO_URL");
            AppShellViewModel.IPSIGNALR = Setting("ZALTAZO_SIGNALR_HOST");
            AppShellViewModel.IPSIGNALRSECURE = bool.Parse(Setting("ZALTAZO_SIGNALR_SECURE"));
            GroupNewViewModel.CONNECTION_STRING = Setting("ZALTAZO_STORAGE");
            DependencyService.RegisterSingleton<ICalendarService>(Calendar);
            DependencyService.RegisterSingleton<IMediaService>(new DeviceMedia());
            DependencyService.RegisterSingleton<IAndroidVersion>(new DeviceVersion());
        }

        private static string Setting(string variable)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? Array.Find(Settings, s => s.Variable == variable).Default : value;
        }
    }
}
