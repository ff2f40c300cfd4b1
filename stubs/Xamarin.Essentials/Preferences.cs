// Stand-in for Xamarin.Essentials Preferences: kept in a JSON file in the app's data folder.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Key/value settings that survive restarts, read from and written to disk on each call.
    /// </summary>
    public static class Preferences
    {
        static readonly object _lock = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        /// <summary>
        /// The stored text for the key, or defaultValue when it is missing.
        /// </summary>
        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        /// <summary>
        /// The stored number for the key, or defaultValue when it is missing or not a number.
        /// </summary>
        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);

        /// <summary>
        /// Stores the text for the key; null removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }
                File.WriteAllText(FilePath, values.ToString(Formatting.Indented));
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                if (!Load().TryGetValue(key, out JToken token))
                {
                    return defaultValue;
                }
                try
                {
                    return token.ToObject<T>();
                }
                catch (System.Exception)
                {
                    return defaultValue;
                }
            }
        }

        static JObject Load()
        {
            string path = FilePath;
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }
    }
}
