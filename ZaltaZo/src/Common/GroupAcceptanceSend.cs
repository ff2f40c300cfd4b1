/*
 * Holds a batch of acceptance entries for one group. It carries the logged user, the group's type,
 * key and member keys, and a list of GroupAcceptanceItem entries that is null until assigned.
 * SyncAll is false unless it is set.
 */
using System.Collections.Generic;

namespace ZaltaZo.Common
{
    public class GroupAcceptanceSend
    {
        // Parametros de entrada
        public UserLogged Logged { get; set; }
        public string KeyMembers { get; set; } = string.Empty;
        public string IdTypeGroup { get; set; } = string.Empty;
        public string KeyGroup { get; set; } = string.Empty;
        // Ya es una lista
        public List<GroupAcceptanceItem> Members { get; set; }
        public bool SyncAll { get; set; } = false;
        public GroupAcceptanceSend()
        {
            // Nothing
        }
    }
}
