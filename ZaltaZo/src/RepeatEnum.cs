/*
 * Pairs each repeat choice with a string id and a localized label read from the resource class at
 * each call. Ids "1" to "6" cover never, daily, weekly, monthly, yearly and personalized. Ids "7"
 * to "12" are the units a personalized repeat can use: days, weeks, months, years, hours and
 * minutes. Each getter stands alone and shares no state. Callers combine an id with its matching
 * text getter themselves.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class RepeatEnum
    {
        public static string GetNeverId()
        {
            return "1";
        }

        public static string GetEveryDayId()
        {
            return "2";
        }
        public static string GetEveryWeekId()
        {
            return "3";
        }
        public static string GetEveryMonthId()
        {
            return "4";
        }
        public static string GetEveryYearId()
        {
            return "5";
        }
        /// <summary>
        /// The personalized choice has its own id, "6", separate from the unit ids "7" to "12" that
        /// follow.
        /// </summary>
        public static string GetPersonalizedId()
        {
            return "6";
        }
        public static string GetPersonalizedDaysId()
        {
            return "7";
        }
        public static string GetPersonalizedWeeksId()
        {
            return "8";
        }
        public static string GetPersonalizedMonthsId()
        {
            return "9";
        }

        /// <summary>
        /// The ids are compared as strings, so this id is the two-character text "10", not the
        /// number 10.
        /// </summary>
        public static string GetPersonalizedYearsId()
        {
            return "10";
        }

        public static string GetPersonalizedHoursId()
        {
            return "11";
        }

        public static string GetPersonalizedMinutesId()
        {
            return "12";
        }



        public static string GetNeverText()
        {
            return Resx.AppResources.RepeatNever;
        }

        public static string GetEveryDayText()
        {
            return Resx.AppResources.RepeatEveryDay;
        }

        public static string GetEveryWeekText()
        {
            return Resx.AppResources.RepeatEveryWeek;
        }

        public static string GetEveryMonthText()
        {
            return Resx.AppResources.RepeatEveryMonth;
        }

        public static string GetEveryYearText()
        {
            return Resx.AppResources.RepeatEveryYear;
        }

        public static string GetPersonalizedText()
        {
            return Resx.AppResources.RepeatPersonalized;
        }

        public static string GetPersonalizedDaysText()
        {
            return Resx.AppResources.RepeatDays;
        }

        public static string GetPersonalizedWeeksText()
        {
            return Resx.AppResources.RepeatWeeks;
        }

        public static string GetPersonalizedMonthsText()
        {
            return Resx.AppResources.RepeatMonths;
        }

        public static string GetPersonalizedYearsText()
        {
            return Resx.AppResources.RepeatYears;
        }

        /// <summary>
        /// The hour and minute labels come from the general Hours and Minutes resources, not from
        /// Repeat-prefixed ones like the other units.
        /// </summary>
        public static string GetPersonalizedHoursText()
        {
            return Resx.AppResources.Hours;
        }

        public static string GetPersonalizedMinutesText()
        {
            // Like Hours above, this reads a shared resource and not a repeat-specific one.
            return Resx.AppResources.Minutes;
        }
    }
}
