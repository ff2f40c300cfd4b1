/*
 * Row of the SQLite Ids table pairing a string key with a long counter value, Next.
 */
using SQLite;
using Newtonsoft.Json;

namespace ZaltaZo
{
    [Table("Ids")]
    public class Ids
    {
        #region Keys
        [JsonIgnore]
        public const string NameTable = "Ids";

        [PrimaryKeyAttribute]
        public string Key { get; set; }
        public long Next { get; set; }
        #endregion
    }
}
