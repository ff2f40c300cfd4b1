/*
 * Defines a fixed list of preset durations, from 15 minutes to one year plus a no-duration entry,
 * each identified by a string id "1" to "32". Each preset is shown as a lowercased label built
 * from a numeral and an AppResources unit word. GetOptions lists the labels, GetId maps a chosen
 * label to its id, GetText maps a stored id back to its label, and GetDurationMinutes turns an id
 * into a minute count. The three lookups are parallel if-chains over the same presets. Adding a
 * preset therefore means adding an id getter, a text getter, a branch in each chain and an entry
 * in GetOptions.
 */
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public class DurationEnum
    {
        /// <summary>
        /// Ids are strings compared with ==, so "1" and "01" are different ids. Ids go up in size
        /// order from "1" (15 minutes) to "16" (10 hours), then jump to the no-duration entry.
        /// </summary>
        public static string Get15MinutesId()
        {
            return "1";
        }
        public static string Get30MinutesId()
        {
            return "2";
        }
        public static string Get45MinutesId()
        {
            return "3";
        }
        public static string Get1HourId()
        {
            return "4";
        }
        public static string Get1HourAndHalfId()
        {
            return "5";
        }
        public static string Get2HoursId()
        {
            return "6";
        }
        public static string Get2HoursAndHalfId()
        {
            return "7";
        }
        public static string Get3HoursId()
        {
            return "8";
        }
        public static string Get3HoursAndHalfId()
        {
            return "9";
        }
        public static string Get4HoursId()
        {
            return "10";
        }
        public static string Get5HoursId()
        {
            return "11";
        }
        public static string Get6HoursId()
        {
            return "12";
        }
        public static string Get7HoursId()
        {
            return "13";
        }
        public static string Get8HoursId()
        {
            return "14";
        }
        public static string Get9HoursId()
        {
            return "15";
        }
        public static string Get10HoursId()
        {
            return "16";
        }
        /// <summary>
        /// The no-duration entry takes id "17", between 10 hours ("16") and 12 hours ("18"), so id
        /// order does not follow length; GetDurationMinutes gives the value to order durations by.
        /// </summary>
        public static string GetWithoutDurationId()
        {
            return "17";
        }
        public static string Get12HoursId()
        {
            return "18";
        }
        /// <summary>
        /// Day, week, month and year ids continue in size order from "19" (1 day) to "32" (1 year).
        /// </summary>
        public static string Get1DayId()
        {
            return "19";
        }
        public static string Get2DayId()
        {
            return "20";
        }
        public static string Get3DayId()
        {
            return "21";
        }
        public static string Get4DayId()
        {
            return "22";
        }
        public static string Get1WeekId()
        {
            return "23";
        }
        public static string Get2WeekId()
        {
            return "24";
        }
        public static string Get3WeekId()
        {
            return "25";
        }
        public static string Get1MonthId()
        {
            return "26";
        }
        public static string Get2MonthId()
        {
            return "27";
        }
        public static string Get3MonthId()
        {
            return "28";
        }
        public static string Get4MonthId()
        {
            return "29";
        }
        public static string Get5MonthId()
        {
            return "30";
        }
        public static string Get6MonthId()
        {
            return "31";
        }
        public static string Get1YearId()
        {
            return "32";
        }
        
        /// <summary>
        /// Each label is a numeral, a space and a unit word from AppResources, lowercased as a
        /// whole with the current culture; if the unit resource held "Minutes", this would return
        /// "15 minutes".
        /// </summary>
        public static string Get15MinutesText()
        {
            return ("15 " + AppResources.Minutes).ToLower();
        }
        public static string Get30MinutesText()
        {
            return ("30 " + AppResources.Minutes).ToLower();
        }
        public static string Get45MinutesText()
        {
            return ("45 " + AppResources.Minutes).ToLower();
        }
        /// <summary>
        /// The singular resources Hour, Day, Week, Month and Year are used only with the numeral 1;
        /// the plural ones are used for every larger count.
        /// </summary>
        public static string Get1HourText()
        {
            return ("1 "+ AppResources.Hour).ToLower();
        }
        public static string Get1HourAndHalfText()
        {
            // Half-hour labels append the HourHalf word after the unit, as "1 " + Hour + " " +
            // HourHalf, and the whole string is then lowercased; the numeral shows only the whole
            // hours.
            return ("1 "+ AppResources.Hour + " "+ AppResources.HourHalf).ToLower();
        }
        public static string Get2HoursText()
        {
            return ("2 "+ AppResources.Hours).ToLower();
        }
        public static string Get2HoursAndHalfText()
        {
            return ("2 "+ AppResources.Hours + " "+ AppResources.HourHalf).ToLower();
        }
        public static string Get3HoursText()
        {
            return ("3 "+ AppResources.Hours).ToLower();
        }
        public static string Get3HoursAndHalfText()
        {
            return ("3 "+ AppResources.Hours + " "+ AppResources.HourHalf).ToLower();
        }
        public static string Get4HoursText()
        {
            return ("4 "+ AppResources.Hours).ToLower();
        }
        public static string Get5HoursText()
        {
            return ("5 "+ AppResources.Hours).ToLower();
        }
        public static string Get6HoursText()
        {
            return ("6 "+ AppResources.Hours).ToLower();
        }
        public static string Get7HoursText()
        {
            return ("7 "+ AppResources.Hours).ToLower();
        }
        public static string Get8HoursText()
        {
            return ("8 "+ AppResources.Hours).ToLower();
        }
        public static string Get9HoursText()
        {
            return ("9 "+ AppResources.Hours).ToLower();
        }
        public static string Get10HoursText()
        {
            return ("10 "+ AppResources.Hours).ToLower();
        }
        /// <summary>
        /// The only label that is neither built from a numeral nor lowercased, so it appears
        /// exactly as stored in DurationEmpty.
        /// </summary>
        public static string GetWithoutDurationText()
        {
            return AppResources.DurationEmpty;
        }
        public static string Get12HoursText()
        {
            // There is no 11-hour preset, so the labels skip from 10 to 12 hours, and id "18"
            // follows the no-duration id "17".
            return ("12 "+AppResources.Hours).ToLower();
        }
        public static string Get1DayText()
        {
            return ("1 "+ AppResources.Day).ToLower();
        }
        public static string Get2DayText()
        {
            return ("2 "+ AppResources.Days).ToLower();
        }
        public static string Get3DayText()
        {
            return ("3 "+ AppResources.Days).ToLower();
        }
        public static string Get4DayText()
        {
            return ("4 "+ AppResources.Days).ToLower();
        }
        public static string Get1WeekText()
        {
            return ("1 "+ AppResources.Week).ToLower();
        }
        public static string Get2WeekText()
        {
            return ("2 "+  AppResources.Weeks).ToLower();
        }
        public static string Get3WeekText()
        {
            return ("3 "+  AppResources.Weeks).ToLower();
        }
        public static string Get1MonthText()
        {
            return ("1 "+ AppResources.Month).ToLower();
        }
        public static string Get2MonthText()
        {
            return ("2 "+ AppResources.Months).ToLower();
        }
        public static string Get3MonthText()
        {
            return ("3 "+ AppResources.Months).ToLower();
        }
        public static string Get4MonthText()
        {
            return ("4 "+ AppResources.Months).ToLower();
        }
        public static string Get5MonthText()
        {
            return ("5 "+ AppResources.Months).ToLower();
        }
        public static string Get6MonthText()
        {
            return ("6 "+ AppResources.Months).ToLower();
        }
        public static string Get1YearText()
        {
            return ("1 "+ AppResources.Year).ToLower();
        }

        /// <summary>
        /// Lists the no-duration label first and every other preset from shortest to longest, which
        /// is not id order because id "17" would otherwise fall between 10 and 12 hours. An array
        /// index therefore cannot be used as an id, and selections go through GetId. The array
        /// holds all 32 presets and is rebuilt on each call.
        /// </summary>
        public static string[] GetOptions()
        {
            return new string[] {
                GetWithoutDurationText(),
                Get15MinutesText(),
                Get30MinutesText(),
                Get45MinutesText(),
                Get1HourText(),
                Get1HourAndHalfText(),
                Get2HoursText(),
                Get2HoursAndHalfText(),
                Get3HoursText(),
                Get3HoursAndHalfText(),
                Get4HoursText(),
                Get5HoursText(),
                Get6HoursText(),
                Get7HoursText(),
                Get8HoursText(),
                Get9HoursText(),
                Get10HoursText(),
                Get12HoursText(),
                Get1DayText(),
                Get2DayText(),
                Get3DayText(),
                Get4DayText(),
                Get1WeekText(),
                Get2WeekText(),
                Get3WeekText(),
                Get1MonthText(),
                Get2MonthText(),
                Get3MonthText(),
                Get4MonthText(),
                Get5MonthText(),
                Get6MonthText(),
                Get1YearText()
            };
        }
        
        /// <summary>
        /// Compares the given label with each preset's label, regenerated at every check, until one
        /// matches, then returns that preset's id. Matching is exact and case-sensitive, so the
        /// text must come from GetOptions or GetText under the same resources and culture. A label
        /// built while another culture was active returns string.Empty. If two presets ever
        /// produced the same label, the earlier branch would win.
        /// </summary>
        public static string GetId(string textSate)
        {
            if (textSate == GetWithoutDurationText())
            {
                return GetWithoutDurationId();
            }
            else if (textSate == Get15MinutesText())
            {
                return Get15MinutesId();
            }
            else if (textSate == Get30MinutesText())
            {
                return Get30MinutesId();
            }
            else if (textSate == Get45MinutesText())
            {
                return Get45MinutesId();
            }
            else if (textSate == Get1HourText())
            {
                return Get1HourId();
            }
            else if (textSate == Get1HourAndHalfText())
            {
                return Get1HourAndHalfId();
            }
            else if (textSate == Get2HoursText())
            {
                return Get2HoursId();
            }
            else if (textSate == Get2HoursAndHalfText())
            {
                return Get2HoursAndHalfId();
            }
            else if (textSate == Get3HoursText())
            {
                return Get3HoursId();
            }
            else if (textSate == Get3HoursAndHalfText())
            {
                return Get3HoursAndHalfId();
            }
            else if (textSate == Get4HoursText())
            {
                return Get4HoursId();
            }
            else if (textSate == Get5HoursText())
            {
                return Get5HoursId();
            }
            else if (textSate == Get6HoursText())
            {
                return Get6HoursId();
            }
            else if (textSate == Get7HoursText())
            {
                return Get7HoursId();
            }
            else if (textSate == Get8HoursText())
            {
                return Get8HoursId();
            }
            else if (textSate == Get9HoursText())
            {
                return Get9HoursId();
            }
            else if (textSate == Get10HoursText())
            {
                return Get10HoursId();
            }
            else if (textSate == Get12HoursText())
            {
                return Get12HoursId();
            }
            else if (textSate == Get1DayText())
            {
                return Get1DayId();
            }
            else if (textSate == Get2DayText())
            {
                return Get2DayId();
            }
            else if (textSate == Get3DayText())
            {
                return Get3DayId();
            }
            else if (textSate == Get4DayText())
            {
                return Get4DayId();
            }
            else if (textSate == Get1WeekText())
            {
                return Get1WeekId();
            }
            else if (textSate == Get2WeekText())
            {
                return Get2WeekId();
            }
            else if (textSate == Get3WeekText())
            {
                return Get3WeekId();
            }
            else if (textSate == Get1MonthText())
            {
                return Get1MonthId();
            }
            else if (textSate == Get2MonthText())
            {
                return Get2MonthId();
            }
            else if (textSate == Get3MonthText())
            {
                return Get3MonthId();
            }
            else if (textSate == Get4MonthText())
            {
                return Get4MonthId();
            }
            else if (textSate == Get5MonthText())
            {
                return Get5MonthId();
            }
            else if (textSate == Get6MonthText())
            {
                return Get6MonthId();
            }
            else if (textSate == Get1YearText())
            {
                return Get1YearId();
            }
            // No preset matched, so the caller gets an empty string rather than an exception;
            // GetText returns string.Empty for that value and GetDurationMinutes returns 0.
            return string.Empty;
        }
        /// <summary>
        /// The reverse of GetId: it walks the same presets and returns the label for the id that
        /// matches, or string.Empty for null, empty or unknown ids. For example, "5" gives the
        /// lowercased one-and-a-half-hour label.
        /// </summary>
        public static string GetText(string id)
        {
            if (id == GetWithoutDurationId())
            {
                return GetWithoutDurationText();
            }
            else if (id == Get15MinutesId())
            {
                return Get15MinutesText();
            }
            else if (id == Get30MinutesId())
            {
                return Get30MinutesText();
            }
            else if (id == Get45MinutesId())
            {
                return Get45MinutesText();
            }
            else if (id == Get1HourId())
            {
                return Get1HourText();
            }
            else if (id == Get1HourAndHalfId())
            {
                return Get1HourAndHalfText();
            }
            else if (id == Get2HoursId())
            {
                return Get2HoursText();
            }
            else if (id == Get2HoursAndHalfId())
            {
                return Get2HoursAndHalfText();
            }
            else if (id == Get3HoursId())
            {
                return Get3HoursText();
            }
            else if (id == Get3HoursAndHalfId())
            {
                return Get3HoursAndHalfText();
            }
            else if (id == Get4HoursId())
            {
                return Get4HoursText();
            }
            else if (id == Get5HoursId())
            {
                return Get5HoursText();
            }
            else if (id == Get6HoursId())
            {
                return Get6HoursText();
            }
            else if (id == Get7HoursId())
            {
                return Get7HoursText();
            }
            else if (id == Get8HoursId())
            {
                return Get8HoursText();
            }
            else if (id == Get9HoursId())
            {
                return Get9HoursText();
            }
            else if (id == Get10HoursId())
            {
                return Get10HoursText();
            }
            else if (id == Get12HoursId())
            {
                return Get12HoursText();
            }
            else if (id == Get1DayId())
            {
                return Get1DayText();
            }
            else if (id == Get2DayId())
            {
                return Get2DayText();
            }
            else if (id == Get3DayId())
            {
                return Get3DayText();
            }
            else if (id == Get4DayId())
            {
                return Get4DayText();
            }
            else if (id == Get1WeekId())
            {
                return Get1WeekText();
            }
            else if (id == Get2WeekId())
            {
                return Get2WeekText();
            }
            else if (id == Get3WeekId())
            {
                return Get3WeekText();
            }
            else if (id == Get1MonthId())
            {
                return Get1MonthText();
            }
            else if (id == Get2MonthId())
            {
                return Get2MonthText();
            }
            else if (id == Get3MonthId())
            {
                return Get3MonthText();
            }
            else if (id == Get4MonthId())
            {
                return Get4MonthText();
            }
            else if (id == Get5MonthId())
            {
                return Get5MonthText();
            }
            else if (id == Get6MonthId())
            {
                return Get6MonthText();
            }
            else if (id == Get1YearId())
            {
                return Get1YearText();
            }

            return string.Empty;
        }
        /// <summary>
        /// Converts an id into a length in minutes, returned as a double. It uses fixed counts
        /// rather than calendar arithmetic, so the result does not depend on the current date. Both
        /// the no-duration id and any unrecognized id yield 0, so a zero result cannot tell the two
        /// apart.
        /// </summary>
        public static double GetDurationMinutes(string id)
        {
            if (id == GetWithoutDurationId())
            {
                return 0;
            }
            else if (id == Get15MinutesId())
            {
                return 15;
            }
            else if (id == Get30MinutesId())
            {
                return 30;
            }
            else if (id == Get45MinutesId())
            {
                return 45;
            }
            else if (id == Get1HourId())
            {
                // Hour-based values are hours times 60: 1.5 hours gives 90, 3.5 hours gives 210,
                // and 12 hours gives 720.
                return 60;
            }
            else if (id == Get1HourAndHalfId())
            {
                return 90;
            }
            else if (id == Get2HoursId())
            {
                return 120;
            }
            else if (id == Get2HoursAndHalfId())
            {
                return 150;
            }
            else if (id == Get3HoursId())
            {
                return 180;
            }
            else if (id == Get3HoursAndHalfId())
            {
                return 210;
            }
            else if (id == Get4HoursId())
            {
                // Whole hours from 4 to 10 step by 60 minutes: 4 hours is 240 and 10 hours is 600.
                return 240;
            }
            else if (id == Get5HoursId())
            {
                return 300;
            }
            else if (id == Get6HoursId())
            {
                return 360;
            }
            else if (id == Get7HoursId())
            {
                return 420;
            }
            else if (id == Get8HoursId())
            {
                return 480;
            }
            else if (id == Get9HoursId())
            {
                return 540;
            }
            else if (id == Get10HoursId())
            {
                return 600;
            }
            else if (id == Get12HoursId())
            {
                return 720;
            }
            else if (id == Get1DayId())
            {
                // Day values are multiples of 1440 (24 x 60): 2 days is 2880, 3 days is 4320 and 4
                // days is 5760.
                return 1440;
            }
            else if (id == Get2DayId())
            {
                return 2880;
            }
            else if (id == Get3DayId())
            {
                return 4320;
            }
            else if (id == Get4DayId())
            {
                return 5760;
            }
            else if (id == Get1WeekId())
            {
                // Week values are multiples of 10080 (7 x 1440): 2 weeks is 20160 and 3 weeks is
                // 30240.
                return 10080;
            }
            else if (id == Get2WeekId())
            {
                return 20160;
            }
            else if (id == Get3WeekId())
            {
                return 30240;
            }
            else if (id == Get1MonthId())
            {
                // Month values are fixed day counts times 1440 rather than calendar months: 40320
                // is 28 days, 90720 is 63 days and 131040 is 91 days.
                return 40320;
            }
            else if (id == Get2MonthId())
            {
                return 90720;
            }
            else if (id == Get3MonthId())
            {
                return 131040;
            }
            else if (id == Get4MonthId())
            {
                // 171360 is 119 days, 221760 is 154 days and 262080 is 182 days, each times 1440.
                return 171360;
            }
            else if (id == Get5MonthId())
            {
                return 221760;
            }
            else if (id == Get6MonthId())
            {
                return 262080;
            }
            else if (id == Get1YearId())
            {
                // 524160 minutes is 364 days (364 x 1440), which is exactly 52 weeks.
                return 524160;
            }
            // Fallback for ids outside "1" to "32", including the string.Empty that GetId returns
            // on a failed match.
            return 0;
        }
    }
}
