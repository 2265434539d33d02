/*
 * Creates new IFileDownloader instances on each request.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IFileDownloaderFactory
    {
        IFileDownloader Create();
    }
}
