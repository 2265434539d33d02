/*
 * Runs downloads one at a time: Enqueue either claims the single busy slot and starts at once or
 * parks the context in DownloadQueue. Each URI attempt uses a fresh downloader, and the completion
 * handler decides whether to fall back to the context's next URI, move on to the next queued
 * context, or clear the queue after a non-optional failure. _isDownloading and the queue are
 * guarded by _downloadQueueLock, while _currentContext and _downloader belong to the active
 * download. Outcomes go out through the Started, ProgressChanged and Finished events and a status
 * stream that only emits on change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Dalrotia.Common.Guards;
using Dalrotia.FileDownloader;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using Dalrotia.Spotlight.Bootstrapper.Reactive;
using Dalrotia.Spotlight.Bootstrapper.Reactive.Subjects;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Download
{
    [ExportEx(typeof(IDownloadScheduler))]
    [ExportEx(typeof(IDownloadStatusFeed))]
    public class DownloadScheduler : IDownloadScheduler, IDownloadStatusFeed
    {
        private readonly IDownloaderFactory _downloaderFactory;
        private readonly IFileSystemUtils _fileSystemUtils;
        private readonly IBootstrapperRegistry _bootstrapperRegistry;
        private readonly ILogger _logger;

        /// <summary>
        /// Contexts waiting for the slot, in arrival order; within this class they are only touched
        /// under _downloadQueueLock.
        /// </summary>
        internal Queue<DownloadContext> DownloadQueue { get; }

        private readonly object _downloadQueueLock = new object();


        public event EventHandler<StartedEventArgs> Started;

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<FinishedEventArgs> Finished;

        /// <summary>
        /// Context of the download in progress; set by StartDownload(DownloadContext) and read by
        /// every handler, so it must not change before Finished is raised.
        /// </summary>
        private DownloadContext _currentContext;
        /// <summary>
        /// Starts as Idle; UpdateStatus compares against its Value so that only changes are pushed.
        /// </summary>
        private readonly BehaviorSubject<DownloadStatus> _status = new BehaviorSubject<DownloadStatus>(DownloadStatus.Idle);
        /// <summary>
        /// Successful downloads keyed by source URI, filled only for contexts with ReuseDownload; a
        /// later context whose first URI is found here, with its file still on disk, skips the
        /// network.
        /// </summary>
        private readonly Dictionary<Uri, DownloadFileCompletedArgs> _reusableDownloads =
            new Dictionary<Uri, DownloadFileCompletedArgs>();

        /// <summary>
        /// Downloader of the active attempt; null when idle or after completion, which Cancel uses
        /// to decide whether there is anything to stop.
        /// </summary>
        private IFileDownloader _downloader;
        /// <summary>
        /// True from the moment a context claims the slot until the queue drains or is cleared,
        /// including the gap between one URI failing and the next starting.
        /// </summary>
        private bool _isDownloading;
        /// <summary>
        /// Last percentage written to the log; -1 means none yet, so the first report is never
        /// taken as a repeat.
        /// </summary>
        private int _downloadProgress = -1;
        private bool? _isExtendedProgressLog;

        /// <summary>
        /// Read from the bootstrapper registry once, on first use, defaulting to false, then
        /// cached; when true every progress event is logged.
        /// </summary>
        public bool IsExtendedProgressLog
        {
            get
            {
                if (!_isExtendedProgressLog.HasValue)
                    _isExtendedProgressLog = _bootstrapperRegistry.Read("ExtendedProgressLog", false);
                return _isExtendedProgressLog.Value;
            }
        }

        public DownloadScheduler(IDownloaderFactory downloaderFactory, IFileSystemUtils fileSystemUtils, IBootstrapperRegistry bootstrapperRegistry, ILogger<DownloadScheduler> logger)
        {
            _downloaderFactory = downloaderFactory;
            _fileSystemUtils = fileSystemUtils;
            _bootstrapperRegistry = bootstrapperRegistry;
            _logger = logger;
            DownloadQueue = new Queue<DownloadContext>();
        }

        /// <summary>
        /// Each context gets its own new directory at enqueue time, even if it then waits in the
        /// queue. Only the caller that claimed the slot starts the download, and it does so outside
        /// the lock.
        /// </summary>
        public void Enqueue(DownloadInfo downloadInfo, bool optional = false)
        {
            Guard.NotNull(downloadInfo, nameof(downloadInfo));
            var context = new DownloadContext(downloadInfo, _fileSystemUtils.CreateUniqueDirectory(), optional);
            if (CanStartDownload(context))
                StartDownload(context);
        }

        public void Cancel()
        {
            // With no active downloader, Cancel just drops pending contexts and frees the slot.
            // Otherwise it empties the queue and sends the cancel request; the Cancelled
            // completion then calls DownloadNext, which finds the queue empty and frees the slot.
            var downloader = _downloader;
            if (downloader == null)
            {
                ClearQueue();
                return;
            }

            // The slot stays taken until the cancelled download reports completion.
            lock (_downloadQueueLock)
                DownloadQueue.Clear();
            downloader.CancelDownloadAsync();
        }

        public IDisposable Subscribe(Reactive.IObserver<DownloadStatus> observer)
        {
            return _status.Subscribe(observer);
        }

        /// <summary>
        /// Atomic check-and-claim. It shares the lock with Dequeue, so a context queued while the
        /// last download finishes is either dequeued by it or finds the slot free.
        /// </summary>
        private bool CanStartDownload(DownloadContext context)
        {
            lock (_downloadQueueLock)
            {
                if (_isDownloading)
                {
                    DownloadQueue.Enqueue(context);
                    return false;
                }

                _isDownloading = true;
                return true;
            }
        }

        private void StartDownload(DownloadContext context)
        {
            _currentContext = context;
            var currentUri = _currentContext.GetNextDownloadUri();
            // Reuse applies only when ReuseDownload is set and the first URI succeeded before with
            // its file still present. With a CustomTargetFileName, the cached name must end with
            // it: a cached name ending in \setup.exe matches setup.exe. Otherwise the file is
            // downloaded again into the new directory.
            if (context.DownloadInfo.ReuseDownload && TryGetAlreadyDownloadedFile(currentUri, out var completedArgs))
            {
                if (string.IsNullOrEmpty(_currentContext.DownloadInfo.CustomTargetFileName) ||
                    completedArgs.FileName.EndsWith(_currentContext.DownloadInfo.CustomTargetFileName))
                {
                    _logger.Debug("Nothing to download. File exists already.");
                    // No downloader is created. Completion runs synchronously from here, so
                    // consecutive reusable contexts chain through DownloadNext on the same call
                    // stack.
                    FireDownloadCompleted(completedArgs);
                    return;
                }
            }
            StartDownload(currentUri);
        }

        /// <summary>
        /// Builds a Succeeded result from the cached one, with zero duration and no error, and
        /// feeds it through OnFileDownloadCompleted so Finished, status and the queue advance as
        /// for a real download.
        /// </summary>
        private void FireDownloadCompleted(DownloadFileCompletedArgs completedArgs)
        {
            OnFileDownloadCompleted(this,
                new DownloadFileCompletedArgs(CompletedState.Succeeded, completedArgs.FileName,
                    completedArgs.FileSource, TimeSpan.Zero,
                    completedArgs.BytesTotal, completedArgs.BytesReceived, null));
        }

        /// <summary>
        /// A cache hit whose file has since been deleted counts as a miss.
        /// </summary>
        private bool TryGetAlreadyDownloadedFile(Uri uri, out DownloadFileCompletedArgs completedArgs)
        {
            if (_reusableDownloads.TryGetValue(uri, out completedArgs))
                return _fileSystemUtils.FileExists(completedArgs.FileName);
            completedArgs = null;
            return false;
        }

        /// <summary>
        /// One downloader per URI attempt. The handlers are hooked here and removed in
        /// ResetDownloader, so a finished attempt's downloader stops reporting to this scheduler.
        /// </summary>
        private void StartDownload(Uri source)
        {
            _downloadProgress = -1;
            _downloader = _downloaderFactory.Create();
            _downloader.DownloadProgressChanged += OnDownloadProgressChanged;
            _downloader.DownloadFileCompleted += OnFileDownloadCompleted;
            _downloader.DownloadRetryInitiated += OnDownloadRetryInitiated;

            // Without a custom name, the server's file name is kept inside the context's
            // directory; with one, the full target path is built from both.
            if (string.IsNullOrEmpty(_currentContext.DownloadInfo.CustomTargetFileName))
            {
                _downloader.DownloadFileAsyncPreserveServerFileName(source, _currentContext.Destination.FullName);
            }
            else
            {
                _downloader.DownloadFileAsync(source,
                    Path.Combine(_currentContext.Destination.FullName,
                        _currentContext.DownloadInfo.CustomTargetFileName));
            }

            // Raised for every URI tried, fallbacks included, after the download call has been
            // issued.
            Started?.Invoke(this, new StartedEventArgs(_currentContext, source));

            _logger.Info($"Download Started: {source}");
        }

        /// <summary>
        /// Every event reaches ProgressChanged and sets Downloading, which also ends a Stuck state;
        /// only logging is thinned.
        /// </summary>
        private void OnDownloadProgressChanged(object sender, DownloadFileProgressChangedArgs args)
        {
            if (ShouldLogProgress(args))
            {
                _logger.Debug($"File download from {args.FileSource}, progress changed to {args.ProgressPercentage}. " +
                              $"Bytes received {args.BytesReceived}, remaining time {args.RemainingTime}");

                _downloadProgress = args.ProgressPercentage;
            }

            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(_currentContext, args));
            UpdateStatus(DownloadStatus.Downloading);
            if (IsExtendedProgressLog)
                _logger.Debug("Progress changed event handled");
        }

        /// <summary>
        /// Outside extended mode, a repeat of the last logged value is skipped; after that, 0–5 and
        /// multiples of 10 are kept. For example 3 logs, 37 skips, 40 logs, and 40 again skips.
        /// </summary>
        private bool ShouldLogProgress(System.ComponentModel.ProgressChangedEventArgs args)
        {
            if (IsExtendedProgressLog)
                return true;

            if (_downloadProgress == args.ProgressPercentage)
                return false;

            return args.ProgressPercentage <= 5 || args.ProgressPercentage % 10 == 0;
        }

        /// <summary>
        /// The downloader is unhooked and status set to Idle before the outcome is chosen, so the
        /// next attempt starts from a clean state.
        /// </summary>
        private void OnFileDownloadCompleted(object sender, DownloadFileCompletedArgs args)
        {
            _logger.Debug($"Download completed {args.FileSource}: {args.State}");

            ResetDownloader(args);
            UpdateStatus(DownloadStatus.Idle);

            // Computed from the source that just finished: for [A, B], A failing gives B and B
            // failing gives null.
            var nextDownloadUri = _currentContext.GetNextDownloadUri(args.FileSource);

            switch (args.State)
            {
                // Finished comes before DownloadNext because starting the next context replaces
                // _currentContext, which InvokeFinished reads.
                case CompletedState.Succeeded:
                    UpdateReusableDownloads(args);
                    InvokeFinished(args, FinishedDownloadState.Success);
                    DownloadNext();
                    break;
                // A failed URI with a fallback keeps the slot and the context and moves to the
                // next URI.
                case CompletedState.Failed when nextDownloadUri != null:
                    InvokeFinished(args, FinishedDownloadState.TryNextUrl);
                    StartDownload(nextDownloadUri);
                    break;
                // An optional context tolerates failure of its last URI: it reports Fail and the
                // queue carries on.
                case CompletedState.Failed when _currentContext.Optional:
                    InvokeFinished(args, FinishedDownloadState.Fail);
                    DownloadNext();
                    break;
                case CompletedState.Cancelled:
                    InvokeFinished(args, FinishedDownloadState.Cancelled);
                    DownloadNext();
                    break;
                // A non-optional failure with no URI left, or any other state, drops every pending
                // context. Clearing before Finished means a handler sees a free slot, and an
                // Enqueue from it starts at once.
                default:
                    ClearQueue();

                    InvokeFinished(args, FinishedDownloadState.Fail);
                    break;
            }
        }

        private void UpdateReusableDownloads(DownloadFileCompletedArgs completedArgs)
        {
            // Results without a file name are not cached, and the first success per source is
            // never overwritten.
            if (!_currentContext.DownloadInfo.ReuseDownload || string.IsNullOrEmpty(completedArgs.FileName))
                return;

            if (!_reusableDownloads.ContainsKey(completedArgs.FileSource))
                _reusableDownloads.Add(completedArgs.FileSource, completedArgs);
        }

        /// <summary>
        /// Nulling _downloader lets Cancel treat the scheduler as idle. On the reuse path it is
        /// already null, so only the log runs.
        /// </summary>
        private void ResetDownloader(DownloadFileCompletedArgs args)
        {
            _downloadProgress = -1;
            _logger.Info($"File download completed from {args.FileSource}. Result is: {args.State}. " +
                         $"Filename: {(!string.IsNullOrEmpty(args.FileName) ? args.FileName : "N/A")}");

            if (_downloader != null)
            {
                _downloader.DownloadProgressChanged -= OnDownloadProgressChanged;
                _downloader.DownloadFileCompleted -= OnFileDownloadCompleted;
                _downloader.DownloadRetryInitiated -= OnDownloadRetryInitiated;
                _downloader = null;
            }
        }

        private void OnDownloadRetryInitiated(object sender, DownloadRetryInitiatedArgs e)
        {
            // The next progress event switches the status back to Downloading.
            UpdateStatus(DownloadStatus.Stuck);
        }

        private void InvokeFinished(DownloadFileCompletedArgs args, FinishedDownloadState state)
        {
            Finished?.Invoke(this,
                new FinishedEventArgs(_currentContext.DownloadInfo, state,
                    args));
        }

        private void DownloadNext()
        {
            // If Dequeue finds nothing, the slot has already been released; otherwise the next
            // context starts while the slot stays claimed.
            var context = Dequeue();

            if (context == null)
            {
                _logger.Debug("Nothing to download");
                return;
            }

            StartDownload(context);
        }

        /// <summary>
        /// Under the lock, it either takes the next context or releases the slot when the queue is
        /// empty; the status goes Idle in both cases.
        /// </summary>
        private DownloadContext Dequeue()
        {
            DownloadContext dequeue;
            lock (_downloadQueueLock)
            {
                if (DownloadQueue.Any())
                    dequeue = DownloadQueue.Dequeue();
                else
                {
                    _isDownloading = false;
                    dequeue = null;
                }
            }

            UpdateStatus(DownloadStatus.Idle);
            return dequeue;
        }

        /// <summary>
        /// Used on Cancel while idle and after a fatal failure; it frees the slot and discards
        /// pending contexts in one locked step.
        /// </summary>
        private void ClearQueue()
        {
            _logger.Debug("Clearing queue");
            lock (_downloadQueueLock)
            {
                _isDownloading = false;
                DownloadQueue.Clear();
            }

            UpdateStatus(DownloadStatus.Idle);
        }

        /// <summary>
        /// Pushes only real changes, so a stream of progress events produces a single Downloading
        /// notification.
        /// </summary>
        private void UpdateStatus(DownloadStatus newStatus)
        {
            if ( _status.Value != newStatus)
            {
                _logger.Debug($"New status: {newStatus}");
                _status.OnNext(newStatus);
            }
        }
    }
}
