/*
 * Serializes downloads: only one package list is handed to the multi-file downloader at a time,
 * and lists submitted while it is busy wait in a queue. currentWorkItem and cancelPending, guarded
 * by workItemLock, describe the running download. The downloader's completion event clears them
 * and starts the next queued list on a thread-pool thread. Cancelling the running list sets
 * cancelPending so that its completion is swallowed instead of reported. Every event carries the
 * list instance Start received, which listeners use to match events back to their request.
 */
using Dalrotia.FileDownloader;
using Dalrotia.OE.WinCore.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    [Export(typeof(ISynchronizedDownloader))]
    public class SynchronizedDownloader : ISynchronizedDownloader
    {
        private readonly IMultiFileDownloader multiFileDownloader;

        /// <summary>
        /// The list currently being downloaded. It is null when idle or right after a cancel.
        /// </summary>
        private WorkItem currentWorkItem;
        /// <summary>
        /// Set when the running download was cancelled and its completion has not yet arrived.
        /// While it is set, Start queues instead of starting.
        /// </summary>
        private bool cancelPending;
        /// <summary>
        /// Passed to each DownloadAsync call as the interval between progress reports.
        /// </summary>
        readonly TimeSpan progressUpdateInterval = TimeSpan.FromSeconds(1);
        private readonly object workItemLock = new object();
        private readonly ListQueue<WorkItem> queue = new ListQueue<WorkItem>();

        public event EventHandler<SynchronizedDownloaderStartedEventArgs> DownloadStarted;
        public event EventHandler<SynchronizedDownloaderProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<SynchronizedDownloaderCompletedEventArgs> DownloadCompleted;

        [ImportingConstructor]
        public SynchronizedDownloader(IMultiFileDownloader multiFileDownloader)
        {
            this.multiFileDownloader = multiFileDownloader;
            this.multiFileDownloader.DownloadsProgressChanged += MultiFileDownloaderOnDownloadsProgressChanged;
            this.multiFileDownloader.DownloadsCompleted += MultiFileDownloaderOnDownloadsCompleted;
        }

        /// <summary>
        /// Note that this is false in the window after a cancel when cancelPending is set and the
        /// queue is empty.
        /// </summary>
        public bool IsBusy { get { return currentWorkItem != null || queue.Count > 0; } }

        /// <summary>
        /// Takes and clears the state in one lock. With cancelPending set, the completion belongs
        /// to a cancelled download and is not reported; otherwise DownloadCompleted carries the
        /// current list. In both cases the next queued list is started afterwards.
        /// </summary>
        void MultiFileDownloaderOnDownloadsCompleted(object sender, MultiDownloadFileCompletedArgs multiDownloadFileCompletedArgs)
        {
            WorkItem workItem;
            lock (workItemLock)
            {
                workItem = cancelPending ? null : currentWorkItem;
                cancelPending = false;
            }

            if (workItem == null)
            {
                HandlePendingWorkItem();
                return;
            }

            var args = new SynchronizedDownloaderCompletedEventArgs(workItem.PackageItems, multiDownloadFileCompletedArgs);
            // Raised while currentWorkItem still refers to this list, so a Start called from a
            // handler is queued rather than started.
            DownloadCompleted.SafeInvoke(this, args);

            HandlePendingWorkItem();
        }

        private void HandlePendingWorkItem()
        {
            WorkItem workItem;
            lock (workItemLock)
            {
                // Cleared inside the lock before dequeueing, so a concurrent Start either queues
                // behind the next item or becomes current itself. A cancel that came after the
                // completion was taken waits for no further completion.
                currentWorkItem = null;
                cancelPending = false;

                if (!queue.TryDequeue(out workItem))
                {
                    return;
                }

                currentWorkItem = workItem;
            }

            // The next download starts on a thread-pool thread, so this completion handler returns
            // first. Its DownloadStarted is raised on that thread, and any exception is only
            // logged, once for each package.
            ThreadPool.QueueUserWorkItem(state =>
            {
               try
               {
                   DownloadPackageItemAsync(workItem.PackageItems);
               }
               catch (Exception exception)
               {
                   workItem.PackageItems.ForEach(pi => LoggerFacade.GetCurrentClassLogger().Error(exception, String.Format("Error occured during download of: {0}, {1}", pi.ServiceIdentifier, pi.DownloadUri)));
               }
            });
        }

        void MultiFileDownloaderOnDownloadsProgressChanged(object sender, MultiDownloadFileProgressChangedArgs multiDownloadFileProgressChangedArgs)
        {
            // Reads currentWorkItem once, without the lock. After a cancel it is null, so late
            // progress from the cancelled download is dropped.
            var workItem = currentWorkItem;
            if (workItem == null)
            {
                return;
            }

            var args = new SynchronizedDownloaderProgressChangedEventArgs(workItem.PackageItems, multiDownloadFileProgressChangedArgs);
            ProgressChanged.SafeInvoke(this, args);
        }

        /// <summary>
        /// Validates, then either queues the list or makes it current and starts it on the caller's
        /// thread, raising DownloadStarted before returning.
        /// </summary>
        public void Start(List<DownloadPackage> packageItems)
        {
            ValidatePackageItems(packageItems);

            var workItem = new WorkItem(packageItems);

            lock (workItemLock)
            {
                if (currentWorkItem != null || cancelPending)
                {
                    queue.Enqueue(workItem);
                    return;
                }

                currentWorkItem = workItem;
            }

            DownloadPackageItemAsync(packageItems);
        }

        private void DownloadPackageItemAsync(List<DownloadPackage> packageItems)
        {
            DownloadStarted.SafeInvoke(this, new SynchronizedDownloaderStartedEventArgs(packageItems));
            multiFileDownloader.DownloadAsync(packageItems, progressUpdateInterval);
        }

        /// <summary>
        /// Returns 1 when the running download matched. Otherwise it returns how many queued lists
        /// for that service were removed, or 0 if none were.
        /// </summary>
        public int Cancel(string serviceIdentifier)
        {
            lock (workItemLock)
            {
                if (currentWorkItem != null && currentWorkItem.RelatedServiceIdentifier.Equals(serviceIdentifier))
                {
                    // The queue is advanced when the downloader raises completion for the cancelled
                    // download, which is then ignored; until then Start queues.
                    currentWorkItem = null;
                    cancelPending = true;
                    multiFileDownloader.Cancel();
                    return 1;
                }
            }

            return queue.RemoveAll(p => p.RelatedServiceIdentifier.Equals(serviceIdentifier));
        }

        /// <summary>
        /// Only the first package's ServiceIdentifier is checked, and that value alone identifies
        /// the list when Cancel is called.
        /// </summary>
        private void ValidatePackageItems(List<DownloadPackage> packageItems)
        {
            if (packageItems == null)
            {
                throw new ArgumentNullException("packageItems");
            }
            if (packageItems.Count == 0)
            {
                throw new ArgumentException("No items in packageItem list.", "packageItems");
            }
            if (packageItems.Any(i => i.DownloadUri == null))
            {
                throw new ArgumentException("DownloadUri is not set.", "packageItems");
            }
            if (string.IsNullOrEmpty(packageItems.First().ServiceIdentifier))
            {
                throw new ArgumentException("Service identifier is not set.", "packageItems");
            }
        }

        private class WorkItem
        {
            public WorkItem(List<DownloadPackage> packageItems)
            {
                PackageItems = packageItems;
                // The service identifier is taken from the first package when the item is built.
                RelatedServiceIdentifier = packageItems.First().ServiceIdentifier;
            }

            public string RelatedServiceIdentifier { get; private set; }

            public List<DownloadPackage> PackageItems { get; private set; }
        }
    }
}
