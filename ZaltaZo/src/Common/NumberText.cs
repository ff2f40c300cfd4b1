using System.Globalization;

namespace ZaltaZo.Common
{
    /// <summary>
    /// Number part of the keys: decimal digits, as Group.GetInstallation and the server's KeyOp
    /// read them.
    /// </summary>
    public static class NumberText
    {
        /// <summary>
        /// Text of an id taken from a counter, e.g. 42 gives "42".
        /// </summary>
        public static string NextId(long id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Number of a text made by NextId or of a server KeyOp.
        /// </summary>
        public static long ConvertToNum(string text)
        {
            return long.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);
        }
    }
}
