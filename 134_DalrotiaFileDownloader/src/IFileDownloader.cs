namespace Dalrotia.FileDownloader
{
    using System;

    /// <summary>
    /// Downloads one file at a time in the background and reports progress, retries and completion.
    /// </summary>
    public interface IFileDownloader : IDisposable
    {
        event EventHandler<DownloadFileProgressChangedArgs> DownloadProgressChanged;

        event EventHandler<DownloadFileCompletedArgs> DownloadFileCompleted;

        event EventHandler<DownloadRetryInitiatedArgs> DownloadRetryInitiated;

        long BytesReceived { get; }

        long TotalBytesToReceive { get; }

        /// <summary>Bytes per second, once known.</summary>
        double? DownloadSpeed { get; }

        TimeSpan? RemainingTime { get; }

        /// <summary>Downloads <paramref name="source"/> to the file <paramref name="fileName"/>.</summary>
        void DownloadFileAsync(Uri source, string fileName);

        /// <summary>Downloads <paramref name="source"/> into <paramref name="directory"/> under the name the server gives.</summary>
        void DownloadFileAsyncPreserveServerFileName(Uri source, string directory);

        void CancelDownloadAsync();

        void InvalidateCache(Uri source);
    }
}
