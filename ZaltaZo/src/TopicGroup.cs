/*
 * A SQLite row in TopicGroups that links a topic key to a group key and records the group's type
 * id. Both link columns are indexed, so lookups by topic or by group can use an index.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace ZaltaZo
{
    [Table("TopicGroups")]
    public class TopicGroup
    {
        public const string NameTable = "TopicGroups";
        [PrimaryKey]
        public string Key { get; set; }

        [Indexed]
        public string KeyTopic { get; set; }
        public string IdTypeGroup { get; set; }

        [Indexed]
        public string KeyGroup { get; set; }
    }
}
