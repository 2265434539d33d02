/*
 * Downloads a list of packages in parallel, using one IFileDownloader per package, and turns their
 * per-file events into batch-level events. DownloadAsync builds pool, which maps each wired
 * downloader to its package, and then starts every download. Each finished file's path is written
 * back to its package. DownloadCompleted is raised once every downloader in pool reports
 * DownloadFinished. Progress from all downloaders is summed into one percentage, throttled by the
 * interval and raised only when it rises. An error or cancel from any single file cancels the
 * whole batch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class BatchDownloader : IBatchDownloader
    {
        /// <summary>
        /// The default applies until a caller passes a nonzero interval.
        /// </summary>
        private static readonly TimeSpan DefaultProgressUpdateInterval = TimeSpan.FromMilliseconds(250);

        private readonly IFileDownloaderFactory fileDownloaderFactory;

        private readonly object lockObject = new object();
        /// <summary>
        /// A nonzero interval stays in effect for later batches. Passing TimeSpan.Zero keeps
        /// whatever value was last set instead of restoring the default.
        /// </summary>
        private TimeSpan progressMessageSendInterval = DefaultProgressUpdateInterval;
        /// <summary>
        /// Replaced on each DownloadAsync call. Completion events from downloaders that are no
        /// longer in pool are ignored.
        /// </summary>
        private System.Collections.Generic.Dictionary<IFileDownloader, IPackageItem> pool;
        private List<IPackageItem> downloadPackage;
        private string directory;
        private DateTime lastDownloadProgressChangedEventFired;
        /// <summary>
        /// The highest percentage reported so far in this batch. Reset at the start of each batch.
        /// </summary>
        private float totalPercentage;
        private bool isDownloadCanceled;

        public BatchDownloader(IFileDownloaderFactory fileDownloaderFactory)
        {
            this.fileDownloaderFactory = fileDownloaderFactory;
        }

        public event DownloadCompletedEventHandler DownloadCompleted;
        public event DownloadErrorEventHandler DownloadError;
        public event AccumulatedDownloadProgressChangedEventHandler DownloadProgressChanged;
        public event DownloadFileCanceledEventHandler DownloadCanceled;

        public void DownloadAsync(List<IPackageItem> package, string downloadDirectory, TimeSpan progressUpdateInterval)
        {
            if (progressUpdateInterval != TimeSpan.Zero)
            {
                progressMessageSendInterval = progressUpdateInterval;
            }

            totalPercentage = 0;

            lock (lockObject)
            {
                isDownloadCanceled = false;
            }

            pool = new System.Collections.Generic.Dictionary<IFileDownloader, IPackageItem>();
            downloadPackage = package;
            directory = downloadDirectory;

            // With an empty list no download starts, and DownloadCompleted is never raised because
            // only a file-completed callback raises it.
            foreach (var packageItem in downloadPackage)
            {
                IFileDownloader fileDownloader = CreateDownloader();
                pool.Add(fileDownloader, packageItem);
            }

            // Downloads start in a separate loop, so pool is complete before any callback can test
            // pool.All.
            foreach (var item in pool)
            {
                item.Key.DownloadFileAsyncPreserveServerFileName(item.Value.DownloadUri, directory);
            }
        }

        public void CancelDownload()
        {
            lock (lockObject)
            {
                isDownloadCanceled = true;

                foreach (var downloader in pool)
                {
                    downloader.Key.CancelDownload();
                }
            }
        }

        public void InvalidatePackageCache(List<IPackageItem> list)
        {
            foreach (var packageItem in list)
            {
                // When no entry matches, FirstOrDefault returns a default pair whose Key is null.
                // That is why the null check follows.
                var fileDownloader = pool.FirstOrDefault(o => o.Value == packageItem).Key;
                if (fileDownloader != null)
                {
                    fileDownloader.InvalidateCache(packageItem.DownloadUri);
                }
            }
        }

        private IFileDownloader CreateDownloader()
        {
            var fileDownloader = fileDownloaderFactory.Create();
            fileDownloader.DownloadFileError += OnDownloadFileError;
            fileDownloader.DownloadProgressChanged += OnDownloadProgressChanged;
            fileDownloader.DownloadFileCompleted += OnDownloadFileCompleted;
            fileDownloader.DownloadFileCanceled += OnDownloadFileCanceled;
            return fileDownloader;
        }

        private void OnDownloadFileCompleted(object sender, DownloadFileBaseArgs args)
        {
            var currentDownloader = sender as IFileDownloader;
            if (currentDownloader == null || !pool.ContainsKey(currentDownloader))
            {
                return;
            }

            // This is the saved path that ApplicationInstaller later checks, verifies and runs as
            // the package's install file.
            pool[currentDownloader].InstallFileName = args.FileName;

            if (pool.All(entry => entry.Key.DownloadFinished) && DownloadCompleted != null)
            {
                lock (lockObject)
                {
                    // The flag is read under the same lock that CancelDownload takes to set it, so
                    // a batch seen as canceled does not report completion.
                    if (isDownloadCanceled)
                    {
                        return;
                    }

                    DownloadCompleted(this, new AccumulatedDownloadCompletedEventArgs(downloadPackage));
                }
            }
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args)
        {
            if (DownloadProgressChanged == null)
            {
                return;
            }

            lock (lockObject)
            {
                // Progress is held back until every downloader has started, because the summed
                // total size would otherwise grow as later files begin. It also stops once all
                // downloads have finished.
                if (isDownloadCanceled || pool.All(entry => entry.Key.DownloadFinished) || !pool.All(entry => entry.Key.DownloadStarted))
                {
                    return;
                }

                // Example: with a 250 ms interval, a callback 100 ms after the last accepted one
                // is dropped.
                if (DateTime.Now - lastDownloadProgressChangedEventFired < progressMessageSendInterval)
                {
                    return;
                }

                // The timestamp is updated even when no event is raised below.
                lastDownloadProgressChangedEventFired = DateTime.Now;

                var totalSize = pool.Sum(entry => entry.Key.TotalBytesToReceived);
                var totalReceived = pool.Sum(entry => entry.Key.BytesReceived);

                // Example: 30 of 100 bytes plus 20 of 300 bytes gives 50/400 = 12.5%, reported as
                // 12. A total of 0 with nothing received gives NaN, so the comparison below fails
                // and nothing is raised.
                float currentPercentage = (float)totalReceived / (float)totalSize * 100;

                // Only increases are reported, so the percentage never goes backwards within a
                // batch.
                if (totalPercentage < currentPercentage)
                {
                    totalPercentage = currentPercentage;
                    DownloadProgressChanged(this, new AccumulatedDownloadProgressChangedEventArgs(totalReceived, totalSize, (int)currentPercentage, null));
                }
            }
        }

        private void OnDownloadFileError(object sender, DownloadFileErrorArgs args)
        {
            // One failing file cancels every downloader in the batch before the error is
            // forwarded.
            CancelDownload();

            if (DownloadError != null)
            {
                DownloadError(this, new DownloadFileErrorArgs(
                                                args.FileName,
                                                args.FileSource,
                                                args.Error,
                                                args.OriginalFileName));
            }
        }

        private void OnDownloadFileCanceled(object sender, DownloadFileBaseArgs args)
        {
            // A cancel from one file cancels every other downloader in the batch as well.
            CancelDownload();

            if (DownloadCanceled != null)
            {
                DownloadCanceled(this, args);
            }
        }
    }
}
