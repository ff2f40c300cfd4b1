/*
 * Observable state of one calendar day cell: its display state, date, text and data flag. Changes
 * are raised through the ObservableObject base so bound views update. Changing StateDay or
 * DateBadge also raises a notification for the combined name "StateDayAndDate", so a binding on
 * that name refreshes when either part changes.
 */
using System;
using Xamarin.Forms;
using System.Runtime.CompilerServices;


namespace ZaltaZo
{
    public class CalendarThereIsData : ObservableObject
    {
        /// <summary>
        /// These are the ints that CalendarTextColorConverter switches on. Any other value gets its
        /// default colours.
        /// </summary>
        public const int STATE_WITHDATA = 1;
        public const int STATE_WITHOUTDATA = 2;
        public const int STATE_OUT = 3;
        public const int STATE_SELECTED = 4;

        /// <summary>
        /// Names of the StateDay values the calendar view model sets: a day with items (Up), a day
        /// without items (Down) and the selected day (Full). Int constants, as StateDay is an int.
        /// </summary>
        public static class StateDayTypeEnum
        {
            public const int State_Up = STATE_WITHDATA;
            public const int State_Down = STATE_WITHOUTDATA;
            public const int State_Full = STATE_SELECTED;
        }

        private int _stateDay;

        public int StateDay
        {
            get { return _stateDay; }
            set
            {
                // The equality guard means the extra "StateDayAndDate" notification fires only on
                // a real change.
                if (value != _stateDay)
                {
                    SetPropertyInterface(ref _stateDay, value);
                    this.NotifyPropertyChanged("StateDayAndDate");
                }
            }
        }
        /// <summary>
        /// The date starts as today's date, not as default(DateTime).
        /// </summary>
        private DateTime _dateBadge = DateTime.Today;

        public DateTime DateBadge
        {
            get { return _dateBadge; }
            set
            {
                if (value != _dateBadge)
                {
                    SetPropertyInterface(ref _dateBadge, value);
                    this.NotifyPropertyChanged("StateDayAndDate");
                }
            }
        }
        private string _text = String.Empty;

        public string Text
        {

            get { return _text; }
            set { SetPropertyInterface(ref _text, value); }
        }

        /// <summary>
        /// Unlike StateDay and DateBadge, Text and HasData raise no combined notification.
        /// </summary>
        private bool _hasData = false;

        public bool HasData
        {
            set { SetPropertyInterface(ref _hasData, value); }
            get { return _hasData; }

        }



    }

}
