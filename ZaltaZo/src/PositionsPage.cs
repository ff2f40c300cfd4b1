namespace ZaltaZo
{
    /// <summary>
    /// Tabs of the group page, by PositionNow.
    /// </summary>
    public enum PositionsPage
    {
        ShowMessages = 0,
        ShowEditInfo = 1,
        ShowMembers = 2,
        ShowFolders = 3
    }
}
