// Stands in for the phone's calendar behind the app's ICalendarService: the entries are kept in
// memory while the program runs, each with the id the calendar gave it.
using System;
using System.Collections.Generic;

namespace ZaltaZo.Host
{
    /// <summary>
    /// The phone's calendar.
    /// </summary>
    public sealed class DeviceCalendar : ICalendarService
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, CalendarEntry> _entries = new Dictionary<string, CalendarEntry>();
        private long _lastId;

        /// <summary>
        /// The entries in the calendar, by id.
        /// </summary>
        public IReadOnlyDictionary<string, CalendarEntry> Entries
        {
            get
            {
                lock (_lock)
                {
                    return new Dictionary<string, CalendarEntry>(_entries);
                }
            }
        }

        /// <inheritdoc/>
        public (bool, string) AddEventToCalendar(DateTime start, DateTime end, string title, string description, string keyGroup)
        {
            string id;
            lock (_lock)
            {
                id = (++_lastId).ToString();
                _entries[id] = new CalendarEntry(start, end, title, description, keyGroup);
            }

            Phone.Note($"[device] calendar: added #{id} {start:g}-{end:t} {title}");
            return (true, id);
        }

        /// <inheritdoc/>
        public void DeleteEventId(string calendarId, DateTime start, DateTime end, string keyGroup)
        {
            lock (_lock)
            {
                if (!_entries.Remove(calendarId))
                {
                    return;
                }
            }

            Phone.Note($"[device] calendar: deleted #{calendarId}");
        }
    }

    /// <summary>
    /// An entry in the phone's calendar.
    /// </summary>
    public sealed record CalendarEntry(DateTime Start, DateTime End, string Title, string Description, string KeyGroup);
}
