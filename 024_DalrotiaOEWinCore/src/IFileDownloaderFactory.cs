using Dalrotia.FileDownloader;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Helper interface to encapsulate the dependendency in <see cref="IFileDownloader"/>.
    /// Purpose is to cover factory use in data apis.
    /// </summary>
    public interface IFileDownloaderFactory
    {
        /// <summary>
        /// Creates a consumer specific file downloader
        /// </summary>
        /// <param name="useCaching">Use caching for downloads</param>
        /// <returns>file downloader object</returns>
        IFileDownloader Create(bool useCaching);
    }
}
