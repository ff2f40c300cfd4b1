using SQLite;
using Newtonsoft.Json;

namespace ZaltaZo
{
    //Para controlar el controlador sin tener que leerlo de GroupMessages
    [Table("GroupsLocal")]
    public class GroupLocal
    {
        #region Keys
        /// <summary>
        /// Kept separate so this counter can be read without reading GroupMessages.
        /// </summary>
        [JsonIgnore]
        public const string NameTable = "GroupsLocal";

        [PrimaryKeyAttribute]
        public string KeyGroup { get; set; }
        /// <summary>
        /// The next number to hand out for this group.
        /// </summary>
        public long Next { get; set; }
        #endregion
    }
}
