/*
 * Wraps platform media features: a lazily resolved platform service for sounds and file-system
 * paths, Xamarin.Essentials pickers that return a chosen file's full path or null, and an image
 * pipeline. In that pipeline SaveCompressedImageAsync reads a file and passes it to ProcessImage,
 * which gets Base64 JPEG text from ResizeAndCompressImage. ResizeAndCompressImage reads the EXIF
 * orientation and lets AdjustOrientation turn the decoded bitmap upright before re-encoding. Most
 * failures come back as null or empty-string results, and the image save path falls back to
 * copying the untouched input to an error path.
 */
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using ZaltaZo.Resx;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class MediaService
    {
        /// <summary>
        /// Cached implementation, filled on the first read of MediaImplementation; while
        /// DependencyService returns none it stays null and is looked up again on the next read.
        /// </summary>
        static IMediaService _mediaService;

        public static IMediaService MediaImplementation
        {
            get
            {
                if (_mediaService == null)
                {
                    _mediaService = DependencyService.Get<IMediaService>();
                }

                return _mediaService;
            }
        }

        public static async Task<string> TakeDocumentAsync()
        {
            var customFileType = new FilePickerFileType(
            new System.Collections.Generic.Dictionary<DevicePlatform, System.Collections.Generic.IEnumerable<string>>
            {
                 { DevicePlatform.iOS, new[] { ".txt", ".zip", ".doc", ".docx", ".xls", ".xlsx" } },
                 { DevicePlatform.Android, new[] { ".txt", ".zip", ".doc", ".docx", ".xls", ".xlsx" } }
            });
            var options = new PickOptions
            {
                PickerTitle = "Please select a comic file",
                FileTypes = customFileType
            };
            // Returns the full path of the chosen file, or null when the user cancels the picker.
            var fileSelected = await FilePicker.PickAsync();

            if (fileSelected != null)
            {
                return fileSelected.FullPath;
            }
            else
                return null;
        }

        public static async Task<string> TakePhotoAsync()
        {
            // Returns null when the photo picker is dismissed without a choice.
            FileResult fileSelected = await MediaPicker.PickPhotoAsync();

            if (fileSelected != null)
            {
                return fileSelected.FullPath;
            }
            else
                return null;
        }

        public static void MessageError()
        {
            DialogService.MessageSimple(AppResources.MediaServiceTitle, AppResources.MediaServiceHasNotPermissions);
        }

        public static void PlaySound(int sound)
        {
            // Only this wrapper checks for a missing platform implementation; the path helpers
            // below rely on their catch blocks instead.
            if (MediaImplementation != null)
            {
                MediaImplementation.PlaySound(sound);
            }
        }

        public async static Task<string> GetFileSystemPhone()
        {
            try
            {
                // Android uses the synchronous lookup and other platforms the async one; any
                // exception, including a missing implementation, yields an empty string.
                if (Device.RuntimePlatform == Device.Android)
                    return MediaImplementation.GetFilesSystem();
                else
                    return await MediaImplementation.GetFilesSystemAsync();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string GetLocalFilePath(string fileName)
        {
            try
            {
                // An exception yields an empty string, so callers must test for empty rather than
                // null.
                return MediaImplementation.GetLocalFilePath(fileName);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static byte[] ResizeAndCompressImage(byte[] imageData, int quality)
        {
            // EXIF value 1 means already upright; it stays the default when there is no IFD0
            // directory, no orientation tag, or metadata reading throws.
            int rotationOrientation = 1;
            using (var stream = new MemoryStream(imageData))
            {
                // Извлечение метаданных из потока
                try
                {
                    // Metadata is read from its own stream, and failures here are swallowed so
                    // that decoding below still runs.
                    var exifDirectory = MetadataExtractor.ImageMetadataReader.ReadMetadata(stream)
                        .OfType<ExifIfd0Directory>()
                        .FirstOrDefault();
                    rotationOrientation = exifDirectory?.GetInt32(ExifDirectoryBase.TagOrientation) ?? 1;
                }
                catch (Exception)
                {
                }
            }

            try
            {
                // Returns null when SkiaSharp cannot decode the bytes or anything throws; the
                // output keeps the source pixel size, with width and height swapped for the 90 and
                // 270 degree cases.
                using (var memoryStream = new SKMemoryStream(imageData))
                using (var bitmap = SKBitmap.Decode(memoryStream))
                {
                    if (bitmap == null)
                        return null;

                    var adjustedBitmap = AdjustOrientation(bitmap, rotationOrientation);

                    // A newly made bitmap is disposed here; when AdjustOrientation returned the
                    // original, using on null does nothing and the outer using disposes it once.
                    using (adjustedBitmap == bitmap ? null : adjustedBitmap)
                    using (var image = SKImage.FromBitmap(adjustedBitmap))
                    {
                        // quality is the JPEG level from 0 to 100 handed to SkiaSharp;
                        // ProcessImage passes 80.
                        var encodedImage = image.Encode(SKEncodedImageFormat.Jpeg, quality);
                        return encodedImage.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the same instance for orientation 1 or any value outside 2 to 8, otherwise a new
        /// bitmap that the caller must dispose.
        /// </summary>
        private static SKBitmap AdjustOrientation(SKBitmap bitmap, int orientation)
        {
            SKBitmap adjustedBitmap;
            switch (orientation)
            {
                case 2: // Горизонтальное отражение
                case 3: // Поворот на 180 градусов
                case 4: // Вертикальное отражение
                    // Orientations 2, 3 and 4 all get a 180 degree turn: translating by (W, H)
                    // then rotating maps a source point (x, y) to (W - x, H - y), so a 400x300
                    // image fills the same 400x300 canvas.
                    adjustedBitmap = new SKBitmap(bitmap.Width, bitmap.Height);
                    using (var canvas = new SKCanvas(adjustedBitmap))
                    {
                        canvas.Translate(bitmap.Width, bitmap.Height);
                        canvas.RotateDegrees(180);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    break;
                case 5: // Транспонирование
                case 6: // Поворот на 90 градусов
                    // Width and height swap: a 4000x3000 source gives a 3000x4000 target, and
                    // translating by 3000 then rotating 90 sends (x, y) to (3000 - y, x), so
                    // source (0,0) lands at (3000,0) and (4000,3000) at (0,4000).
                    adjustedBitmap = new SKBitmap(bitmap.Height, bitmap.Width);
                    using (var canvas = new SKCanvas(adjustedBitmap))
                    {
                        canvas.Translate(adjustedBitmap.Width, 0);
                        canvas.RotateDegrees(90);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    break;
                case 7: // Трансверсия
                case 8: // Поворот на 270 градусов
                    // Rotating 270 after translating by the new height H' sends (x, y) to (y, H' -
                    // x); for a 4000x3000 source H' is 4000 and source (4000,0) lands at (0,0).
                    adjustedBitmap = new SKBitmap(bitmap.Height, bitmap.Width);
                    using (var canvas = new SKCanvas(adjustedBitmap))
                    {
                        canvas.Translate(0, adjustedBitmap.Height);
                        canvas.RotateDegrees(270);
                        canvas.DrawBitmap(bitmap, 0, 0);
                    }
                    break;
                default:
                    adjustedBitmap = bitmap;
                    break;
            }

            return adjustedBitmap;
        }

        public static string ProcessImage(byte[] imageData)
        {
            int quality = 80;

            var resizedImageBytes = ResizeAndCompressImage(imageData, quality);
            if (resizedImageBytes == null)
                return null;

            // A null from ResizeAndCompressImage passes through as null, which
            // SaveCompressedImageAsync treats as failure.
            return Convert.ToBase64String(resizedImageBytes);
        }

        public static async Task<string> SaveCompressedImageAsync(string inputImagePath, string outputImagePath, string pathError)
        {
            try
            {
                var imageData = await File.ReadAllBytesAsync(inputImagePath);
                string imageString = ProcessImage(imageData);
                if (string.IsNullOrEmpty(imageString))
                {
                    // On failure the untouched input is copied to pathError, replacing any file
                    // already there, and that file name is returned, so the caller gets a name
                    // either way.
                    if (File.Exists(pathError))
                        File.Delete(pathError);
                    File.Copy(inputImagePath, pathError);
                    return Path.GetFileName(pathError);
                }

                // Turns the Base64 text back into the JPEG bytes made by ProcessImage before
                // writing.
                byte[] imageBytes = Convert.FromBase64String(imageString);
                if (File.Exists(outputImagePath))
                    File.Delete(outputImagePath);
                await File.WriteAllBytesAsync(outputImagePath, imageBytes);
                return Path.GetFileName(outputImagePath);
            }
            catch (Exception)
            {
                // Any exception while reading, converting or writing leads to the same copy; an
                // exception thrown by this copy itself reaches the caller.
                if (File.Exists(pathError))
                    File.Delete(pathError);
                File.Copy(inputImagePath, pathError);
                return Path.GetFileName(pathError);
            }
        }
    }
}
