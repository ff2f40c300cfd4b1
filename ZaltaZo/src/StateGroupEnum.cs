namespace ZaltaZo
{
    /// <summary>
    /// Values of the StateGroup column of groups and dialogs.
    /// </summary>
    public enum StateGroupEnum
    {
        Active = 0,
        Archived = 1
    }
}
