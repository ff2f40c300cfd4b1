// Stand-in for the FFImageLoading and FFImageLoading.Work namespaces of Xamarin.FFImageLoading, which the app only
// imports: one type of the real package in each.
namespace FFImageLoading
{
    /// <summary>
    /// The service that loads and caches images for <see cref="Forms.CachedImage"/>; in the real package it runs in the
    /// platform renderer, so headless there is nothing here to call.
    /// </summary>
    public static class ImageService
    {
    }
}

namespace FFImageLoading.Work
{
    /// <summary>
    /// Where a loaded image came from.
    /// </summary>
    public enum LoadingResult
    {
        /// <summary>The memory cache.</summary>
        MemoryCache,
        /// <summary>The disk cache.</summary>
        DiskCache,
        /// <summary>A download.</summary>
        Internet,
        /// <summary>The app bundle.</summary>
        ApplicationBundle,
        /// <summary>A compiled resource.</summary>
        CompiledResource,
        /// <summary>A local file.</summary>
        LocalFile,
        /// <summary>A stream.</summary>
        Stream,
        /// <summary>An embedded resource.</summary>
        EmbeddedResource
    }
}
