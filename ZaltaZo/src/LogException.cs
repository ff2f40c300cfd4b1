/*
 * A logged error with its time, message and a number for the server, stored in the LogExceptions
 * table.
 */
using ZaltaZo.Resx;
using SQLite;
using System;
using Newtonsoft.Json;

namespace ZaltaZo
{
    [Table("LogExceptions")]
    public class LogException
    {
        #region Keys

        [JsonIgnore]
        public const string NameTable = "LogExceptions";
        #endregion

        #region Properties
        public DateTime When { get; set; }
        public string Message { get; set; }
        //To send at server
        public string NumberEx { get; set; }

        /// <summary>
        /// Not stored; joins the full date-time, " - ", the number, ": " and the message.
        /// </summary>
        [Ignore]
        public string Text
        {
            get
            {
                return DateText.ToTextDateTimeComplete(When) + " - " + NumberEx + ": " + Message;
            }
        }
        #endregion
    }
}
