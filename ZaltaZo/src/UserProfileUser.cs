/*
 * A SQLite join row in UserProfileUsers that links one user key to one user profile key. Key
 * defaults to an empty string, and both link columns are indexed.
 */
using Newtonsoft.Json;
using ZaltaZo.Common;
using SQLite;

namespace ZaltaZo
{
    [Table("UserProfileUsers")]
    public class UserProfileUser
    {
        [JsonIgnore]
        public const string NameTable = "UserProfileUsers";
        [PrimaryKey]
        public string Key { get; set; } = string.Empty;
        [Indexed]
        public string KeyUserProfile { get; set; }
        [Indexed]
        public string KeyUser { get; set; }
    }
}
