/*
 * Carries a group, alarm ids, an optional date and flags as navigation parameters, with no logic
 * or validation.
 */
using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    // Navigation Params
    public class AlarmParam
    {
        public IGroup Group { get; set; }

        public string IdAlarms { get; set; }

        public DateTime? DateAlarm { get; set; }

        public bool IsStarting { get; set; }

        public string NameColumnAlarmsId { get; set; }

        public bool SaveChanges { get; set; }
    }
}
