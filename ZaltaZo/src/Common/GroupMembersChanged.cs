/*
 * Carries the logged user, IdTypeGroup, KeyGroup and KeyMembers with four boolean member-list
 * options; the strings default to empty and Logged to null.
 */
namespace ZaltaZo.Common
{
    /// <summary>
    /// Change of the member-list options of a group.
    /// </summary>
    public class GroupMembersChanged
    {
        public UserLogged Logged { get; set; }
        public string IdTypeGroup { get; set; } = string.Empty;
        public string KeyGroup { get; set; } = string.Empty;
        public string KeyMembers { get; set; } = string.Empty;
        /// <summary>
        /// Each flag is false unless set.
        /// </summary>
        public bool MembershipListIsPrivate { get; set; }
        public bool OnlyAdminCanWrite { get; set; }
        public bool NeedAcceptance { get; set; }
        public bool IsPublic { get; set; }
    }
}
