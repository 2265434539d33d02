/*
 * Creates file downloaders on request. With caching the downloader receives the shared
 * DownloadCache instance, and without caching it is built with no cache.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.FileDownloader;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IFileDownloaderFactory))]
    public class FileDownloaderFactory : IFileDownloaderFactory
    {
        public IFileDownloader Create(bool useCaching)
        {
            return useCaching 
                       ? new Dalrotia.FileDownloader.FileDownloader(DownloadCache.Instance) 
                       : new Dalrotia.FileDownloader.FileDownloader();
        }
    }
}
