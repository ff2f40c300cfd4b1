// Stands in for the phone's UI thread: one thread that runs posted work and timers, and is the
// SynchronizationContext of the app's code, so awaits come back to it as they would on Android.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZaltaZo.Host
{
    /// <summary>
    /// The main thread: runs work posted with BeginInvokeOnMainThread, awaits resumed on it and
    /// Device.StartTimer timers, one at a time.
    /// </summary>
    public sealed class MainLoop : SynchronizationContext
    {
        private readonly object _lock = new object();
        private readonly Queue<Action> _work = new Queue<Action>();
        private readonly List<(DateTime due, TimeSpan interval, Func<bool> callback)> _timers = new List<(DateTime, TimeSpan, Func<bool>)>();
        private readonly Thread _thread;
        private DateTime _lastWork = DateTime.UtcNow;
        private bool _running;

        /// <summary>
        /// Starts the thread.
        /// </summary>
        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        /// <summary>
        /// Written for every exception that escapes work run on the main thread.
        /// </summary>
        public event Action<Exception> Failed;

        /// <summary>
        /// True on the main thread.
        /// </summary>
        public bool IsMainThread => Thread.CurrentThread == _thread;

        /// <summary>
        /// Queues work for the main thread.
        /// </summary>
        public void Post(Action action)
        {
            lock (_lock)
            {
                _work.Enqueue(action);
                Monitor.Pulse(_lock);
            }
        }

        /// <inheritdoc/>
        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        /// <inheritdoc/>
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <inheritdoc/>
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs the callback on the main thread every interval for as long as it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_lock)
            {
                _timers.Add((DateTime.UtcNow + interval, interval, callback));
                Monitor.Pulse(_lock);
            }
        }

        /// <summary>
        /// Runs the function on the main thread and returns its result.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return func();
            }

            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until the main thread has had no work for the quiet time, no posted thread-pool
        /// work is waiting and no HTTP request is in flight; gives up after the longest wait.
        /// Timers alone don't count as work.
        /// </summary>
        public void WaitIdle(TimeSpan quiet, TimeSpan longest)
        {
            var end = DateTime.UtcNow + longest;
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
                lock (_lock)
                {
                    if (_work.Count == 0 && !_running && DateTime.UtcNow - _lastWork >= quiet
                        && ThreadPool.PendingWorkItemCount == 0 && !HttpWatch.Busy)
                    {
                        return;
                    }
                }
            }
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next = null;
                lock (_lock)
                {
                    var now = DateTime.UtcNow;
                    var wait = TimeSpan.FromMilliseconds(500);
                    for (int i = 0; i < _timers.Count; i++)
                    {
                        var timer = _timers[i];
                        if (timer.due <= now)
                        {
                            _timers.RemoveAt(i);
                            next = () =>
                            {
                                if (timer.callback())
                                {
                                    lock (_lock)
                                    {
                                        _timers.Add((DateTime.UtcNow + timer.interval, timer.interval, timer.callback));
                                    }
                                }
                            };
                            break;
                        }

                        if (timer.due - now < wait)
                        {
                            wait = timer.due - now;
                        }
                    }

                    if (next == null && _work.Count > 0)
                    {
                        next = _work.Dequeue();
                        _running = true;
                    }

                    if (next == null)
                    {
                        Monitor.Wait(_lock, wait);
                        continue;
                    }
                }

                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    Failed?.Invoke(ex);
                }

                lock (_lock)
                {
                    if (_running)
                    {
                        _running = false;
                        _lastWork = DateTime.UtcNow;
                    }
                }
            }
        }
    }
}
