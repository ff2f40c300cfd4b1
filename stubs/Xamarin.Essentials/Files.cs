// Stand-in for Xamarin.Essentials FilePicker, MediaPicker, Browser, Launcher, Share and Clipboard. The user's choice in a
// picker is the file named by environment variable ZALTAZO_PICK_FILE (unset, empty or missing = cancelled); handing
// something to another app is printed as one "[device] ..." line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Picks a file.
    /// </summary>
    public static class FilePicker
    {
        /// <summary>
        /// The file the user chose, or null when cancelled.
        /// </summary>
        public static Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(FileResult.FromUserChoice());
    }

    /// <summary>
    /// Picks a photo from the gallery.
    /// </summary>
    public static class MediaPicker
    {
        /// <summary>
        /// The photo the user chose, or null when cancelled.
        /// </summary>
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(FileResult.FromUserChoice());
    }

    /// <summary>
    /// Options of the photo picker.
    /// </summary>
    public class MediaPickerOptions
    {
        /// <summary>
        /// Picker title.
        /// </summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// Options of the file picker.
    /// </summary>
    public class PickOptions
    {
        /// <summary>
        /// Picker title.
        /// </summary>
        public string PickerTitle { get; set; }

        /// <summary>
        /// Allowed file types.
        /// </summary>
        public FilePickerFileType FileTypes { get; set; }
    }

    /// <summary>
    /// Allowed file types per platform.
    /// </summary>
    public class FilePickerFileType
    {
        /// <summary>
        /// Creates the list.
        /// </summary>
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            FileTypes = fileTypes;
        }

        IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    /// <summary>
    /// A file on the device.
    /// </summary>
    public class FileBase
    {
        /// <summary>
        /// Creates the file reference.
        /// </summary>
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        /// <summary>
        /// Full path.
        /// </summary>
        public string FullPath { get; }

        /// <summary>
        /// File name with extension.
        /// </summary>
        public string FileName => Path.GetFileName(FullPath);
    }

    /// <summary>
    /// A file returned by a picker.
    /// </summary>
    public class FileResult : FileBase
    {
        /// <summary>
        /// Creates the result.
        /// </summary>
        public FileResult(string fullPath) : base(fullPath)
        {
        }

        internal static FileResult FromUserChoice()
        {
            string path = Environment.GetEnvironmentVariable("ZALTAZO_PICK_FILE");
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new FileResult(Path.GetFullPath(path));
        }
    }

    /// <summary>
    /// A file handed to another app to open.
    /// </summary>
    public class ReadOnlyFile : FileBase
    {
        /// <summary>
        /// Creates the reference.
        /// </summary>
        public ReadOnlyFile(string fullPath) : base(fullPath)
        {
        }
    }

    /// <summary>
    /// A file handed to the share sheet.
    /// </summary>
    public class ShareFile : FileBase
    {
        /// <summary>
        /// Creates the reference.
        /// </summary>
        public ShareFile(string fullPath) : base(fullPath)
        {
        }
    }

    /// <summary>
    /// The web browser.
    /// </summary>
    public static class Browser
    {
        /// <summary>
        /// Hands the address to the browser.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[device] open browser {uri}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Opens files in other apps.
    /// </summary>
    public static class Launcher
    {
        /// <summary>
        /// Hands the file to the app that opens its type.
        /// </summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine($"[device] open file {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A file to open.
    /// </summary>
    public class OpenFileRequest
    {
        /// <summary>
        /// The file.
        /// </summary>
        public ReadOnlyFile File { get; set; }
    }

    /// <summary>
    /// The share sheet.
    /// </summary>
    public static class Share
    {
        /// <summary>
        /// Hands the file to the share sheet.
        /// </summary>
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"[device] share file {request.File.FullPath} ({request.Title})");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hands the text to the share sheet.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[device] share text ({request.Title}): {request.Text}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A file to share.
    /// </summary>
    public class ShareFileRequest
    {
        /// <summary>
        /// Sheet title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The file.
        /// </summary>
        public ShareFile File { get; set; }
    }

    /// <summary>
    /// Text to share.
    /// </summary>
    public class ShareTextRequest
    {
        /// <summary>
        /// The text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Sheet title.
        /// </summary>
        public string Title { get; set; }
    }

    /// <summary>
    /// The system clipboard.
    /// </summary>
    public static class Clipboard
    {
        static string _text;

        /// <summary>
        /// Puts the text on the clipboard.
        /// </summary>
        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The text on the clipboard.
        /// </summary>
        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }
}
