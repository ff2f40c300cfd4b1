/*
 * An observable collection of meetings, filled from the given items and labelled with a day
 * string.
 */
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace ZaltaZo
{
    public class MeetingGroup : ObservableCollection<Meeting>
    {
        public string WhenDay { get; set; }

        public MeetingGroup(string when, IEnumerable<Meeting> items) : base(items)
        {
            WhenDay = when;
        }
    }
}
