// Stand-in for Xamarin.Essentials Permissions: this machine grants what the app asks for.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Runtime permissions.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// The current status of permission T: granted.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        /// <summary>
        /// Asks for permission T; the answer is granted.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        /// <summary>
        /// A permission.
        /// </summary>
        public abstract class BasePermission
        {
        }

        /// <summary>
        /// Reading the calendar.
        /// </summary>
        public class CalendarRead : BasePermission
        {
        }

        /// <summary>
        /// Writing the calendar.
        /// </summary>
        public class CalendarWrite : BasePermission
        {
        }

        /// <summary>
        /// Recording from the microphone.
        /// </summary>
        public class Microphone : BasePermission
        {
        }
    }

    /// <summary>
    /// A permission's status.
    /// </summary>
    public enum PermissionStatus
    {
        /// <summary>Not known.</summary>
        Unknown,
        /// <summary>Refused.</summary>
        Denied,
        /// <summary>Turned off.</summary>
        Disabled,
        /// <summary>Granted.</summary>
        Granted,
        /// <summary>Limited.</summary>
        Restricted
    }
}
