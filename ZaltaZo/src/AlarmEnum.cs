namespace ZaltaZo
{
    /// <summary>
    /// Unit in which an alarm counts the time before the event.
    /// </summary>
    public enum AlarmEnum
    {
        Minutes,
        Hours,
        Days,
        Months
    }
}
