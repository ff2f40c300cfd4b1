// Part of the phone stand-in: counts the HTTP requests in flight, so the host can wait for the
// app's calls to its server before it shows the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ZaltaZo.Host
{
    /// <summary>
    /// Watches System.Net.Http's diagnostic events for requests started and not yet answered.
    /// </summary>
    public static class HttpWatch
    {
        private static readonly ConcurrentDictionary<Activity, DateTime> _inFlight = new ConcurrentDictionary<Activity, DateTime>();
        private static IDisposable _subscription;

        /// <summary>
        /// True while a request started in the last few seconds has no answer yet; longer ones
        /// (a long poll, a stuck call) stop counting.
        /// </summary>
        public static bool Busy => _inFlight.Values.Any(start => DateTime.UtcNow - start < TimeSpan.FromSeconds(5));

        /// <summary>
        /// Starts watching; call once before the app makes requests.
        /// </summary>
        public static void Start()
        {
            _subscription ??= DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(OnEvent), name => true);
                }
            }));
        }

        private static void OnEvent(KeyValuePair<string, object> e)
        {
            var activity = Activity.Current;
            if (activity == null)
            {
                return;
            }

            if (e.Key.EndsWith(".Start"))
            {
                _inFlight[activity] = DateTime.UtcNow;
            }
            else if (e.Key.EndsWith(".Stop"))
            {
                _inFlight.TryRemove(activity, out _);
            }
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _next;

            public Observer(Action<T> next) => _next = next;

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }

            public void OnNext(T value) => _next(value);
        }
    }
}
