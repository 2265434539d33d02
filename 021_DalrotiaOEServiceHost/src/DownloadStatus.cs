/*
 * End states of an update download; UpdateManager sets one from each downloader event or when
 * starting a download throws.
 */
namespace Dalrotia.OE.ServiceHost
{
    internal enum DownloadStatus
    {
        DownloadCompleted,
        DownloadCanceled,
        DownloadError,
        DownloadUnknownStatus
    }
}
