namespace ZaltaZo.Common
{
    /// <summary>
    /// Change of the profile a member shows in a group.
    /// </summary>
    public class GroupChangeProfile
    {
        public UserLogged Logged { get; set; }
        public string IdTypeGroup { get; set; } = string.Empty;
        public string KeyGroup { get; set; } = string.Empty;
        public string KeyMembers { get; set; } = string.Empty;
        public string KeyUser { get; set; } = string.Empty;
        public string KeyUserProfileNew { get; set; } = string.Empty;
        public string JsonMember { get; set; } = string.Empty;
    }
}
