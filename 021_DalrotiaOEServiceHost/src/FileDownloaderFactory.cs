/*
 * Hands out a new WinCore FileDownloader on every Create call, so callers never share an instance.
 */
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class FileDownloaderFactory : IFileDownloaderFactory
    {
        public IFileDownloader Create()
        {
            return new Dalrotia.OE.WinCore.Utility.FileDownloader();
        }
    }
}
