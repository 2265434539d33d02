/*
 * Handler signatures for download events: accumulated completion, cancel of a file, error of a
 * file, and accumulated progress, each with its own argument type.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public delegate void DownloadCompletedEventHandler(object sender, AccumulatedDownloadCompletedEventArgs e);

    public delegate void DownloadFileCanceledEventHandler(object sender, DownloadFileBaseArgs e);

    public delegate void DownloadErrorEventHandler(object sender, DownloadFileErrorArgs e);

    public delegate void AccumulatedDownloadProgressChangedEventHandler(object sender, AccumulatedDownloadProgressChangedEventArgs e);
}
