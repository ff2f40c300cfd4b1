using System;

namespace ZaltaZo
{
    /// <summary>
    /// The phone's calendar, implemented by the platform and resolved through DependencyService.
    /// </summary>
    public interface ICalendarService
    {
        /// <summary>
        /// Adds an entry and returns whether it was added and the id the calendar gave it.
        /// </summary>
        (bool, string) AddEventToCalendar(DateTime start, DateTime end, string title, string description, string keyGroup);

        /// <summary>
        /// Removes the entry with this id, added for this group at this start and end.
        /// </summary>
        void DeleteEventId(string calendarId, DateTime start, DateTime end, string keyGroup);
    }
}
