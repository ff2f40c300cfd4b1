/*
 * Defines a SQLite row in the AlarmStandByRepeats table, keyed by Key; KeyOrigin is indexed so
 * queries that filter on it can use the index.
 */
using System;
using Newtonsoft.Json;
using ZaltaZo;
using SQLite;

namespace ZaltaZo
{
    [Table(NameTable)]
    public class AlarmStandByRepeat
    {
        [JsonIgnore]
        public const string NameTable = "AlarmStandByRepeats";

        [PrimaryKey]
        public string Key { get; set; }

        public int NotificationId { get; set; }

        [Indexed]
        public string KeyOrigin { get; set; }

        public DateTime WhenAlarm { get; set; }
    }
}
