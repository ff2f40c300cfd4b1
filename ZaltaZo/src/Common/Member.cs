/*
 * Describes one member entry: user and profile keys, the member's JSON, and two flags.
 */
namespace ZaltaZo.Common
{
    /// <summary>
    /// Member of a new group.
    /// </summary>
    public class Member
    {
        public string KeyUser { get; set; } = string.Empty;
        public string KeyUserProfile { get; set; } = string.Empty;
        public string JsonGroupMember { get; set; } = string.Empty;
        /// <summary>
        /// Both flags are false unless set.
        /// </summary>
        public bool Accepted { get; set; }
        public bool IsAdmin { get; set; }
    }
}
