// Stands in for the Android head's activity: initialises Xamarin.Forms' platform once, loads the
// application, and sends it start, sleep and resume, all on the one main thread.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZaltaZo.Host
{
    /// <summary>
    /// The phone without a screen, for the host's Main and for tests in the same process.
    /// </summary>
    public static class Phone
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// The main thread; the app's code runs on it.
        /// </summary>
        public static MainLoop Loop { get; private set; }

        /// <summary>
        /// What the app showed (alerts, action sheets, prompts, sounds, errors) and the answers.
        /// </summary>
        public static Dialogs Dialogs { get; private set; }

        /// <summary>
        /// The application loaded by Start.
        /// </summary>
        public static Application App { get; private set; }

        /// <summary>
        /// Raised when the Shell navigates or has navigated, or a dialog, sound or error was noted.
        /// </summary>
        public static event Action Changed;

        /// <summary>
        /// The page on screen: the Shell's current page, or else the main page.
        /// </summary>
        public static Page CurrentPage => Loop.Invoke(() => Shell.Current?.CurrentPage ?? App?.MainPage);

        /// <summary>
        /// The Shell's current route, e.g. //LoginInit.
        /// </summary>
        public static string Route => Loop.Invoke(() => Shell.Current?.CurrentState?.Location?.ToString() ?? string.Empty);

        /// <summary>
        /// Records a line of what the phone did, for the driver to print; written out at once when
        /// the phone isn't set up.
        /// </summary>
        public static void Note(string line)
        {
            if (Dialogs != null)
            {
                Dialogs.Note(line);
            }
            else
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// Sets up Xamarin.Forms' platform services and the main thread; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            lock (_lock)
            {
                if (Loop != null)
                {
                    return;
                }

                var loop = new MainLoop();
                Device.PlatformServices = new HeadlessPlatform(loop);
                Device.Info = new HeadlessPlatform.PhoneInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HeadlessPlatform.SystemResources>();
                HttpWatch.Start();
                Dialogs = loop.Invoke(() => new Dialogs(loop));
                loop.Failed += ex => Dialogs.Note($"error: {ex.GetType().Name}: {ex.Message}");
                Dialogs.Noted += () => Changed?.Invoke();
                Loop = loop;
            }
        }

        /// <summary>
        /// Creates the application on the main thread, shows its main page and starts it, as the
        /// activity does, then waits until the app is idle.
        /// </summary>
        public static Application Start(Func<Application> create)
        {
            Init();
            App = Loop.Invoke(() =>
            {
                var app = create();
                Application.Current = app;
                app.PageAppearing += (sender, page) => page.IsPlatformEnabled = true;
                if (app.MainPage is Shell shell)
                {
                    // A new ShellContent's page is only made when the phone is next idle, so the
                    // screen must be looked at again when a navigation starts.
                    shell.Navigating += (sender, e) => Changed?.Invoke();
                    shell.Navigated += (sender, e) => Changed?.Invoke();
                }

                if (app.MainPage != null)
                {
                    app.MainPage.IsPlatformEnabled = true;
                    app.MainPage.SendAppearing();
                }

                app.SendStart();
                return app;
            });
            WaitIdle();
            return App;
        }

        /// <summary>
        /// The phone goes to sleep (the app leaves the screen).
        /// </summary>
        public static void Sleep()
        {
            Loop.Invoke(() => App.SendSleep());
            WaitIdle();
        }

        /// <summary>
        /// The app comes back to the screen.
        /// </summary>
        public static void Resume()
        {
            Loop.Invoke(() => App.SendResume());
            WaitIdle();
        }

        /// <summary>
        /// Waits until the main thread and the app's requests are quiet (at most 30 s), and shows
        /// the page the Shell navigated to, as the Shell's renderer does.
        /// </summary>
        public static void WaitIdle()
        {
            for (int i = 0; i < 5; i++)
            {
                Loop.WaitIdle(TimeSpan.FromMilliseconds(150), TimeSpan.FromSeconds(30));
                if (!Loop.Invoke(ShowContent))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Creates the current ShellContent's page when nothing has shown it yet; true when it did.
        /// The Shell reports a navigation (Navigated) only once the page exists.
        /// </summary>
        internal static bool ShowContent()
        {
            if (Shell.Current?.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content && content.Page == null)
            {
                content.GetOrCreateContent();
                return true;
            }

            return false;
        }
    }
}
