namespace ZaltaZo.Common
{
    /// <summary>
    /// Reply to a new group: MessageError is empty on success.
    /// </summary>
    public class GroupNew
    {
        public string MessageError { get; set; } = string.Empty;
        public string KeyGroup { get; set; } = string.Empty;
        public string KeyMembers { get; set; } = string.Empty;
    }
}
