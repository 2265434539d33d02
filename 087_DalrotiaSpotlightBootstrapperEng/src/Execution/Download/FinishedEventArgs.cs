/*
 * Describes how one download attempt ended: the configuration, the scheduler's verdict (success,
 * fallback to another URI, failure or cancellation), the source, the resulting file and the
 * transfer figures. The short constructor flattens the downloader's completion result into the
 * full one.
 */
using System;
using System.IO;
using Dalrotia.Common.Guards;
using Dalrotia.FileDownloader;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
    public class FinishedEventArgs : EventArgs
    {
        public DownloadInfo DownloadInfo { get; }

        public FinishedDownloadState State { get; }

        public Uri Source { get; }

        public FileInfo File { get; }

        public string Error { get; }

        public TimeSpan DownloadTime { get; }

        public long BytesReceived { get; }

        public long BytesTotal { get; }

        /// <summary>
        /// Error becomes the exception's ToString text, or null when the result carries no
        /// exception; FileName is wrapped in a FileInfo.
        /// </summary>
        public FinishedEventArgs(DownloadInfo downloadInfo, FinishedDownloadState state,
            DownloadFileCompletedArgs downloadFileCompletedArgs)
            : this(downloadInfo, state, downloadFileCompletedArgs.FileSource,
                new FileInfo(downloadFileCompletedArgs.FileName),
                downloadFileCompletedArgs.Error?.ToString(), downloadFileCompletedArgs.DownloadTime,
                downloadFileCompletedArgs.BytesReceived, downloadFileCompletedArgs.BytesTotal)
        {
        }

        public FinishedEventArgs(DownloadInfo downloadInfo, FinishedDownloadState state, Uri source, FileInfo file,
            string error, TimeSpan downloadTime, long bytesReceived, long bytesTotal)
        {
            // Only DownloadInfo and File go through Guard.NotNull; Source and Error are stored as
            // given.
            DownloadInfo = Guard.NotNull(downloadInfo, nameof(downloadInfo));
            Source = source;
            File = Guard.NotNull(file, nameof(file));
            Error = error;
            State = state;
            DownloadTime = downloadTime;
            BytesReceived = bytesReceived;
            BytesTotal = bytesTotal;
        }
    }
}
