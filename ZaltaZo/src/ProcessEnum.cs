namespace ZaltaZo
{
    /// <summary>
    /// Operations to send whose TypeOperation is the member's name.
    /// </summary>
    public enum ProcessEnum
    {
        SENDPERMISGROUP
    }
}
