namespace ZaltaZo
{
    /// <summary>
    /// Change made to a group object, sent with its type and key to the lists that show it.
    /// </summary>
    public enum GroupTypeOperation
    {
        None,
        Init,
        Refresh,
        Add,
        Update,
        Delete,
        SawIt,
        UpdateCountMessage,
        UpdateGroupMessage,
        UpdateGroupCountMessage
    }
}
