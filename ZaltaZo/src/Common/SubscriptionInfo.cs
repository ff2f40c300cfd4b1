namespace ZaltaZo.Common
{
    /// <summary>
    /// Public group found: its JSON and the profile of its administrator.
    /// </summary>
    public class SubscriptionInfo
    {
        public string JsonSubscription { get; set; } = string.Empty;
        public UserProfile ProfileAdmin { get; set; }
    }
}
