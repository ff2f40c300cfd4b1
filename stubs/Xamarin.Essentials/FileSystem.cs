// Stand-in for Xamarin.Essentials FileSystem: the app's data folder is a folder on this machine.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's private folders.
    /// </summary>
    public static class FileSystem
    {
        const string DataDirVariable = "ZALTAZO_DATA_DIR";

        /// <summary>
        /// The folder in ZALTAZO_DATA_DIR, else "ZaltaZo" under the user's local app data; created if missing.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable(DataDirVariable);
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ZaltaZo");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
