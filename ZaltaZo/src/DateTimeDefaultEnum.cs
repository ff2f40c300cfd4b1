/*
 * Defines five preset choices for a default date and time and converts between their forms. Each
 * preset has a fixed string id "1" to "5" and a label from AppResources. GetOptions lists the
 * labels, GetId turns a chosen label back into its id, and GetText turns a stored id into its
 * label. GetDateTimeDefault resolves an id into a concrete DateTime read from the local clock at
 * the moment of the call. Ids, not labels, are the values that stay the same when the resource
 * strings change.
 */
using ZaltaZo.Resx;
using System;

namespace ZaltaZo
{ 
    public class DateTimeDefaultEnum
    {
        /// <summary>
        /// Ids are string literals compared with ==, so callers must pass exactly "1" to "5";
        /// values such as "02" or " 2" match nothing.
        /// </summary>
        public static string GetWithoutDateTimeId()
        {
            return "1";
        }
        public static string GetOneHourPlusId()
        {
            return "2";
        }
        public static string GetTomorrow9Id()
        {
            return "3";
        }
        public static string GetTomorrow12Id()
        {
            return "4";
        }
        public static string GetToday12Id()
        {
            return "5";
        }
        
        public static string GetWithoutDateTimeText()
        {
            return AppResources.DateTimeDefault1;
        }
        public static string GetOneHourPlusText()
        {
            return AppResources.DateTimeDefault2;
        }
        public static string GetTomorrow9Text()
        {
            return AppResources.DateTimeDefault3;
        }
        public static string GetTomorrow12Text()
        {
            return AppResources.DateTimeDefault4;
        }
        public static string GetToday12Text()
        {
            return AppResources.DateTimeDefault5;
        }
 
        /// <summary>
        /// Checks the label against each preset in turn and returns the id of the first match. The
        /// comparison is ordinal and case-sensitive, and an unrecognized label returns string.Empty
        /// rather than throwing.
        /// </summary>
        public static string GetId(string textDatetime)
        {
            if (textDatetime == GetWithoutDateTimeText())
            {
                return GetWithoutDateTimeId();
            }
            else if (textDatetime == GetOneHourPlusText())
            {
                return GetOneHourPlusId();
            }
            else if (textDatetime == GetTomorrow9Text())
            {
                return GetTomorrow9Id();
            }
            else if (textDatetime == GetTomorrow12Text())
            {
                return GetTomorrow12Id();
            }
            else if (textDatetime == GetToday12Text())
            {
                return GetToday12Id();
            }
            return string.Empty;
        }
        public static string GetText(string idDatetime)
        {
            if (idDatetime == GetWithoutDateTimeId())
            {
                return GetWithoutDateTimeText();
            }
            else if (idDatetime == GetOneHourPlusId())
            {
                return GetOneHourPlusText();
            }
            else if (idDatetime == GetTomorrow9Id())
            {
                return GetTomorrow9Text();
            }
            else if (idDatetime == GetTomorrow12Id())
            {
                return GetTomorrow12Text();
            }
            else if (idDatetime == GetToday12Id())
            {
                return GetToday12Text();
            }

            return string.Empty;
        }
        /// <summary>
        /// The order here differs from id order because the today-at-noon label (id "5") sits
        /// third, so an array index cannot be turned into an id by arithmetic and must go through
        /// GetId.
        /// </summary>
        public static string[] GetOptions()
        {
            return new string[] {
                GetWithoutDateTimeText(),
                GetOneHourPlusText(),
                GetToday12Text(),
                GetTomorrow9Text(),
                GetTomorrow12Text()
            };
        }
        public static DateTime? GetDateTimeDefault(string idDatetime)
        {
            // Starts as null, so both the without-date id and any unrecognized id return null.
            DateTime? dateTimeReturn = new DateTime?();
            if (idDatetime == GetWithoutDateTimeId())
            {
                dateTimeReturn = null;
            }
            else if (idDatetime == GetOneHourPlusId())
            {
                // Adds an hour, then drops minutes and seconds: at 14:37:20 this gives 15:00:00
                // the same day, and at 23:10 the added hour rolls over to 00:00 the next day.
                DateTime dateTimeAux1 = DateTime.Now.AddHours(1);
                dateTimeReturn = new DateTime(dateTimeAux1.Year, dateTimeAux1.Month, dateTimeAux1.Day, dateTimeAux1.Hour, 0, 0);
            }
            else if (idDatetime == GetToday12Id())
            {
                // Always noon of the current date, even when called after noon, so the result can
                // lie in the past.
                DateTime dateTimeAux1 = DateTime.Today;
                dateTimeReturn = new DateTime(dateTimeAux1.Year, dateTimeAux1.Month, dateTimeAux1.Day, 12, 0, 0);
            }
            else if (idDatetime == GetTomorrow9Id())
            {
                // Only the date part of tomorrow is kept and the time is forced to 09:00, so a
                // call at 23:59 on a month's last day gives 09:00 on the 1st of the next month.
                DateTime dateTimeAux1 = DateTime.Now.AddDays(1);
                dateTimeReturn = new DateTime(dateTimeAux1.Year,dateTimeAux1.Month,dateTimeAux1.Day,9,0,0);
            }
            else if (idDatetime == GetTomorrow12Id())
            {
                DateTime dateTimeAux1 = DateTime.Now.AddDays(1);
                dateTimeReturn = new DateTime(dateTimeAux1.Year, dateTimeAux1.Month, dateTimeAux1.Day, 12, 0, 0);
            }

            return dateTimeReturn;
        }
    }
}
