/*
 * SQLite row keyed by a server entry key; NameTable names its table and is marked JsonIgnore.
 */
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace ZaltaZo
{
    [Table(NameTable)]
    public class OperationProcess
    {
        [JsonIgnore]
        public const string NameTable = "OperationsProcess";

        [PrimaryKey]
        public string KeyEntryServer { get; set; }
    }
}
