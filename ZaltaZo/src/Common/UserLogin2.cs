namespace ZaltaZo.Common
{
    /// <summary>
    /// Request for a JWT: the stored key, installation code and encrypted password.
    /// </summary>
    public class UserLogin2
    {
        public string KeyUser { get; set; } = string.Empty;
        public string CodeInstall { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
    }
}
