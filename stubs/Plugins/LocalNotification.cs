// Stand-in for Plugin.LocalNotification, which NuGet doesn't serve here: requests are kept, a scheduled one fires at its
// NotifyTime (one without a time fires at once), and a fired one is printed as the phone would show it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.EventArgs;
using Plugin.LocalNotification.iOSOption;
using Xamarin.Forms;

namespace Plugin.LocalNotification
{
    /// <summary>
    /// Gives the notification service.
    /// </summary>
    public static class LocalNotificationCenter
    {
        /// <summary>
        /// The service.
        /// </summary>
        public static INotificationService Current { get; } = new NotificationService();
    }

    /// <summary>
    /// Shows and cancels local notifications.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Raised on the main thread when a notification fires while the app runs.
        /// </summary>
        event NotificationReceivedEventHandler NotificationReceived;

        /// <summary>
        /// Shows the notification now, or at its scheduled time; a pending one with the same id is replaced.
        /// </summary>
        Task<bool> Show(NotificationRequest request);

        /// <summary>
        /// Cancels the pending notifications with these ids.
        /// </summary>
        bool Cancel(params int[] notificationIdList);
    }

    /// <summary>
    /// Keeps the pending notifications, each with a timer to its NotifyTime.
    /// </summary>
    class NotificationService : INotificationService
    {
        // System.Threading.Timer waits at most about 49 days at once; longer waits re-arm.
        static readonly TimeSpan _longestWait = TimeSpan.FromDays(30);

        readonly Dictionary<int, (NotificationRequest Request, Timer Timer)> _pending = new Dictionary<int, (NotificationRequest, Timer)>();

        public event NotificationReceivedEventHandler NotificationReceived;

        public Task<bool> Show(NotificationRequest request)
        {
            Cancel(request.NotificationId);
            DateTime? notifyTime = request.Schedule?.NotifyTime;
            if (notifyTime == null || notifyTime <= DateTime.Now)
            {
                Fire(request);
                return Task.FromResult(true);
            }
            lock (_pending)
            {
                var timer = new Timer(_ => Due(request));
                _pending[request.NotificationId] = (request, timer);
                Arm(timer, notifyTime.Value);
            }
            Console.WriteLine($"[device] notification {request.NotificationId} scheduled for {notifyTime:yyyy-MM-dd HH:mm:ss}: {request.Title}");
            return Task.FromResult(true);
        }

        public bool Cancel(params int[] notificationIdList)
        {
            lock (_pending)
            {
                foreach (int id in notificationIdList)
                {
                    if (_pending.TryGetValue(id, out var entry))
                    {
                        entry.Timer.Dispose();
                        _pending.Remove(id);
                        Console.WriteLine($"[device] notification {id} cancelled");
                    }
                }
            }
            return true;
        }

        static void Arm(Timer timer, DateTime notifyTime)
        {
            TimeSpan wait = notifyTime - DateTime.Now;
            timer.Change(wait < TimeSpan.Zero ? TimeSpan.Zero : wait > _longestWait ? _longestWait : wait, Timeout.InfiniteTimeSpan);
        }

        void Due(NotificationRequest request)
        {
            lock (_pending)
            {
                if (!_pending.TryGetValue(request.NotificationId, out var entry) || entry.Request != request)
                {
                    return;
                }
                if (DateTime.Now < request.Schedule.NotifyTime.Value)
                {
                    Arm(entry.Timer, request.Schedule.NotifyTime.Value);
                    return;
                }
                entry.Timer.Dispose();
                _pending.Remove(request.NotificationId);
            }
            Fire(request);
        }

        void Fire(NotificationRequest request)
        {
            Console.WriteLine($"[device] notification {request.NotificationId}: {request.Title} - {request.Description}");
            var handler = NotificationReceived;
            if (handler != null)
            {
                Device.BeginInvokeOnMainThread(() => handler(new NotificationEventArgs { Request = request }));
            }
        }
    }

    /// <summary>
    /// A notification to show.
    /// </summary>
    public class NotificationRequest
    {
        /// <summary>Id, used to cancel it.</summary>
        public int NotificationId { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Text.</summary>
        public string Description { get; set; }

        /// <summary>Data handed back to the app when it fires.</summary>
        public string ReturningData { get; set; }

        /// <summary>Number on the app icon.</summary>
        public int BadgeNumber { get; set; }

        /// <summary>Sound file name.</summary>
        public string Sound { get; set; }

        /// <summary>Kind of notification.</summary>
        public NotificationCategoryType CategoryType { get; set; }

        /// <summary>When it fires; null fires at once.</summary>
        public NotificationRequestSchedule Schedule { get; set; }

        /// <summary>Android options.</summary>
        public AndroidOptions Android { get; set; }

        /// <summary>iOS options.</summary>
        public iOSOptions iOS { get; set; }
    }

    /// <summary>
    /// When a notification fires.
    /// </summary>
    public class NotificationRequestSchedule
    {
        /// <summary>Local time it fires at.</summary>
        public DateTime? NotifyTime { get; set; }
    }

    /// <summary>
    /// Kind of notification.
    /// </summary>
    public enum NotificationCategoryType
    {
        /// <summary>None.</summary>
        None,
        /// <summary>An alarm.</summary>
        Alarm,
        /// <summary>A reminder.</summary>
        Reminder,
        /// <summary>A status.</summary>
        Status
    }
}

