/*
 * Four download outcomes; the enum is internal through default accessibility.
 */
namespace Dalrotia.OE.ServiceHost
{
    enum DownloadStatus
    {
        DownloadCompleted,
        DownloadCanceled,
        DownloadError,
        DownloadUnknownStatus
    }
}
