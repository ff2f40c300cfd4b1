/*
 * Holds a fixed set of day cells for either a month grid of six rows of seven or a single week
 * row. The constructor argument picks the layout. It also holds the selected date and two date
 * commands, which are left for callers to assign. IsForMonth and IsForWeek derive the layout from
 * CountJours alone. GetColumn uses them to place a date in a Monday-first column.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace ZaltaZo
{
    public class CalendarThereIsDataViewModel
    {
        public ObservableCollection<CalendarThereIsData> ThereIsData { get; set; } = new ObservableCollection<CalendarThereIsData>();

        public Command<DateTime> DateSelectedCommand { get; set; }
        public Command<DateTime> MonthChangedCommand { get; set; }
        /// <summary>
        /// CountJours is the number of cells and CountRows the number of grid rows. 42 = 6 × 7 is
        /// enough for any month, since a 31-day month starting on a Sunday spans six Monday-first
        /// weeks.
        /// </summary>
        public int CountJours { get; set; }
        public int CountRows { get; set; }

        DateTime _dateSelected = DateTime.MinValue;

        public int LastDay { get; set; }

        /// <summary>
        /// Both flags depend on CountJours matching exactly. If it is set to any other value, both
        /// are false and GetColumn returns 0.
        /// </summary>
        public bool IsForMonth { get { return CountJours == 42; } }
        public bool IsForWeek { get { return CountJours == 7; } }

        public DateTime DateSelected
        {
            get { return _dateSelected; }
            set
            {
                // The setter only stores the value. No change notification is raised.
                if (value != _dateSelected)
                {
                    _dateSelected = value;

                }
            }
        }






        public CalendarThereIsDataViewModel(int type)
        {
            // Type 1 gives the month layout. Any other value, including 0 or negative values,
            // gives the week layout.
            if (type == 1)
            {
                CountJours = 42;
                CountRows = 6;
            }
            else
            {
                CountJours = 7;
                CountRows = 1;
            }

            // Cells are created once here, so the collection length equals CountJours. Each cell
            // starts as STATE_WITHOUTDATA.
            for (int i = 0; i < CountJours; i++)
            {
                CalendarThereIsData item = new CalendarThereIsData() { StateDay = CalendarThereIsData.STATE_WITHOUTDATA };
                ThereIsData.Add(item);
            }
            // The selected date starts at today, replacing the MinValue initializer.
            DateSelected = DateTime.Today;
        }

        /* Convertit le jour en fonction du premier jour de la Semaine (Lundi) */
        public int GetDayIndex(DateTime date)
        {
            // Example: a Sunday gives 6 and a Wednesday gives 2. The default branch catches only
            // values outside the DayOfWeek range.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return 0;
                case DayOfWeek.Tuesday:
                    return 1;
                case DayOfWeek.Wednesday:
                    return 2;
                case DayOfWeek.Thursday:
                    return 3;
                case DayOfWeek.Friday:
                    return 4;
                case DayOfWeek.Saturday:
                    return 5;
                case DayOfWeek.Sunday:
                    return 6;
                default:
                    return 0;
            }
        }

        public int GetColumn(DateTime date)
        {
            // In month mode the column is the Monday-first weekday index, the same result as
            // GetDayIndex.
            if (IsForMonth)
            {
                switch (date.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        return 0;
                    case DayOfWeek.Tuesday:
                        return 1;
                    case DayOfWeek.Wednesday:
                        return 2;
                    case DayOfWeek.Thursday:
                        return 3;
                    case DayOfWeek.Friday:
                        return 4;
                    case DayOfWeek.Saturday:
                        return 5;
                    case DayOfWeek.Sunday:
                        return 6;
                    default:
                        return 0;
                }
            }
            if (IsForWeek)
            {

                // In week mode, day is the first of the date's month, and offset becomes its
                // Monday-first weekday.
                var day = new DateTime(date.Year, date.Month, 1);
                int offset;
                switch (day.DayOfWeek)
                {
                    case DayOfWeek.Monday:
                        offset = 0;
                        break;
                    case DayOfWeek.Tuesday:
                        offset = 1;
                        break;
                    case DayOfWeek.Wednesday:
                        offset = 2;
                        break;
                    case DayOfWeek.Thursday:
                        offset = 3;
                        break;
                    case DayOfWeek.Friday:
                        offset = 4;
                        break;
                    case DayOfWeek.Saturday:
                        offset = 5;
                        break;
                    case DayOfWeek.Sunday:
                        offset = 6;
                        break;
                    default:
                        offset = 0;
                        break;
                }

                // Only dates from the 1st through the Sunday that ends the month's first week
                // return offset. All other dates return 0. Example: if the 1st is a Thursday
                // (offset 3), the range ends on the 4th, so the 1st to the 4th give 3 and the 5th
                // gives 0. A date carrying a time of day on that Sunday is later than midnight and
                // also gives 0.
                if (date >= day && date <= day.AddDays(6 - offset))
                    return offset;
                else
                    return 0;

            }
            // This is reached only when CountJours is neither 42 nor 7.
            return 0;
        }
    }

}
