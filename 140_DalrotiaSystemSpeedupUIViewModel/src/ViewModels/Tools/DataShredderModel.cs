/*
 * Holds the state of one data-shredding flow that its pages share. It starts a run through the
 * partition shredder service, passes progress on to listeners, and when the run completes it
 * records one PartitionProgress per reported partition and opens the result page. Navigation goes
 * through MainViewModel, which must be set before any navigating method is called. Service
 * handlers are attached for each run and removed when it finishes. A separate one-shot handler
 * answers disk queries.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools
{
    public class DataShredderModel
    {
        /// <summary>
        /// Set only when the service raises OnStarted, and cleared on finish or cancel. EnterFlow
        /// uses it to reopen the progress page.
        /// </summary>
        private bool _isShredding;
        private bool _isCancelled;
        private ShreddingFeature _feature;
        /// <summary>
        /// True while a disk query is pending, so repeated calls to QueryPhysicalDisks send only
        /// one request.
        /// </summary>
        private bool _queryDisks;

        /// <summary>
        /// Filled by OnFinished and cleared at the start of the next run.
        /// </summary>
        internal List<PartitionProgress> PartitionProgresses { get; } = new List<PartitionProgress>();

        [Dependency]
        public IPartitionShredderServiceClient PartitionShredderService { get; set; }

        public IFeatureMainViewModel MainViewModel { get; set; }

        public event Action<List<string>> OnDisks;
        public event Action<string, double> Progress;

        public event Action Done;

        public bool IsCancelled => _isCancelled;

        public void EnterFlow()
        {
            NavigateTo(_isShredding ? DataShredderPage.Progress : DataShredderPage.Editor);
        }

        private void NavigateTo(DataShredderPage page)
        {
            MainViewModel.SetActivePage(page);
        }

        public void StartShredding(List<string> paths, ShredderMethods method, ShreddingFeature feature, string shreddedDiskLabel)
        {
            PartitionProgresses.Clear();

            // Stored so that every PartitionProgress built in OnFinished carries the feature of
            // this run.
            _feature = feature;

            // The handlers are detached and attached again for each run and detached in OnFinished,
            // so each run has exactly one set of handlers.
            PartitionShredderService.OnStarted -= OnStarted;
            PartitionShredderService.OnProgress -= OnProgress;
            PartitionShredderService.OnFinished -= OnFinished;
            PartitionShredderService.OnStarted += OnStarted;
            PartitionShredderService.OnProgress += OnProgress;
            PartitionShredderService.OnFinished += OnFinished;
            var args = new PartitionShredderArgs
                {
                    DeletionMethod = method,
                    Feature = feature,
                    Paths = paths,
                    ShreddedDiskLabel = shreddedDiskLabel
                };
            PartitionShredderService.Shred(args);

            // The progress page is shown right after the request is sent, before OnStarted
            // arrives.
            NavigateTo(DataShredderPage.Progress);
        }

        public void ExitFlow()
        {
            // Leaving during a run cancels the service first, then returns to the parent page.
            if (_isShredding)
            {
                CancelShredding();
            }

            NavigateTo(DataShredderPage.Parent);
        }

        public void CancelShredding()
        {
            // IsCancelled lets pages tell a cancelled run from a completed one. The flags are set
            // right after the cancel request, without waiting for OnFinished.
            PartitionShredderService.Cancel();

            _isShredding = false;
            _isCancelled = true;
        }

        private void OnStarted(object sender)
        {
            _isShredding = true;
            _isCancelled = false;
        }

        private void OnProgress(object sender, PartitionShredderProgressEventArgs e)
        {
            Progress?.Invoke(e.CurrentPartition, e.ProgressPromille);
        }

        private void OnFinished(object sender, PartitionShredderFinishedEventArgs e)
        {
            _isShredding = false;
            // Detaching here pairs with the attach in StartShredding, so the next run starts with
            // no leftover handlers.
            PartitionShredderService.OnStarted -= OnStarted;
            PartitionShredderService.OnProgress -= OnProgress;
            PartitionShredderService.OnFinished -= OnFinished;

            // Entries are added in this order: processed, failed, remaining. Processed ones are
            // marked IsDone, failed ones carry the reported reason, and remaining ones have
            // neither. Example: one processed and one remaining partition give two entries, with
            // the first one done.
            if (e?.ProcessedPartitions != null)
            {
                foreach (var path in e.ProcessedPartitions)
                {
                    PartitionProgresses.Add(new PartitionProgress
                        {
                            Path = path,
                            Feature = _feature,
                            IsDone = true
                        });
                }

                foreach (var item in e.ErrorPartitions)
                {
                    PartitionProgresses.Add(new PartitionProgress
                        {
                            Path = item.path,
                            Feature = _feature,
                            Error = item.Reason
                        });
                }

                foreach (var path in e.RemainingPartitions)
                {
                    PartitionProgresses.Add(new PartitionProgress
                        {
                            Path = path,
                            Feature = _feature
                        });
                }
            }
            // The result page is shown even when no partition lists came back, and then Done
            // notifies listeners.
            NavigateTo(DataShredderPage.Result);

            Done?.Invoke();
        }

        internal void QueryPhysicalDisks()
        {
            if (!_queryDisks)
            {
                _queryDisks = true;

                PartitionShredderService.OnDisks += PartitionShredderService_OnDisks;

                PartitionShredderService.QueryPhysicalDisks();
            }
        }

        private void PartitionShredderService_OnDisks(object sender, PartitionShredderQueryAllPhysicalDisksEventArgs e)
        {
            // The handler removes itself and turns a null answer into an empty list. It then
            // clears the pending flag so a new query can be sent.
            PartitionShredderService.OnDisks -= PartitionShredderService_OnDisks;

            OnDisks?.Invoke(e?.Disks ?? new List<string>());

            _queryDisks = false;
        }
    }
}
