// Stand-in for Plugin.FirebasePushNotification, which NuGet doesn't serve here: this device's push token is made once
// per app data folder and kept in a file there, as the phone keeps the token Firebase gave it.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Plugin.FirebasePushNotification
{
    /// <summary>
    /// Handles a new push token.
    /// </summary>
    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    /// <summary>
    /// A new push token.
    /// </summary>
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        /// <summary>
        /// The token.
        /// </summary>
        public string Token { get; }
    }

    /// <summary>
    /// Push notifications of this device.
    /// </summary>
    public interface IFirebasePushNotification
    {
        /// <summary>
        /// Raised when the device gets a new token.
        /// </summary>
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        /// <summary>
        /// The device's token.
        /// </summary>
        Task<string> GetTokenAsync();
    }

    /// <summary>
    /// Gives the push notification service.
    /// </summary>
    public static class CrossFirebasePushNotification
    {
        /// <summary>
        /// The service.
        /// </summary>
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationService();
    }

    /// <summary>
    /// Keeps the token in "push-token" in the app data folder; making it raises OnTokenRefresh on a worker thread,
    /// as a first registration does. Attaching a handler registers the device if it has no token yet.
    /// </summary>
    class FirebasePushNotificationService : IFirebasePushNotification
    {
        readonly object _lock = new object();
        FirebasePushNotificationTokenEventHandler _onTokenRefresh;

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh
        {
            add
            {
                lock (_lock)
                {
                    _onTokenRefresh += value;
                }
                GetToken();
            }
            remove
            {
                lock (_lock)
                {
                    _onTokenRefresh -= value;
                }
            }
        }

        public Task<string> GetTokenAsync() => Task.FromResult(GetToken());

        string GetToken()
        {
            string path = Path.Combine(FileSystem.AppDataDirectory, "push-token");
            string token;
            FirebasePushNotificationTokenEventHandler handler;
            lock (_lock)
            {
                if (File.Exists(path))
                {
                    return File.ReadAllText(path);
                }
                token = Guid.NewGuid().ToString("N") + ":" + Guid.NewGuid().ToString("N");
                File.WriteAllText(path, token);
                handler = _onTokenRefresh;
            }
            if (handler != null)
            {
                Task.Run(() => handler(this, new FirebasePushNotificationTokenEventArgs(token)));
            }
            return token;
        }
    }
}
