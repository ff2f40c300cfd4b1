/*
 * Defines a SQLite row in the AlarmStandBys table, keyed by the string Key, holding a notification
 * id, a message and two timestamps; it has no behaviour of its own.
 */
using System;
using Newtonsoft.Json;
using ZaltaZo;
using SQLite;

namespace ZaltaZo
{
    [Table(NameTable)]
    public class AlarmStandBy
    {
        [JsonIgnore]
        public const string NameTable = "AlarmStandBys";

        [PrimaryKey]
        public string Key { get; set; }

        public string IdTypeGroup { get; set; }

        public string KeyGroup { get; set; }

        public string IdAlarm { get; set; }

        public int NotificationId { get; set; }

        public string Message { get; set; }

        public DateTime WhenAlarm { get; set; }

        public DateTime WhenEvent { get; set; }
    }
}
