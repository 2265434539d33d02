/*
 * Downloads a batch of packages in parallel and reports them as one. DownloadAsync resets the
 * shared progress state, creates one downloader per package in a pool and starts them all. Each
 * downloader's progress and completion events come back to this instance. Progress is throttled
 * and aggregated over the whole pool, and completion results are collected by install id.
 * DownloadsCompleted fires once every pooled downloader has reported, and a failure in a batch of
 * more than one cancels the others. DownloadAsync must run before Cancel, since the pool exists
 * only after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Dalrotia.FileDownloader;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IMultiFileDownloader))]
    public class MultiFileDownloader : IMultiFileDownloader
    {
        #region constants
        private static readonly TimeSpan DefaultProgressUpdateInterval = TimeSpan.FromMilliseconds(250);
        #endregion

        #region fields

        private readonly IFileDownloaderFactory fileDownloaderFactory;
        /// <summary>
        /// Maps each downloader to the package it fetches; it is rebuilt on each DownloadAsync
        /// call, so the completion handler ignores events from earlier downloaders.
        /// </summary>
        private Dictionary<IFileDownloader, DownloadPackage> pool;
        /// <summary>
        /// Keyed by the package's InstallId; its count reaching the pool's count is the completion
        /// condition.
        /// </summary>
        private Dictionary<Guid, DownloadFileCompletedArgs> completedDownloads;
        /// <summary>
        /// Defaults to DateTime.MinValue, so the first progress report after construction passes
        /// the throttle; DownloadAsync does not reset it.
        /// </summary>
        private DateTime lastDownloadProgressChangedEventFired;
        /// <summary>
        /// Highest percentage reported for the current batch; only a higher value raises a progress
        /// event, so reported progress never goes down.
        /// </summary>
        private float totalPercentage;
        private TimeSpan progressMessageSendInterval = DefaultProgressUpdateInterval;
        #endregion

        #region constructor
        [ImportingConstructor]
        public MultiFileDownloader(IFileDownloaderFactory fileDownloaderFactory)
        {
            this.fileDownloaderFactory = fileDownloaderFactory;
        }
        #endregion

        #region events
        public event EventHandler<MultiDownloadFileCompletedArgs> DownloadsCompleted;
        public event EventHandler<MultiDownloadFileProgressChangedArgs> DownloadsProgressChanged;
        #endregion

        #region methods
        public void DownloadAsync(List<DownloadPackage> packageItems, TimeSpan progressUpdateInterval)
        {
            // TimeSpan.Zero keeps the current interval: 250 ms at first, or whatever an earlier
            // call set.
            if (progressUpdateInterval != TimeSpan.Zero)
            {
                progressMessageSendInterval = progressUpdateInterval;
            }

            totalPercentage = 0;
            pool = new Dictionary<IFileDownloader, DownloadPackage>();
            completedDownloads = new Dictionary<Guid, DownloadFileCompletedArgs>();

            foreach (var packageItem in packageItems)
            {
                var downloader = CreateDownloader();
                pool.Add(downloader, packageItem);
            }

            // Every downloader is registered in the pool before any starts, so a completion
            // arriving during this loop is counted against the full pool size.
            foreach (var downloadItem in pool)
            {
                downloadItem.Key.DownloadFileAsyncPreserveServerFileName(downloadItem.Value.DownloadUri, downloadItem.Value.DownloadPath);
            }
        }

        public void Cancel()
        {
            foreach (var downloadItem in pool)
            {
                downloadItem.Key.CancelDownloadAsync();
            }
        }
       
        private IFileDownloader CreateDownloader()
        {
            var fileDownloader = fileDownloaderFactory.Create(true);
            fileDownloader.DownloadProgressChanged += OnDownloadProgressChanged;
            fileDownloader.DownloadFileCompleted += OnDownloadFileCompleted;
            return fileDownloader;
        }
        
        private void OnDownloadFileCompleted(object sender, DownloadFileCompletedArgs args)
        {
            var fileDownloader = sender as IFileDownloader;
            // Events from downloaders that are not in the current pool, such as ones from an
            // earlier batch, are dropped.
            if (fileDownloader == null || !pool.ContainsKey(fileDownloader))
            {
                return;
            }
            // A second completion for the same install id is ignored, so it cannot be counted
            // twice.
            if (completedDownloads.ContainsKey(pool[fileDownloader].InstallId))
            {
                return;
            }

            completedDownloads.Add(pool[fileDownloader].InstallId, args);

            // The failed result is recorded before cancelling and is included in the args passed
            // to DownloadsCompleted.
            if (args.State == CompletedState.Failed)
            {
                OnDownloadFileFailed();

            }
            // The completed event carries the whole dictionary, successes and failures together,
            // keyed by install id.
            if (AreAllDownloadsFinished())
            {
                DownloadsCompleted.SafeInvoke(this, new MultiDownloadFileCompletedArgs(completedDownloads));
            }
        }

        private bool AreAllDownloadsFinished()
        {
            return completedDownloads.Count == pool.Count;
        }

        private void OnDownloadProgressChanged(object sender, DownloadFileProgressChangedArgs args)
        {
            var fileDownloader = sender as IFileDownloader;
            if (fileDownloader != null)
            {
                var downloadPackageItem = pool[fileDownloader];
                // Late progress from a downloader whose package has already completed is ignored.
                if (completedDownloads.ContainsKey(downloadPackageItem.InstallId))
                {
                    return;
                }
            }

            // With the default 250 ms interval, at most about four progress events per second
            // pass, whichever downloader sent them.
            if (DateTime.Now - lastDownloadProgressChangedEventFired < progressMessageSendInterval)
            {
                return;
            }

            // No aggregate is computed until every downloader knows its total size; this also
            // keeps the division below from using a zero total.
            if (pool.Any(entry => entry.Key.TotalBytesToReceive == 0))
            {
                return;
            }

            lastDownloadProgressChangedEventFired = DateTime.Now;

            var totalBytesToReceive = pool.Sum(entry => entry.Key.TotalBytesToReceive);
            var bytesReceived = pool.Sum(entry => entry.Key.BytesReceived);

            double? totalDownloadSpeed = null;
            // Speed and remaining time are reported only when every downloader supplies them, and
            // are null otherwise; remaining time is the sum of the per-file times, not the
            // longest.
            if (pool.All(entry => entry.Key.DownloadSpeed.HasValue))
            {
                totalDownloadSpeed = pool.Sum(entry => entry.Key.DownloadSpeed ?? 0);
            }

            TimeSpan? totalRemainingTime = null;
            if (pool.All(entry => entry.Key.RemainingTime.HasValue))
            {
                totalRemainingTime = pool.Aggregate(TimeSpan.Zero,
                    (current, entry) => current.Add(entry.Key.RemainingTime ?? TimeSpan.Zero));
            }

            // Example: totals of 100 and 300 bytes with 50 and 150 received give 200 / 400 * 100 =
            // 50, which is passed on truncated to an int.
            var percentage = ((float) bytesReceived / (float) totalBytesToReceive) * 100;
            if (totalPercentage < percentage)
            {
                totalPercentage = percentage;
                DownloadsProgressChanged.SafeInvoke(this,
                    new MultiDownloadFileProgressChangedArgs((int) percentage, bytesReceived, totalBytesToReceive,
                        totalDownloadSpeed, totalRemainingTime));
            }
        }

        private void OnDownloadFileFailed()
        {
            // With a single download there is nothing else to cancel; with more, Cancel is called
            // on every downloader in the pool.
            if(pool.Count > 1)
            {
                Cancel();
            }
        }
        #endregion
    }
}
