namespace ZaltaZo
{
    /// <summary>
    /// Delivery state of a message or member, stored as a number: 0 pending, 1 sent, 2 received,
    /// 3 read.
    /// </summary>
    public enum MessageStates
    {
        Sent = 1
    }
}
