/*
 * Holds the logged user, the group's type, key and member keys, and a key plus JSON text for both
 * an old admin and a new admin. All the string values default to empty, and Logged defaults to
 * null.
 */
namespace ZaltaZo.Common
{
    public class GroupChangeAdmin
    {
        // Parametros de entrada
        public UserLogged Logged { get; set; }
        public string IdTypeGroup { get; set; } = string.Empty;   
        public string KeyGroup { get; set; } = string.Empty;  
        public string KeyMembers { get; set; } = string.Empty;
        public string KeyUserOldAdmin { get; set; } = string.Empty;
        public string JsonOldAdmin { get; set; } = string.Empty;
        public string KeyUserNewAdmin { get; set; } = string.Empty;
        public string JsonNewAdmin { get; set; } = string.Empty;
        public GroupChangeAdmin()
        {
            // Nothing
        }
    }
}
