/*
 * SQLite row keyed by a server entry key; NameTable names its table and is marked JsonIgnore.
 */
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace ZaltaZo
{
    [Table(NameTable)]
    public class OperationRead
    {
        [JsonIgnore]
        public const string NameTable = "OperationsRead";

        [PrimaryKey]
        public string KeyEntryServer { get; set; }
    }
}
