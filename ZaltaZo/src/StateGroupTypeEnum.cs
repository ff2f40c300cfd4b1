namespace ZaltaZo
{
    /// <summary>
    /// Answer of a member to an invitation, stored as text in GroupMember.StateAccepted.
    /// </summary>
    public enum StateGroupTypeEnum
    {
        Doubt = 1,
        Accepted = 2,
        Rejected = 3
    }
}
