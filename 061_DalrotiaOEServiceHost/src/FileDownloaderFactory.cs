using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class FileDownloaderFactory : IFileDownloaderFactory
    {
        /// <summary>
        /// Each call builds a new downloader with its own new DownloadCache, so no cache is shared
        /// between downloaders.
        /// </summary>
        public IFileDownloader Create()
        {
            return new FileDownloader(new DownloadCache());
        }
    }
}
