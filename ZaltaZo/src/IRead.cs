namespace ZaltaZo
{
    /// <summary>
    /// Object whose reading is reported to the server by its entry key.
    /// </summary>
    public interface IRead
    {
        /// <summary>Key of the server entry that delivered the object.</summary>
        string KeyEntryServer { get; }
    }
}
