// Stands in for Xamarin.Forms' Android platform (Forms.Init): the services Xamarin.Forms asks the
// platform for, answered without a screen, with the app's code on the one main thread.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZaltaZo.Host
{
    /// <summary>
    /// Xamarin.Forms' platform services for a phone without a screen.
    /// </summary>
    public sealed class HeadlessPlatform : IPlatformServices
    {
        private readonly MainLoop _loop;

        /// <summary>
        /// Runs main-thread work and timers on the loop.
        /// </summary>
        public HeadlessPlatform(MainLoop loop)
        {
            _loop = loop;
        }

        /// <inheritdoc/>
        public bool IsInvokeRequired => !_loop.IsMainThread;

        /// <inheritdoc/>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <inheritdoc/>
        public string RuntimePlatform => Device.Android;

        /// <inheritdoc/>
        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        /// <inheritdoc/>
        public Ticker CreateTicker() => new LoopTicker(_loop);

        /// <inheritdoc/>
        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <inheritdoc/>
        public string GetHash(string input) => GetMD5Hash(input);

        /// <inheritdoc/>
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <inheritdoc/>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Large:
                case NamedSize.Title:
                    return 22;
                case NamedSize.Header:
                    return 28;
                default:
                    return 14;
            }
        }

        /// <inheritdoc/>
        public Color GetNamedColor(string name) => Color.Default;

        /// <inheritdoc/>
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync(cancellationToken);
            }
        }

        /// <inheritdoc/>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("Application.Properties is not used by the app");

        /// <inheritdoc/>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

        /// <inheritdoc/>
        public void QuitApplication() => Console.WriteLine("quit requested");

        /// <inheritdoc/>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        /// <inheritdoc/>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);

        /// <summary>
        /// Drives animations from a 16 ms timer on the main thread while any are running.
        /// </summary>
        private sealed class LoopTicker : Ticker
        {
            private readonly MainLoop _loop;
            private int _run;

            public LoopTicker(MainLoop loop) => _loop = loop;

            protected override void EnableTimer()
            {
                int run = ++_run;
                _loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (run != _run)
                    {
                        return false;
                    }

                    SendSignals();
                    return true;
                });
            }

            protected override void DisableTimer() => _run++;
        }

        /// <summary>
        /// A 1080x1920 phone screen at density 2.75.
        /// </summary>
        internal sealed class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);

            public override double ScalingFactor => 2.75;
        }

        /// <summary>
        /// The platform's system styles: none here.
        /// </summary>
        internal sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
