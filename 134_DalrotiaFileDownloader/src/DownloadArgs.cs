/*
 * Defines the event data a downloader raises: a completion record with final state, timing, byte
 * counts and error, progress snapshots, and retry notices. The completion record derives its
 * percentage and speed from the stored counts instead of keeping them.
 */
namespace Dalrotia.FileDownloader
{
    using System;
    using System.ComponentModel;

    public enum CompletedState
    {
        Succeeded,
        Failed,
        Cancelled,
        /// <summary>
        /// Each alias shares the value of one of the first three members, so a comparison gives the
        /// same result with either name, and a switch cannot list both names as separate cases.
        /// </summary>
        Faulted = Failed,
        Canceled = Cancelled,

        // Names the service host (061) uses for the same states.
        Success = Succeeded,
        Successful = Succeeded,
        Successfully = Succeeded,
        Error = Failed
    }

    /// <summary>
    /// In DownloadProgress, 500 of 2000 bytes gives 25. A total of 0 means an unknown length, so
    /// success reports 100 and any other state reports 0.
    /// </summary>
    public class DownloadFileCompletedArgs : EventArgs
    {
        public DownloadFileCompletedArgs(CompletedState state, string fileName, Uri fileSource, TimeSpan downloadTime,
            long bytesTotal, long bytesReceived, Exception error)
        {
            State = state;
            FileName = fileName;
            FileSource = fileSource;
            DownloadTime = downloadTime;
            BytesTotal = bytesTotal;
            BytesReceived = bytesReceived;
            Error = error;
        }

        public CompletedState State { get; }

        public string FileName { get; }

        public Uri FileSource { get; }

        public TimeSpan DownloadTime { get; }

        public long BytesTotal { get; }

        public long BytesReceived { get; }

        public Exception Error { get; }

        /// <summary>Percent of the file received (the service host averages it over several downloads).</summary>
        public int DownloadProgress => BytesTotal > 0 ? (int)(BytesReceived * 100 / BytesTotal) : State == CompletedState.Succeeded ? 100 : 0;

        /// <summary>
        /// Divides by 1024 first, then by seconds: 2,048,000 bytes over 4 seconds gives 2000 and
        /// then 500. A zero duration gives 0.
        /// </summary>
        public int DownloadSpeedInKiloBytesPerSecond => DownloadTime.TotalSeconds > 0 ? (int)(BytesReceived / 1024 / DownloadTime.TotalSeconds) : 0;
    }

    public class DownloadFileProgressChangedArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// The user state passed to the base class is always null. Speed and RemainingTime stay
        /// null until FileDownloader has measured some elapsed time.
        /// </summary>
        public DownloadFileProgressChangedArgs(int progressPercentage, string fileName, Uri fileSource,
            long bytesReceived, long totalBytesToReceive, double? speed, TimeSpan? remainingTime)
            : base(progressPercentage, null)
        {
            FileName = fileName;
            FileSource = fileSource;
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
            Speed = speed;
            RemainingTime = remainingTime;
        }

        public string FileName { get; }

        public Uri FileSource { get; }

        public long BytesReceived { get; }

        public long TotalBytesToReceive { get; }

        public double? Speed { get; }

        public TimeSpan? RemainingTime { get; }
    }

    public class DownloadRetryInitiatedArgs : EventArgs
    {
        /// <summary>
        /// Attempt counts from 1, so the first retry reports 2, and Error holds the failure of the
        /// try before it.
        /// </summary>
        public DownloadRetryInitiatedArgs(Uri fileSource, int attempt, Exception error)
        {
            FileSource = fileSource;
            Attempt = attempt;
            Error = error;
        }

        public Uri FileSource { get; }

        public int Attempt { get; }

        public Exception Error { get; }
    }
}
