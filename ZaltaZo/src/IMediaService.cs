using System.Threading.Tasks;

namespace ZaltaZo
{
    /// <summary>
    /// The phone's media and file folders, implemented by the platform and resolved through
    /// DependencyService.
    /// </summary>
    public interface IMediaService
    {
        /// <summary>
        /// Plays one of the app's sounds: 1 the long alert sound, 2 the short one.
        /// </summary>
        void PlaySound(int sound);

        /// <summary>
        /// Returns the public folder where exported files go (Android).
        /// </summary>
        string GetFilesSystem();

        /// <summary>
        /// Returns the public folder where exported files go (other platforms).
        /// </summary>
        Task<string> GetFilesSystemAsync();

        /// <summary>
        /// Returns the full path of a file in the app's local folder.
        /// </summary>
        string GetLocalFilePath(string fileName);

        /// <summary>
        /// Saves an image given as bytes to the phone's pictures under this name (Android).
        /// </summary>
        void SavePicture(string name, string ext, byte[] bytes);

        /// <summary>
        /// Saves the image file at this path to the phone's pictures (iOS).
        /// </summary>
        void SavePicture2(string localPath);
    }
}
