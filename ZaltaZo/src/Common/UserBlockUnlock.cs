namespace ZaltaZo.Common
{
    /// <summary>
    /// Blocks or unblocks a user, or gives him permission to add me to groups.
    /// </summary>
    public class UserBlockUnlock
    {
        public UserLogged Logged { get; set; }
        public string KeyUser { get; set; } = string.Empty;
        public bool Blocked { get; set; }
    }
}
