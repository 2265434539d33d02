/*
 * Snapshot of one progress report, tied to the download context it belongs to so listeners can
 * tell queued downloads apart. The scheduler builds one from each downloader progress event, and
 * speed and remaining time may be absent.
 */
using System;
using System.ComponentModel;
using Dalrotia.Common.Guards;
using Dalrotia.FileDownloader;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public DownloadContext DownloadContext { get; }

        public long BytesReceived { get; }

        public long TotalBytesToReceive { get; }

        public double? Speed { get; }

        public TimeSpan? RemainingTime { get; }

        public int ProgressPercentage { get; }

        /// <summary>
        /// Copies the downloader's figures field by field. In the full constructor the percentage
        /// comes second, unlike the property order, so arguments must be matched by position.
        /// </summary>
        public ProgressChangedEventArgs(DownloadContext downloadContext,
            DownloadFileProgressChangedArgs downloadFileProgressChangedArgs)
            : this(downloadContext, downloadFileProgressChangedArgs.ProgressPercentage,
                downloadFileProgressChangedArgs.BytesReceived, downloadFileProgressChangedArgs.TotalBytesToReceive,
                downloadFileProgressChangedArgs.Speed, downloadFileProgressChangedArgs.RemainingTime)
        {
        }

        public ProgressChangedEventArgs(DownloadContext downloadContext, int progressPercentage,
            long bytesReceived, long totalBytesToReceive, double? speed, TimeSpan? remainingTime)
        {
            // Only the context goes through Guard.NotNull; the numeric values are stored
            // unchecked.
            DownloadContext = Guard.NotNull(downloadContext, nameof(downloadContext));
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
            Speed = speed;
            RemainingTime = remainingTime;
            ProgressPercentage = progressPercentage;
        }
    }
}
