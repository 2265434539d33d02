/*
 * Runs each download on a thread-pool task that makes up to MaxAttempts tries. Each try sends one
 * request and then either takes the file from the optional cache or streams the response into the
 * target file, raising progress events as it goes. Every download ends with exactly one completion
 * event, whose state is Succeeded, Cancelled or Failed. The byte counters and speed are shared
 * instance state that each try resets, so the instance serves one download at a time. Starting
 * another download replaces the source that the cancel call reaches. All events fire on the
 * background thread.
 */
namespace Dalrotia.FileDownloader
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Downloads a file over HTTP on a background task, retrying up to <see cref="MaxAttempts"/> times,
    /// and serves unchanged files from the given cache.
    /// </summary>
    public class FileDownloader : IFileDownloader
    {
        private readonly IDownloadCache cache;
        /// <summary>
        /// Holds the source for the latest started download only.
        /// </summary>
        private CancellationTokenSource cancellation;

        /// <summary>
        /// Without a cache, every try streams from the network.
        /// </summary>
        public FileDownloader()
        {
        }

        public FileDownloader(IDownloadCache cache)
        {
            this.cache = cache;
        }

        public event EventHandler<DownloadFileProgressChangedArgs> DownloadProgressChanged;

        public event EventHandler<DownloadFileCompletedArgs> DownloadFileCompleted;

        public event EventHandler<DownloadRetryInitiatedArgs> DownloadRetryInitiated;

        /// <summary>
        /// Values below 1 still give one try.
        /// </summary>
        public int MaxAttempts { get; set; } = 1;

        public long BytesReceived { get; private set; }

        public long TotalBytesToReceive { get; private set; }

        public double? DownloadSpeed { get; private set; }

        public TimeSpan? RemainingTime { get; private set; }

        public void DownloadFileAsync(Uri source, string fileName)
        {
            Start(source, fileName, false);
        }

        public void DownloadFileAsyncPreserveServerFileName(Uri source, string directory)
        {
            Start(source, directory, true);
        }

        public void CancelDownloadAsync()
        {
            // Cancelling before any start does nothing.
            cancellation?.Cancel();
        }

        public void InvalidateCache(Uri source)
        {
            cache?.Invalidate(source);
        }

        public void Dispose()
        {
            CancelDownloadAsync();
        }

        private void Start(Uri source, string target, bool preserveServerFileName)
        {
            var tokenSource = new CancellationTokenSource();
            cancellation = tokenSource;
            // The method returns at once, and all further work and events run on a pool thread.
            Task.Run(() => Download(source, target, preserveServerFileName, tokenSource.Token));
        }

        private void Download(Uri source, string target, bool preserveServerFileName, CancellationToken token)
        {
            // DownloadTime in the completion event covers all tries, failed ones included.
            var watch = Stopwatch.StartNew();
            // Until the server names the file, a failed download reports the name its address gives (callers need a name).
            var fileName = preserveServerFileName ? Path.Combine(target, Path.GetFileName(source.LocalPath)) : target;
            Exception error = null;
            for (var attempt = 1; attempt <= Math.Max(1, MaxAttempts); attempt++)
            {
                if (attempt > 1)
                {
                    // The retry notice comes before the new try and carries the exception from the
                    // previous one.
                    DownloadRetryInitiated?.Invoke(this, new DownloadRetryInitiatedArgs(source, attempt, error));
                }

                try
                {
                    fileName = DownloadOnce(source, target, preserveServerFileName, token);
                    Complete(CompletedState.Succeeded, fileName, source, watch.Elapsed, null);
                    return;
                }
                catch (Exception ex) when (token.IsCancellationRequested)
                {
                    // Any exception thrown after cancellation was requested, including one from
                    // the aborted request, is reported as Cancelled and stops further tries.
                    Complete(CompletedState.Cancelled, fileName, source, watch.Elapsed, ex);
                    return;
                }
                catch (Exception ex)
                {
                    // Other failures are kept for the next retry notice and for the Failed report
                    // after the last try.
                    error = ex;
                }
            }

            Complete(CompletedState.Failed, fileName, source, watch.Elapsed, error);
        }

        private string DownloadOnce(Uri source, string target, bool preserveServerFileName, CancellationToken token)
        {
            var request = WebRequest.Create(source);
            // Registering Abort lets a cancel interrupt a blocked GetResponse or read, not only
            // the checks between buffers.
            using (token.Register(request.Abort))
            using (var response = request.GetResponse())
            {
                // When the server's name is preserved, the name is chosen only after the response
                // arrives, so Content-Disposition or a redirect can change it.
                var fileName = preserveServerFileName ? Path.Combine(target, ServerFileName(source, response)) : target;
                // The cache gets the response headers to decide whether its copy still matches.
                var cached = cache?.Get(source, response.Headers);
                if (cached != null && File.Exists(cached))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                    // The copy is skipped when the cache entry is already the target path, because
                    // copying a file onto itself throws. The comparison is ordinal, so it is
                    // case-sensitive.
                    if (!string.Equals(Path.GetFullPath(cached), Path.GetFullPath(fileName), StringComparison.Ordinal))
                    {
                        File.Copy(cached, fileName, true);
                    }

                    // A cache hit reports the file's size as both counts, so the completion shows
                    // 100 percent.
                    BytesReceived = TotalBytesToReceive = new FileInfo(fileName).Length;
                    return fileName;
                }

                // An unknown length (-1) is stored as 0.
                TotalBytesToReceive = response.ContentLength > 0 ? response.ContentLength : 0;
                BytesReceived = 0;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                var watch = Stopwatch.StartNew();
                using (var input = response.GetResponseStream())
                using (var output = File.Create(fileName))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The check runs after each read returns and before that buffer is
                        // written.
                        token.ThrowIfCancellationRequested();
                        output.Write(buffer, 0, read);
                        BytesReceived += read;
                        ReportProgress(fileName, source, watch.Elapsed);
                    }
                }

                // A cancel that arrives during the last read is still caught here, before the file
                // is added to the cache.
                token.ThrowIfCancellationRequested();
                cache?.Add(source, fileName, response.Headers);
                return fileName;
            }
        }

        private void ReportProgress(string fileName, Uri source, TimeSpan elapsed)
        {
            // With an unknown length, the received count stands in as the total, so progress reads
            // 100 and the remaining time 0.
            var total = TotalBytesToReceive > 0 ? TotalBytesToReceive : BytesReceived;
            if (elapsed.TotalSeconds > 0)
            {
                DownloadSpeed = BytesReceived / elapsed.TotalSeconds;
                // Speed is in bytes per second: 3,000,000 of 10,000,000 bytes after 2 seconds
                // gives 1,500,000, and 7,000,000 / 1,500,000 ≈ 4.67 seconds remaining.
                RemainingTime = TimeSpan.FromSeconds((total - BytesReceived) / DownloadSpeed.Value);
            }

            var percentage = total > 0 ? (int)(BytesReceived * 100 / total) : 0;
            DownloadProgressChanged?.Invoke(this, new DownloadFileProgressChangedArgs(percentage, fileName, source,
                BytesReceived, total, DownloadSpeed, RemainingTime));
        }

        private void Complete(CompletedState state, string fileName, Uri source, TimeSpan time, Exception error)
        {
            // The counts come from the last try only.
            DownloadFileCompleted?.Invoke(this, new DownloadFileCompletedArgs(state, fileName, source, time,
                TotalBytesToReceive, BytesReceived, error));
        }

        private static string ServerFileName(Uri source, WebResponse response)
        {
            var disposition = response.Headers["Content-Disposition"];
            if (!string.IsNullOrEmpty(disposition))
            {
                try
                {
                    // A header that ContentDisposition cannot parse falls through to the address
                    // name. Path.GetFileName drops any folder part that the header's name
                    // contains.
                    var name = new System.Net.Mime.ContentDisposition(disposition).FileName;
                    if (!string.IsNullOrEmpty(name))
                    {
                        return Path.GetFileName(name.Trim('"'));
                    }
                }
                catch (FormatException)
                {
                }
            }

            // Without a usable header, the last segment of the final address after redirects is
            // used, or the requested address when there is none.
            return Path.GetFileName((response.ResponseUri ?? source).LocalPath);
        }
    }
}
