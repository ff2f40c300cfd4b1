namespace ZaltaZo.Common
{
    /// <summary>
    /// Credentials of the current user sent with each request; AuthorCode is the installation code.
    /// </summary>
    public class UserLogged
    {
        public string KeyUser { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string AuthorCode { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
    }
}
