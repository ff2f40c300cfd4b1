namespace ZaltaZo.Common
{
    /// <summary>
    /// A profile of mine and the user it is removed from.
    /// </summary>
    public class UserProfile2
    {
        public UserProfile UserProfileObj { get; set; }
        public string KeyUser { get; set; } = string.Empty;
    }
}
