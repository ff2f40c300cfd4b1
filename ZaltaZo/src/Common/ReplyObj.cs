namespace ZaltaZo.Common
{
    /// <summary>
    /// Reply of the server: CodeReply is empty on success, else an error code; Text carries a
    /// result.
    /// </summary>
    public class ReplyObj
    {
        public string CodeReply { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
    }
}
