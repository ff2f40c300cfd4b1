namespace ZaltaZo.Common
{
    /// <summary>
    /// Notification settings of the user.
    /// </summary>
    public class UserInit
    {
        public UserLogged Logged { get; set; }
        public bool SendMailNotification { get; set; }
        public bool SendNotification { get; set; }
    }
}
