/*
 * Downloads a file from a URL and writes its bytes to a local path, replacing any file already
 * there.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ZaltaZo
{
    public class ImagesDownloaderService
    {
        /// <summary>
        /// One static client with gzip and deflate decompression is reused for every download.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });

        public static async Task DownloadGifAsync(string url, string outputPath)
        {
            // The old file is removed before the request, so a failed download leaves no file at
            // the path.
            if (System.IO.File.Exists(outputPath))
                System.IO.File.Delete(outputPath);

            // Descargar los bytes del GIF
            var response = await httpClient.GetAsync(url);
            // Throws HttpRequestException on a non-success status, before anything is written.
            response.EnsureSuccessStatusCode();

            // Leer los bytes de la respuesta
            var bytes = await response.Content.ReadAsByteArrayAsync();

            // Guardar los bytes en el archivo
            await System.IO.File.WriteAllBytesAsync(outputPath, bytes);
        }
    }
}
