namespace ZaltaZo
{
    /// <summary>
    /// The phone's Android version, implemented by the platform and resolved through
    /// DependencyService.
    /// </summary>
    public interface IAndroidVersion
    {
        /// <summary>
        /// Returns the major Android version, e.g. 13.
        /// </summary>
        int GetAndroidVersion();
    }
}
