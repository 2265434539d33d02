/*
 * Builds IFileDownloader instances for callers that receive this factory through MEF composition.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.FileDownloader;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [System.ComponentModel.Composition.Export(typeof(IFileDownloaderFactory))]
    public class FileDownloaderFactory : IFileDownloaderFactory
    {
        public IFileDownloader Create(bool useDownloadCache = true)
        {
            // With the default true, each call passes DownloadCache.Instance to the downloader;
            // false uses the constructor without a cache argument.
            return useDownloadCache ? new Dalrotia.FileDownloader.FileDownloader(DownloadCache.Instance) : new Dalrotia.FileDownloader.FileDownloader();
        }
    }
}
