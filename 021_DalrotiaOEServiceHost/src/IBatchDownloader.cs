/*
 * Downloads a list of package items into a directory, reports accumulated progress at the given
 * interval, and signals completion, error or cancellation through separate events.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.ServiceHost
{
    public interface IBatchDownloader
    {
        event DownloadCompletedEventHandler DownloadCompleted;

        event DownloadErrorEventHandler DownloadError;

        event AccumulatedDownloadProgressChangedEventHandler DownloadProgressChanged;

        event DownloadFileCanceledEventHandler DownloadCanceled;

        void DownloadAsync(List<IPackageItem> package, string downloadDirectory, TimeSpan progressUpdateInterval);

        void CancelDownload();
        void InvalidatePackageCache(List<IPackageItem> list);
    }
}
