namespace ZaltaZo.Common
{
    /// <summary>
    /// Reply with the JWT.
    /// </summary>
    public class UserLogin
    {
        public string Token { get; set; } = string.Empty;
    }
}
