/*
 * The interface under which FileDownloaderFactory is exported for composition.
 */
using Dalrotia.FileDownloader;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IFileDownloaderFactory
    {
        IFileDownloader Create(bool useDownloadCache = true);
    }
}
