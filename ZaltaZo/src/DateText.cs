/*
 * Converts DateTime values to and from text. It produces a dash-separated storage form and display
 * strings chosen by AppResources.CultureTxt ("en", "es", "fr" or other), with weekday and month
 * names taken from AppResources. The relative formatters compare against DateTime.Today, so the
 * same date renders differently from day to day. Custom format strings here have a space after the
 * colon, so their results begin with a space. Their slashes and colons are the current culture's
 * date and time separators.
 */
using System;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    public static class DateText
    {
        /// <summary>
        /// Drops the time part: 7 March 2024 14:05 gives "2024-03-07", which TextFieldToDate reads
        /// back as three parts.
        /// </summary>
        public static string DateToTextField(DateTime date)
        {
            return date.Date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Keeps only minute precision, e.g. "2024-03-07-14-05"; seconds are lost, and
        /// TextFieldToDate reads this back as five parts.
        /// </summary>
        public static string DateTimeToTextField(DateTime date)
        {
            return date.ToString("yyyy-MM-dd-HH-mm");
        }

        /// <summary>
        /// Splits on '-' and accepts exactly three parts (year, month, day) or five (adding hour
        /// and minute), with seconds set to zero. Null or empty input, any other part count, a
        /// non-numeric part, or an out-of-range value such as month 13 all return DateTime.MinValue
        /// instead of throwing.
        /// </summary>
        public static DateTime TextFieldToDate(string dateTxt)
        {
            if (string.IsNullOrEmpty(dateTxt))
            {
                return DateTime.MinValue;
            }

            try
            {
                var splitd = dateTxt.ToString().Split('-');
                if (splitd.Length == 3)
                {
                    return new DateTime(Convert.ToInt32(splitd[0]), Convert.ToInt32(splitd[1]), Convert.ToInt32(splitd[2]));
                }

                if (splitd.Length == 5)
                {
                    return new DateTime(Convert.ToInt32(splitd[0]), Convert.ToInt32(splitd[1]), Convert.ToInt32(splitd[2]), Convert.ToInt32(splitd[3]), Convert.ToInt32(splitd[4]), 00);
                }

                return DateTime.MinValue;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// For "en" the month comes first, e.g. " 03/07/24"; every other culture puts the day
        /// first, " 07/03/24".
        /// </summary>
        public static string ToTextDateShort(DateTime dateTime)
        {
            if (AppResources.CultureTxt == "en")
            {
                return string.Format("{0: MM/dd/yy}", dateTime);
            }

            return string.Format("{0: dd/MM/yy}", dateTime);
        }

        public static string ToTextTime(DateTime dateTime)
        {
            return string.Format("{0: HH:mm}", dateTime);
        }

        /// <summary>
        /// A null value gives an empty string. For "fr" each colon becomes " h ", so 14:05 ends as
        /// "14 h 05". Other cultures append " h" after the time instead, giving "14:05 h".
        /// </summary>
        public static string ToTextDateTimeComplete(DateTime? dateTime)
        {
            if (!dateTime.HasValue)
            {
                return string.Empty;
            }

            if (AppResources.CultureTxt == "en")
            {
                return string.Format("{0: MM/dd/yy - HH:mm}", dateTime.Value) + " h";
            }

            if (AppResources.CultureTxt == "fr")
            {
                return string.Format("{0: dd/MM/yy - HH:mm}", dateTime.Value).Replace(":", " h ");
            }

            return string.Format("{0: dd/MM/yy - HH:mm}", dateTime.Value) + " h";
        }

        /// <summary>
        /// Returns the localized weekday name from AppResources for the date's DayOfWeek.
        /// </summary>
        public static string GetDateOfWeek(DateTime dateTime)
        {
            string dayOfWeek;
            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    dayOfWeek = AppResources.DateTextFriday;
                    break;
                case DayOfWeek.Monday:
                    dayOfWeek = AppResources.DateTextMonday;
                    break;
                case DayOfWeek.Saturday:
                    dayOfWeek = AppResources.DateTextSaturday;
                    break;
                case DayOfWeek.Sunday:
                    dayOfWeek = AppResources.DateTextSunday;
                    break;
                case DayOfWeek.Thursday:
                    dayOfWeek = AppResources.DateTextThursday;
                    break;
                case DayOfWeek.Tuesday:
                    dayOfWeek = AppResources.DateTextTuesday;
                    break;
                case DayOfWeek.Wednesday:
                    dayOfWeek = AppResources.DateTextWednesday;
                    break;
                default:
                    dayOfWeek = string.Empty;
                    break;
            }

            return dayOfWeek;
        }

        /// <summary>
        /// Maps month number 1 to 12 to its localized name from AppResources.
        /// </summary>
        public static string GetMonthName(DateTime dateTime)
        {
            switch (dateTime.Month)
            {
                case 1:
                    return AppResources.DateJanuary;
                case 2:
                    return AppResources.DateFebruary;
                case 3:
                    return AppResources.DateMarch;
                case 4:
                    return AppResources.DateApril;
                case 5:
                    return AppResources.DateMay;
                case 6:
                    return AppResources.DateJune;
                case 7:
                    return AppResources.DateJuly;
                case 8:
                    return AppResources.DateAugust;
                case 9:
                    return AppResources.DateSeptember;
                case 10:
                    return AppResources.DateOctober;
                case 11:
                    return AppResources.DateNovember;
                case 12:
                    return AppResources.DateDecember;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds a heading for a date. Today, Today+1 and Today+2 get their relative label
        /// followed by " - ", then the weekday and day without the year. Any other date gets
        /// weekday, day, month and year. "en" puts the month before the day with commas, "es" joins
        /// the parts with "de" and lower-cases the month, and other cultures use plain spaces.
        /// </summary>
        public static string ToTextDateTimeGroup(DateTime dateTime)
        {
            var dateComparation = DateTime.Today;
            // Holds Today plus one day, which is matched to the tomorrow label.
            var yesterday = dateComparation.AddDays(1);
            var dayAfterTom = dateComparation.AddDays(2);
            var txt = string.Empty;
            // Compares day, month and year separately, so the time of day is ignored.
            if (dateTime.Day == dateComparation.Day && dateTime.Month == dateComparation.Month && dateTime.Year == dateComparation.Year)
            {
                txt = AppResources.DateTextToday + " - ";
            }
            else if (dateTime.Day == yesterday.Day && dateTime.Month == yesterday.Month && dateTime.Year == yesterday.Year)
            {
                txt = AppResources.DateTextTomorrow + " - ";
            }
            else if (dateTime.Day == dayAfterTom.Day && dateTime.Month == dayAfterTom.Month && dateTime.Year == dayAfterTom.Year)
            {
                txt = AppResources.DateTextAfterTomorrow + " - ";
            }

            // An empty txt means none of the three relative days matched, so the full date with
            // year is written. Otherwise the label is kept and the year is left out.
            if (string.IsNullOrEmpty(txt))
            {
                if (AppResources.CultureTxt == "en")
                {
                    txt = string.Format("{0}, {1} {2}, {3}", GetDateOfWeek(dateTime), GetMonthName(dateTime), dateTime.Day, dateTime.Year);
                }
                else if (AppResources.CultureTxt == "es")
                {
                    // The month name is lower-cased mid-sentence, while the weekday keeps the
                    // casing of its resource.
                    txt = string.Format("{0} {1} de {2} de {3}", GetDateOfWeek(dateTime), dateTime.Day, GetMonthName(dateTime).ToLower(), dateTime.Year);
                }
                else
                {
                    txt = string.Format("{0} {1} {2} {3}", GetDateOfWeek(dateTime), dateTime.Day, GetMonthName(dateTime).ToLower(), dateTime.Year);
                }
            }
            else
            {
                if (AppResources.CultureTxt == "en")
                {
                    txt += string.Format("{0}, {1} {2}", GetDateOfWeek(dateTime), GetMonthName(dateTime), dateTime.Day);
                }
                else if (AppResources.CultureTxt == "es")
                {
                    txt += string.Format("{0} {1} de {2}", GetDateOfWeek(dateTime), dateTime.Day, GetMonthName(dateTime).ToLower());
                }
                else
                {
                    txt += string.Format("{0} {1} {2}", GetDateOfWeek(dateTime), dateTime.Day, GetMonthName(dateTime).ToLower());
                }
            }

            return txt;
        }

        /// <summary>
        /// Builds a short timestamp. Today shows only the time, and yesterday shows its label. A
        /// date later than midnight eight days before today shows its weekday name. Anything older
        /// shows day and month without the year, month first for "en". The test is only 'later
        /// than', so future dates other than today also get a weekday name.
        /// </summary>
        public static string ToTextDateTime(DateTime dateTime)
        {
            var dateComparation = DateTime.Today;
            var yesterday = dateComparation.AddDays(-1);
            // With Today on 15 March, the limit is 7 March 00:00. So 7 March 09:30 still shows its
            // weekday, while 6 March falls to the day/month branch.
            var limitWeek = DateTime.Today.AddDays(-8);

            if (dateTime.Day == dateComparation.Day && dateTime.Month == dateComparation.Month && dateTime.Year == dateComparation.Year)
            {
                return string.Format("{0: HH:mm}", dateTime);
            }
            else if (dateTime.Day == yesterday.Day && dateTime.Month == yesterday.Month && dateTime.Year == yesterday.Year)
            {
                return AppResources.DateTextYesterday;
            }
            else if (dateTime > limitWeek)
            {
                switch (dateTime.DayOfWeek)
                {
                    case DayOfWeek.Friday:
                        return AppResources.DateTextFriday;

                    case DayOfWeek.Monday:
                        return AppResources.DateTextMonday;

                    case DayOfWeek.Saturday:
                        return AppResources.DateTextSaturday;

                    case DayOfWeek.Sunday:
                        return AppResources.DateTextSunday;

                    case DayOfWeek.Thursday:
                        return AppResources.DateTextThursday;

                    case DayOfWeek.Tuesday:
                        return AppResources.DateTextTuesday;

                    case DayOfWeek.Wednesday:
                        return AppResources.DateTextWednesday;

                    default:
                        if (AppResources.CultureTxt == "en")
                        {
                            return string.Format("{0: MM/dd}", dateTime);
                        }

                        return string.Format("{0: dd/MM}", dateTime);
                }
            }
            else
            {
                if (AppResources.CultureTxt == "en")
                {
                    return string.Format("{0: MM/dd}", dateTime);
                }

                return string.Format("{0: dd/MM}", dateTime);
            }
        }


        /// <summary>
        /// Uses the same ranges as ToTextDateTime, but today gives its label instead of the time,
        /// and older dates show the year only when it differs from the current one.
        /// </summary>
        public static string ToTextDate(DateTime dateTime)
        {
            var dateComparation = DateTime.Today;
            var yesterday = dateComparation.AddDays(-1);
            var limitWeek = DateTime.Today.AddDays(-8);

            if (dateTime.Day == dateComparation.Day && dateTime.Month == dateComparation.Month && dateTime.Year == dateComparation.Year)
            {
                return AppResources.DateTextToday;
            }
            else if (dateTime.Day == yesterday.Day && dateTime.Month == yesterday.Month && dateTime.Year == yesterday.Year)
            {
                return AppResources.DateTextYesterday;
            }
            else if (dateTime > limitWeek)
            {
                switch (dateTime.DayOfWeek)
                {
                    case DayOfWeek.Friday:
                        return AppResources.DateTextFriday;

                    case DayOfWeek.Monday:
                        return AppResources.DateTextMonday;

                    case DayOfWeek.Saturday:
                        return AppResources.DateTextSaturday;

                    case DayOfWeek.Sunday:
                        return AppResources.DateTextSunday;

                    case DayOfWeek.Thursday:
                        return AppResources.DateTextThursday;

                    case DayOfWeek.Tuesday:
                        return AppResources.DateTextTuesday;

                    case DayOfWeek.Wednesday:
                        return AppResources.DateTextWednesday;

                    default:
                        if (AppResources.CultureTxt == "en")
                        {
                            return string.Format("{0: MM/dd/y}", dateTime);
                        }

                        return string.Format("{0: dd/MM/y}", dateTime);
                }
            }
            else if (dateTime.Year == dateComparation.Year)
            {
                if (AppResources.CultureTxt == "en")
                {
                    return string.Format("{0: MM/dd}", dateTime);
                }

                return string.Format("{0: dd/MM}", dateTime);
            }
            else
            {
                if (AppResources.CultureTxt == "en")
                {
                    // The single "y" specifier writes the year without century or leading zero,
                    // e.g. 2024 as 24 and 2005 as 5.
                    return string.Format("{0: MM/dd/y}", dateTime);
                }

                return string.Format("{0: dd/MM/y}", dateTime);
            }
        }

        /// <summary>
        /// Joins weekday, day number and month name by culture, with no year: "es" as weekday day
        /// de month, "en" as weekday month day, and "fr" as weekday day month. Any other culture
        /// returns an empty string. The names keep their resource casing.
        /// </summary>
        public static string DateToTextLong(DateTime dateTime)
        {
            var dayOfWeek = string.Empty;
            var month = string.Empty;
            switch (dateTime.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    dayOfWeek = AppResources.DateTextFriday;
                    break;
                case DayOfWeek.Monday:
                    dayOfWeek = AppResources.DateTextMonday;
                    break;
                case DayOfWeek.Saturday:
                    dayOfWeek = AppResources.DateTextSaturday;
                    break;
                case DayOfWeek.Sunday:
                    dayOfWeek = AppResources.DateTextSunday;
                    break;
                case DayOfWeek.Thursday:
                    dayOfWeek = AppResources.DateTextThursday;
                    break;
                case DayOfWeek.Tuesday:
                    dayOfWeek = AppResources.DateTextTuesday;
                    break;
                case DayOfWeek.Wednesday:
                    dayOfWeek = AppResources.DateTextWednesday;
                    break;
                default:
                    dayOfWeek = string.Empty;
                    break;
            }

            switch (dateTime.Month)
            {
                case 1:
                    month = AppResources.DateJanuary;
                    break;
                case 2:
                    month = AppResources.DateFebruary;
                    break;
                case 3:
                    month = AppResources.DateMarch;
                    break;
                case 4:
                    month = AppResources.DateApril;
                    break;
                case 5:
                    month = AppResources.DateMay;
                    break;
                case 6:
                    month = AppResources.DateJune;
                    break;
                case 7:
                    month = AppResources.DateJuly;
                    break;
                case 8:
                    month = AppResources.DateAugust;
                    break;
                case 9:
                    month = AppResources.DateSeptember;
                    break;
                case 10:
                    month = AppResources.DateOctober;
                    break;
                case 11:
                    month = AppResources.DateNovember;
                    break;
                case 12:
                    month = AppResources.DateDecember;
                    break;
                default:
                    month = string.Empty;
                    break;
            }

            switch (AppResources.CultureTxt)
            {
                case "es":
                    return dayOfWeek + " " + dateTime.Day.ToString() + " de " + month;
                case "en":
                    return dayOfWeek + " " + month + " " + dateTime.Day.ToString();
                case "fr":
                    return dayOfWeek + " " + dateTime.Day.ToString() + " " + month;
                default:
                    return string.Empty;
            }
        }
    }
}
