using System.Resources;

namespace ZaltaZo.Tests
{
    /// <summary>
    /// The app's own texts (its resx), so asserts follow what the app shows.
    /// </summary>
    public static class Texts
    {
        private static readonly ResourceManager _texts = new ResourceManager("ZaltaZo.Resx.AppResources", typeof(ZaltaZo.App).Assembly);

        /// <summary>
        /// The text of a key, formatted with the arguments as the app formats it.
        /// </summary>
        public static string Of(string key, params object[] args)
        {
            return string.Format(_texts.GetString(key), args);
        }
    }
}
