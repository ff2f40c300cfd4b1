namespace ZaltaZo.Common
{
    /// <summary>
    /// Request by identifier (or key) and description.
    /// </summary>
    public class UserProfileRequest
    {
        public UserLogged Logged { get; set; }
        public string Identifier { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }
}
