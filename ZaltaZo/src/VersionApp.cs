/*
 * A SQLite table VersionApp holding one integer Version. Key defaults to "1", so every new
 * instance carries the same primary key unless Key is changed.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using Xamarin.Forms;

namespace ZaltaZo
{
    [Table("VersionApp")]
    public class VersionApp
    {
        [JsonIgnore]
        public const string NameTable = "VersionApp";
        [PrimaryKey]
        public string Key { get; set; } = "1";
        public int Version { get; set; }
    }
}