namespace Plugin.LocalNotification.EventArgs
{
    /// <summary>
    /// Handles a fired notification.
    /// </summary>
    public delegate void NotificationReceivedEventHandler(NotificationEventArgs e);

    /// <summary>
    /// A fired notification.
    /// </summary>
    public class NotificationEventArgs : System.EventArgs
    {
        /// <summary>The request that fired.</summary>
        public NotificationRequest Request { get; set; }
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    /// <summary>
    /// Android options of a notification.
    /// </summary>
    public class AndroidOptions
    {
        /// <summary>Removed when tapped.</summary>
        public bool AutoCancel { get; set; }

        /// <summary>Notification channel.</summary>
        public string ChannelId { get; set; }

        /// <summary>Priority.</summary>
        public AndroidPriority Priority { get; set; }

        /// <summary>Visibility on the lock screen.</summary>
        public AndroidVisibilityType VisibilityType { get; set; }

        /// <summary>Opens the app when tapped.</summary>
        public bool LaunchAppWhenTapped { get; set; }
    }

    /// <summary>
    /// Android priority.
    /// </summary>
    public enum AndroidPriority
    {
        /// <summary>Minimum.</summary>
        Min = -2,
        /// <summary>Low.</summary>
        Low = -1,
        /// <summary>Default.</summary>
        Default = 0,
        /// <summary>High.</summary>
        High = 1,
        /// <summary>Maximum.</summary>
        Max = 2
    }

    /// <summary>
    /// Android lock-screen visibility.
    /// </summary>
    public enum AndroidVisibilityType
    {
        /// <summary>Hidden.</summary>
        Secret = -1,
        /// <summary>Shown without its content.</summary>
        Private = 0,
        /// <summary>Shown in full.</summary>
        Public = 1
    }
}

namespace Plugin.LocalNotification.iOSOption
{
    /// <summary>
    /// iOS options of a notification.
    /// </summary>
    public class iOSOptions
    {
        /// <summary>Hides the alert while the app is in front.</summary>
        public bool HideForegroundAlert { get; set; }

        /// <summary>Plays the sound while the app is in front.</summary>
        public bool PlayForegroundSound { get; set; }

        /// <summary>Shows a banner.</summary>
        public bool PresentAsBanner { get; set; }

        /// <summary>Interruption level.</summary>
        public iOSPriority Priority { get; set; }

        /// <summary>Listed in the notification center.</summary>
        public bool ShowInNotificationCenter { get; set; }
    }

    /// <summary>
    /// iOS interruption level.
    /// </summary>
    public enum iOSPriority
    {
        /// <summary>Passive.</summary>
        Passive,
        /// <summary>Active.</summary>
        Active,
        /// <summary>Time sensitive.</summary>
        TimeSensitive,
        /// <summary>Critical.</summary>
        Critical
    }
}
