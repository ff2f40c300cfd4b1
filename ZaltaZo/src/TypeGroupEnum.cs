namespace ZaltaZo
{
    /// <summary>
    /// Values of Meeting.TypeGroup: a meeting with members, or a subscription (channel) meeting.
    /// </summary>
    public enum TypeGroupEnum
    {
        Meeting = 1,
        Meeting_subscription = 2
    }
}
