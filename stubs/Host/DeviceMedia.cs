// Stands in for the phone's media behind the app's IMediaService: its public folders are folders
// under the app's data folder, pictures are decoded and saved with SkiaSharp, and a sound played
// is printed.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Essentials;

namespace ZaltaZo.Host
{
    /// <summary>
    /// The phone's sounds, folders and picture gallery.
    /// </summary>
    public sealed class DeviceMedia : IMediaService
    {
        /// <summary>
        /// The phone's Download folder, where exported files go.
        /// </summary>
        public static string DownloadFolder => Folder("Download");

        /// <summary>
        /// The phone's Pictures folder, the gallery.
        /// </summary>
        public static string PicturesFolder => Folder("Pictures");

        /// <inheritdoc/>
        public void PlaySound(int sound)
        {
            // The sounds the app's alert options name (AlarmSoundEnum): 1 long, 2 short.
            string name = sound == 1 ? "instrumental" : sound == 2 ? "good_things_happen" : sound.ToString();
            Phone.Note("[device] plays sound " + name);
        }

        /// <inheritdoc/>
        public string GetFilesSystem() => DownloadFolder;

        /// <inheritdoc/>
        public Task<string> GetFilesSystemAsync() => Task.FromResult(DownloadFolder);

        /// <inheritdoc/>
        public string GetLocalFilePath(string fileName) => Path.Combine(FileSystem.AppDataDirectory, fileName);

        /// <inheritdoc/>
        public void SavePicture(string name, string ext, byte[] bytes)
        {
            using (var bitmap = SKBitmap.Decode(bytes) ?? throw new InvalidDataException(name + " is not an image"))
            {
                Save(bitmap, Path.Combine(PicturesFolder, Path.GetFileName(name)), ext);
            }
        }

        /// <inheritdoc/>
        public void SavePicture2(string localPath)
        {
            using (var bitmap = SKBitmap.Decode(localPath) ?? throw new InvalidDataException(localPath + " is not an image"))
            {
                Save(bitmap, Path.Combine(PicturesFolder, Path.GetFileName(localPath)), Path.GetExtension(localPath).TrimStart('.'));
            }
        }

        private static void Save(SKBitmap bitmap, string path, string ext)
        {
            var format = ext.ToLowerInvariant() switch
            {
                "png" => SKEncodedImageFormat.Png,
                "webp" => SKEncodedImageFormat.Webp,
                _ => SKEncodedImageFormat.Jpeg,
            };
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(format, 100))
            using (var file = File.Create(path))
            {
                data.SaveTo(file);
            }

            Phone.Note("[device] picture saved to the gallery: " + path);
        }

        private static string Folder(string name)
        {
            string folder = Path.Combine(FileSystem.AppDataDirectory, name);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
