/*
 * Defines six time units, minutes through years, as fixed string ids "1" to "6" paired with labels
 * from AppResources, and converts between them. GetOptions lists the labels smallest unit first.
 * GetId maps a chosen label back to its id, and GetText maps a stored id to its label. Both return
 * string.Empty for anything unrecognized.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class Duration2Enum
    {
        /// <summary>
        /// Ids run days, weeks, months, years, then hours and minutes, which is not size order, so
        /// ids carry no ordering meaning.
        /// </summary>
        public static string GetDaysId()
        {
            return "1";
        }
        public static string GetWeeksId()
        {
            return "2";
        }
        public static string GetMonthsId()
        {
            return "3";
        }
        public static string GetYearsId()
        {
            return "4";
        }
        public static string GetHoursId()
        {
            return "5";
        }
        public static string GetMinutesId()
        {
            return "6";
        }
        
        public static string GetDaysText()
        {
            return AppResources.CalendarDays;
        }
        public static string GetWeeksText()
        {
            return AppResources.CalendarWeeks;
        }
        public static string GetMonthsText()
        {
            return AppResources.CalendarMonths;
        }
        public static string GetYearsText()
        {
            return AppResources.CalendarYears;
        }
        public static string GetHoursText()
        {
            // Capitalizes only the first character of the hours label, so "hours" becomes "Hours";
            // the day-to-year labels are used exactly as stored. Substring(0,1) throws on an empty
            // string, so the resource must have at least one character.
            return AppResources.Hours.Substring(0,1).ToUpper()+ AppResources.Hours.Substring(1);
        }
        public static string GetMinutesText()
        {
            return AppResources.Minutes.Substring(0, 1).ToUpper()+ AppResources.Minutes.Substring(1);
        }
        
        /// <summary>
        /// Smallest unit first, unlike the id order, so an array index is not an id and selections
        /// must go through GetId.
        /// </summary>
        public static string[] GetOptions()
        {
            return new string[] {
                GetMinutesText(),
                GetHoursText(),
                GetDaysText(),
                GetWeeksText(),
                GetMonthsText(),
                GetYearsText()
            };
        }
        
        /// <summary>
        /// The hours and minutes labels are rebuilt with a capital first letter on each call, so a
        /// label such as "hours" does not match and yields string.Empty.
        /// </summary>
        public static string GetId(string textSate)
        {
            if (textSate == GetDaysText())
            {
                return GetDaysId();
            }
            else if (textSate == GetWeeksText())
            {
                return GetWeeksId();
            }
            else if (textSate == GetMonthsText())
            {
                return GetMonthsId();
            }
            else if (textSate == GetYearsText())
            {
                return GetYearsId();
            }
            else if (textSate == GetHoursText())
            {
                return GetHoursId();
            }
            else if (textSate == GetMinutesText())
            {
                return GetMinutesId();
            }
            return string.Empty;
        }
        public static string GetText(string id)
        {
            if (id == GetDaysId())
            {
                return GetDaysText();
            }
            else if (id == GetWeeksId())
            {
                return GetWeeksText();
            }
            else if (id == GetMonthsId())
            {
                return GetMonthsText();
            }
            else if (id == GetYearsId())
            {
                return GetYearsText();
            }
            else if (id == GetHoursId())
            {
                return GetHoursText();
            }
            else if (id == GetMinutesId())
            {
                return GetMinutesText();
            }

            return string.Empty;
        }
    }
}
