namespace ZaltaZo.Common
{
    /// <summary>
    /// Operation of the server to apply on the device; KeyOp is its decimal sequence number.
    /// </summary>
    public class Operation
    {
        public string KeyOp { get; set; } = string.Empty;
        public string ObjectName { get; set; } = string.Empty;
        public string TypeOperation { get; set; } = string.Empty;
        public string IdTypeGroup { get; set; } = string.Empty;
        public string JsonOperation { get; set; } = string.Empty;
        public string KeyUserProfileAdmin { get; set; } = string.Empty;
        public string Author { get; set; } = string.Empty;
    }
}
