/*
 * Data carrier for a group. String fields default to empty, NeedAcceptance defaults to true, and
 * the other flags and Next default to false and 0. MainAdmin, Members and Annexeds stay null until
 * they are assigned. Alongside the group's keys, name, type and photo, it holds a JSON form, an
 * error message, an operation type and a search theme.
 */
using System.Collections.Generic;

namespace ZaltaZo.Common
{
    public class Group
    {
        public string KeyUserProfileAdmin { get; set; } = string.Empty;
        public string IdTypeGroup { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string PhotoGroup { get; set; } = string.Empty;
        public string KeyGroup { get; set; } = string.Empty;
        public string KeyMembers { get; set; } = string.Empty;
        public UserLogged MainAdmin { get; set; }
        public long Next { get; set; }
        public string JsonGroup { get; set; } = string.Empty;
        public string MessageError { get; set; } = string.Empty;
        /// <summary>
        /// This list is null by default, so code that reads it has to check for null or assign a
        /// list first.
        /// </summary>
        public List<Member> Members { get; set; }
        public string KeyUsers { get; set; } = string.Empty;
        public string TypeOperation { get; set; } = string.Empty;
        public bool IsDistributionProfile { get; set; }
        /// <summary>
        /// This defaults to true, unlike the other flags, so a newly built group needs acceptance
        /// unless the flag is cleared.
        /// </summary>
        public bool NeedAcceptance { get; set; } = true;
        public string KeyMembersParent { get; set; } = string.Empty;
        public string ThemeSearch { get; set; } = string.Empty;
        public List<GroupAnnexed> Annexeds { get; set; }
        public bool OnlyAdminCanWrite { get; set; }
        public bool MembershipListIsPrivate { get; set; }
        public bool IsPublic { get; set; }
        public Group()
        {
            // Nothing
        }
    }
}
