/*
 * Creates a fresh file downloader on each call, configured with the attempt limit injected through
 * the MaxDownloadAttempts import.
 */
using Dalrotia.FileDownloader;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
    [ExportEx(typeof(IDownloaderFactory))]
    public class DownloaderFactory : IDownloaderFactory
    {
        /// <summary>
        /// Exported under the same name the constructor imports, which is how 60 reaches
        /// _maxDownloadAttempts.
        /// </summary>
        [ExportEx("MaxDownloadAttempts")]
        public const int MaxDownloadAttempts = 60;

        private readonly int _maxDownloadAttempts;

        public DownloaderFactory([ImportEx("MaxDownloadAttempts")] int maxDownloadAttempts)
        {
            _maxDownloadAttempts = maxDownloadAttempts;
        }

        public IFileDownloader Create()
        {
            return new FileDownloader.FileDownloader {MaxAttempts = _maxDownloadAttempts};
        }
    }
}
