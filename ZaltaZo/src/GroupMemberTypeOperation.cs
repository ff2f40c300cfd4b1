namespace ZaltaZo
{
    /// <summary>
    /// Change made to a group member, sent to the lists that show it.
    /// </summary>
    public enum GroupMemberTypeOperation
    {
        Add,
        Update,
        Delete,
        UpdateState
    }
}
