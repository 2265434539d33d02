/*
 * Drives an optimization run and presents its progress and result for a list of scanner items.
 * Once the container is set, InitializeCleaners builds two lists paired by Name: display items in
 * _scannerInfos and CleanerItem workers in _cleaners. A StartOptimizeMessage copies the scan
 * selection into those items and starts StartRepair on a background task. StartRepair optionally
 * creates a restore point, repairs each checked cleaner in turn, then post-processes the results.
 * The _optimizingState field is written by StartRepair, by StopCommand and by the cancellation
 * wait task, and each step reads it to decide whether to go on. Every step changes state through
 * ChangeScannerState, which also sets the matching display text and flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using Microsoft.Practices.Unity;
using FeatureUsedFeature = Dalrotia.SystemSpeedup.Core.Common.Library.FeatureUsedFeature;
using Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Promos;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Only items resolved for GlobalDefinitions.SupportedScanners have a CleanerItem of the same
    /// name. The ExpertMode, FullOptimization and headline items exist only in _scannerInfos, so
    /// every lookup by name across the two lists can come back empty.
    /// </summary>
    internal class OptimizationViewModel : ViewModel2, IViewModelEvents
    {
        #region Commands

        public ICommand StopCommand
        {
            get
            {
                // Sets Cancelling first, so the StartRepair loop skips every cleaner it has not
                // yet reached. It then asks the running repair services to cancel, and a
                // background task waits for them to settle.
                return GetCommand("StopCommand", delegate
                                                     {
                                                         Log.Verbose(LogModule.OtherViewModels, "<Optimization> Received stop command");

                                                         ChangeScannerState(OptimizingState.Cancelling);

                                                         // Every cleaner is included except "Defrag". Defrag
                                                         // is cancelled only when the defragmenter reports
                                                         // System as its requester, so a defrag started by
                                                         // another requester keeps running.
                                                         foreach (
                                                             CleanerItem cleaner in
                                                                 _cleaners.Where(
                                                                     cleaner =>
                                                                     !"Defrag".Equals(cleaner.Name) ||
                                                                     DefragmenterService.GetStatus().Requester ==
                                                                     DefragRequester.System))
                                                         {
                                                             // A cleaner without a repair service has nothing to
                                                             // cancel.
                                                             if (cleaner.RepairService != null)
                                                                 cleaner.RepairService.CancelRepair();
                                                         }

                                                         WaitForRepairCancellationEnd();
                                                     });
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // Switches the device optimizer to the Dashboard page. The feedback check is
                // passed IssuesSolved and SpaceFreed, and both getters recompute their totals from
                // the scanner items at that moment.
                return GetCommand("OkCommand", delegate
                                                   {
                                                       var deviceOptimizerViewModel =
                                                           Container.Resolve<object>("DeviceOptimizerViewModel") as DeviceOptimizerViewModel;

                                                       if (deviceOptimizerViewModel != null)
                                                       {
                                                           deviceOptimizerViewModel.SetActivePage("Dashboard");

                                                           if (FeedbackHelper.IsTimeToShow(SettingsService, IssuesSolved, SpaceFreed))
                                                           {
                                                               var mainVm =
                                                                   Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;

                                                               if (mainVm != null)
                                                               {
                                                                   // The popup is shown from a background task after a
                                                                   // one-second pause, so the command returns at once
                                                                   // and the page switch happens first.
                                                                   TaskFactory.Start("ShowFeedbackPopup", delegate
                                                                                                              {
                                                                                                                  Thread.Sleep(1000);
                                                                                                                  mainVm.ShowFeedbackPopup();
                                                                                                              });
                                                               }
                                                           }
                                                       }
                                                   });
            }
        }

        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand("ProBadgeCommand", delegate
                                                         {
                                                             // This same command is given to every scanner item
                                                             // as its ProBadgeCommand, so each badge opens the
                                                             // upgrade prompt with the OptimizeSection origin.
                                                             Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.OptimizeSection });
                                                         });
            }
        }

        public ICommand OpenPromoAfterOptimizationURL
        {
            get
            {
                // Passes false for "not skipped": the promo was accepted. The skip command passes
                // true.
                return GetCommand("OpenPromoAfterOptimizationURL", delegate
                                                               {
					                                               Log.Verbose(LogModule.OtherViewModels, "<Scanning> Received OpenPromoAfterOptimizationURL command");

                                                                   HandlePromoAfterOptimizationPopupResult(false);
                                                               });
            }
        }

        public ICommand SkipPromoAfterOptimization
        {
            get
            {
                return GetCommand("SkipPromoAfterOptimization", delegate
                                                               {
                                                                   Log.Verbose(LogModule.OtherViewModels, "<Scanning> Received SkipPromoAfterOptimization command");

                                                                   HandlePromoAfterOptimizationPopupResult(true);
                                                               });
            }
        }
        #endregion

        #region Properties

        [Dependency]
        public LicenseCache LicenseCache { get; set; }

        /// <summary>
        /// A Localization is resolved from the container on every read and returned as object.
        /// </summary>
        public object Texts
        {
            get
            {
                Localization texts = Container.Resolve<Localization>();
                return texts;
            }
        }

        public bool ScanIsCanceled { get; set; }
        public bool CleanJunk { get; set; }
        public bool CleanRegistry { get; set; }
        public bool CleanPrivacy { get; set; }
        public bool StateProgressing { get; set; }
        public string OptimizingText
        {
            get { return _optimizingText; }
            set
            {
                _optimizingText = value;
                Update("OptimizingText");
            }
        }

        public string ProgressLabel
        {
            get { return _progressLabel; }
            set
            {
                // Turns each literal two-character sequence backslash-n into CRLF, so "A\\nB"
                // becomes two lines. Null is not accepted, because Replace is called on the value
                // directly.
                _progressLabel = value.Replace("\\n", "\r\n");
                Update("ProgressLabel");
            }
        }

        public bool ShowNothingSelectedHint
        {
            get { return _showNothingSelectedHint; }
            set { _showNothingSelectedHint = value; }
        }

        /// <summary>
        /// The getter recomputes the total on every read and overwrites the backing field. Only
        /// items that are both checked and visible count. For example, visible checked items with
        /// CheckedCount 3 and 5 plus a hidden checked item with 7 give 8. The result is 0 before
        /// the lists exist.
        /// </summary>
        public long IssuesSolved
        {
            get
            {
                _issuesSolved = 0;

                if (_scannerInfos != null)
                {
                    foreach (OptimizingScannerItem info in _scannerInfos)
                    {
                        if (info.IsChecked && info.IsVisible)
                        {
                            _issuesSolved += info.CheckedCount;
                        }
                    }
                }

                return _issuesSolved;
            }
            set
            {
                _issuesSolved = value;
                Update("IssuesSolved");
            }
        }

        /// <summary>
        /// Same rule as IssuesSolved but sums CheckedSize: only checked, visible items count, and a
        /// set value lasts only until the next read.
        /// </summary>
        public long SpaceFreed
        {
            get
            {
                _spaceFreed = 0;

                if (_scannerInfos != null)
                {
                    foreach (OptimizingScannerItem info in _scannerInfos)
                    {
                        if (info.IsChecked && info.IsVisible)
                        {
                            _spaceFreed += info.CheckedSize;
                        }
                    }
                }

                return _spaceFreed;
            }
            set
            {
                _spaceFreed = value;
                Update("SpaceFreed");
            }
        } 

        /// <summary>
        /// WaitingAnimation and WaitingAnimationText are derived from this flag, so their names are
        /// passed to Update as well.
        /// </summary>
        public bool CreatingRestorePoint
        {
            get { return _creatingRestorePoint; }
            set
            {
                _creatingRestorePoint = value;
                Update("WaitingAnimation");
                Update("WaitingAnimationText");
                Update("CreatingRestorePoint");
            }
        }

        public bool WaitingAnimation
        {
            get
            {
                // True while a restore point is being created or a stop is in progress;
                // ChangeScannerState passes its name to Update after each state change.
                return (_creatingRestorePoint || _stateCancelling);
            }
        }

        public string WaitingAnimationText
        {
            get
            {
                // When both apply, the restore point text wins over the stopping text.
                return _creatingRestorePoint
                           ? Localization.TextWhileCreatingRestorePoint
                           : Localization.StoppingInProgress;
            }
        }

        public bool OptimizationFinished
        {
            get { return _optimizationFinished; }
            // ValidPaid is passed to Update here too, so the license is looked up again each time
            // the finished flag changes.
            set
            {
                _optimizationFinished = value;
                Update("OptimizationFinished");
                Update("ValidPaid");
            }
        }

        public string ItemsCaption
        {
            get
            {
                return Localization.IssuesRemaining;
            }
        }

        public string StatusCaption
        {
            get
            {
                return Localization.Status;
            }
        }

        public bool ValidPaid
        {
            get
            {
                // Queries LicenseCache on every read; nothing is stored.
                return License.ValidPaid(LicenseCache.GetLicense());
            }
        }

        public string UpgradeNowButtonText
        {
            get
            {
                // Uses the first FullOptimization item, if any, and formats its PaidExtraTotalSize
                // into the upgrade text; without one, the plain caption is used.
                var featureItem = _scannerInfos.OfType<FullOptimizationOptimizingScannerItem>().Select(info => info).FirstOrDefault();
                return featureItem != null ? String.Format(Localization.OptimizationUpgradeNow, featureItem.PaidExtraTotalSize) : Localization.FullOptimizationCleaner;
            }
        }

        public object ScannerInfos { get { return _scannerInfos; } }

        public bool PromoAfterOptimizationPopupDlgVisible
        {
            get { return _promoAfterScanPopupDlgVisible; }
            set
            {
                _promoAfterScanPopupDlgVisible = value; Update("PromoAfterOptimizationPopupDlgVisible");
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// A normal run goes Initial, then CreatingRestorePoint only when that setting is on, then
        /// Optimizing, then Finished. A stop goes Cancelling, then Canceled.
        /// </summary>
        private enum OptimizingState
        {
            Initial,
            CreatingRestorePoint,
            Optimizing,
            Cancelling,
            Canceled,
            Finished
        }
        /// <summary>
        /// Starts as Optimizing, so an UpdateCleaners call before the first run leaves the items'
        /// Optimizing flags alone. Each start message resets it to Initial.
        /// </summary>
        private OptimizingState _optimizingState = OptimizingState.Optimizing;
        private string _optimizingText = Localization.TextWhileOptimizing;
        private string _progressLabel;
        private bool _showNothingSelectedHint = true;
        private List<CleanerItem> _cleaners;
        private bool _cleanersInitialized;
        private List<OptimizingScannerItem> _scannerInfos;
        private long _issuesSolved;
        private long _spaceFreed;
        private bool _creatingRestorePoint;
        private bool _optimizationFinished;
        private bool _stateCancelling;
        private bool _promoAfterScanPopupDlgVisible;
        #endregion

        #region Constructor

        /// <summary>
        /// Registers with the global messenger for start, query and settings messages.
        /// ProgressLabel is set to an empty string so its setter has a non-null value.
        /// </summary>
        public OptimizationViewModel()
        {
            _stateCancelling = false;
            StateProgressing = true;
            ProgressLabel = "";

            Messenger.Default.Register<StartOptimizeMessage>(this, OnStartOptimizeMessage);
            Messenger.Default.Register<QueryOptimizationMessage>(this, OnQueryOptimizationMessage);
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnSettingsChanged);
        }

        /// <summary>
        /// Both lists are built here rather than in the constructor, because building them needs
        /// the container; the flag inside InitializeCleaners makes repeated calls harmless.
        /// </summary>
        protected override void OnContainerSet()
        {
            InitializeCleaners();
        }

        #endregion

        #region Custom event handlers

        /// <summary>
        /// Copies the scan result into each matching item for a new run. The scan's checked count
        /// and size become TotalCount and TotalSize, and CheckedCount and CheckedSize start at
        /// zero. Items the message does not name keep their earlier values.
        /// </summary>
        private void OnStartOptimizeMessage(StartOptimizeMessage msg)
        {
            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Received start optimize message");

            if (msg == null || msg.ScannerInfo == null)
                return;

            long numCheckedExpertModeFindings = 0;

            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Updating repair items");

            foreach (OptimizingScannerItem cleaner in _scannerInfos)
            {
                // object.Equals compares the names, so a null name on both sides counts as a
                // match.
                StartOptimizeMessageScannerInfoItem item = msg.ScannerInfo.FirstOrDefault(it => Equals(it.Name, cleaner.Name));

                if (item != null && !(cleaner is ExpertModeOptimizingScannerItem))
                {
                    cleaner.IsChecked = item.IsChecked;
                    cleaner.IsVisible = item.IsVisible;
                    cleaner.TotalCount = item.CheckedCount;
                    cleaner.TotalSize = item.CheckedSize;
                    cleaner.CheckedCount = 0;
                    cleaner.CheckedSize = 0;
                    cleaner.Optimized = false;
                    cleaner.NotOptimized = false;
                    cleaner.IgnoreStatistics = item.IsChecked;
                    cleaner.ExpertMode = item.ExpertMode;
                    cleaner.ProBadgeCommand = ProBadgeCommand;
                    cleaner.SetIcon(ScannerInfoIcon.None);
                    cleaner.Update();

                    // Adds up the findings of checked scanners running in expert mode. For
                    // example, two such scanners with 4 and 6 checked findings give 10, so the
                    // single expert mode item below becomes checked.
                    if (cleaner.ExpertMode && cleaner.SupportsExpertMode && cleaner.IsChecked)
                    {
                            numCheckedExpertModeFindings += item.CheckedCount;
                    }
                }
            }

            // Currently the optimization scanner GUI only displays one expert mode scanner item.
            // that means currently the scan scanner GUI only supports expert mode for one scanner in the background.
            // Ergo we need to volk the same way until true expert mode support in optimization screen is there.
            foreach (OptimizingScannerItem scanner in _scannerInfos)
            {
                // Only the first expert mode item is reset; the break ends the loop there. Its
                // counters start at zero, and its checked, IgnoreStatistics and ExpertMode flags
                // all follow whether any expert mode findings were counted.
                if (scanner is ExpertModeOptimizingScannerItem)
                {
                    var expertModeScanner = (ExpertModeOptimizingScannerItem)scanner;
                    expertModeScanner.IsChecked = numCheckedExpertModeFindings > 0;
                    scanner.TotalCount = 0;
                    scanner.TotalSize = 0;
                    scanner.CheckedCount = 0;
                    scanner.CheckedSize = 0;
                    scanner.Optimized = false;
                    scanner.NotOptimized = false;
                    scanner.IgnoreStatistics = expertModeScanner.IsChecked;
                    scanner.ExpertMode = expertModeScanner.IsChecked;
                    scanner.ProBadgeCommand = ProBadgeCommand;
                    expertModeScanner.Update();
                    break;
                }
            }

            // Initial is set before UpdateCleaners, so UpdateCleaners runs even after a previous
            // run ended Finished or Canceled, and it clears the items' Optimizing flags.
            _optimizingState = OptimizingState.Initial;
            ScanIsCanceled = msg.ScanIsCanceled;

            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Starting repair for all services");

            UpdateCleaners();
            // When any repair service still reports Repairing, no second run is started, although
            // the item resets above have already been applied.
            if (!IsOptimizationRunning())
            {
                TaskFactory.Start("Optimizing", StartRepair);
            }
        }

        /// <summary>
        /// The answer is written into the message object itself through its InProgress property.
        /// </summary>
        private void OnQueryOptimizationMessage(QueryOptimizationMessage msg)
        {
            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Received is optimization in progress message");
            

            if (msg != null)
            {
                msg.InProgress = IsOptimizationRunning();
                Log.Spam(LogModule.OtherViewModels, "<Optimization> optimization in progress: " + msg.InProgress);
            }
        }

        private void OnSettingsChanged(RefreshSettingsMessage msg)
        {
            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Received settings changed message");

            // Only license refreshes matter here; any other settings message is ignored.
            if (msg != null && msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateFeaturesEnabled();
            }
        }

        #endregion

        #region Cleaners

        /// <summary>
        /// Runs once. For each supported scanner it resolves a display item and a CleanerItem built
        /// around that item, so the two lists share order and names. It then appends the expert
        /// mode and full optimization items and places the headline item in the display list.
        /// </summary>
        private void InitializeCleaners()
        {
            if (_cleanersInitialized)
            {
                return;
            }

            Container.RegisterType<OptimizingScannerItem>();
            Container.RegisterType<CleanerItem>();
            Container.RegisterType<FullOptimizationOptimizingScannerItem>();
            Container.RegisterType<HeadlineOptimizingScannerItem>();
            Container.RegisterType<ExpertModeOptimizingScannerItem>();

            _scannerInfos = new List<OptimizingScannerItem>();
            _cleaners = new List<CleanerItem>();

            foreach (CleanerInfoItem scanner in GlobalDefinitions.SupportedScanners)
            {
                OptimizingScannerItem item = Container.Resolve<OptimizingScannerItem>(
                    new ParameterOverride("scanner", scanner));

                _scannerInfos.Add(item);

                _cleaners.Add(Container.Resolve<CleanerItem>(
                    new ParameterOverride("item", item)));
            }

            // add expert mode
            var emi = Container.Resolve<ExpertModeOptimizingScannerItem>(new ParameterOverride("scanner", new CleanerInfoItem { Name = "ExpertMode" }));
            emi.ProBadgeCommand = ProBadgeCommand;
            _scannerInfos.Add(emi);

            var fofi = Container.Resolve<FullOptimizationOptimizingScannerItem>(new ParameterOverride("scanner", new CleanerInfoItem { Name = "FullOptimization" }));
            fofi.ProBadgeCommand = ProBadgeCommand;
            _scannerInfos.Add(fofi);

            // insert before defrag
            HeadlineOptimizingScannerItem headline = Container.Resolve<HeadlineOptimizingScannerItem>(
                new ParameterOverride("scanner", new CleanerInfoItem { Name = "FullOptimizationHeadline" }));
            // The headline goes directly before the Defrag item. Without a Defrag item, IndexOf
            // returns -1 and Insert throws ArgumentOutOfRangeException.
            _scannerInfos.Insert(_scannerInfos.IndexOf(_scannerInfos.FirstOrDefault(item => "Defrag".Equals(item.Name))), headline);

            _cleanersInitialized = true;
        }

        /// <summary>
        /// Does nothing once a run has Finished or been Canceled. Otherwise it refreshes only items
        /// that have a cleaner, and it clears their Optimizing flag unless the state is Optimizing.
        /// </summary>
        private void UpdateCleaners()
        {
            if (_optimizingState == OptimizingState.Canceled || _optimizingState == OptimizingState.Finished)
            {
                return;
            }

            foreach (OptimizingScannerItem info in _scannerInfos)
            {
                CleanerItem cleaner = _cleaners.FirstOrDefault(item => item.Name.Equals(info.Name));

                if (cleaner != null)
                {
                    if (_optimizingState != OptimizingState.Optimizing)
                    {
                        info.Optimizing = false;
                    }

                    if (info.Optimized)
                    {
                        // An optimized item gets a red icon when NotOptimized is also set, and a
                        // green icon otherwise.
                        info.SetIcon(info.NotOptimized ? ScannerInfoIcon.Red : ScannerInfoIcon.Green);
                    }

                    info.Update();
                }
            }

            Update("ScannerInfos");
        }

        private bool IsOptimizationRunning()
        {
            // Cleaners without a repair service are skipped, so a later cleaner that is still
            // repairing is found whatever the order of _cleaners.
            foreach (CleanerItem cleaner in _cleaners)
            {
                IRepairServiceClient service = cleaner.RepairService;

                if (service != null)
                {
                    // Each call asks the service for its current status, so the answer reflects
                    // the moment of the query.
                    RepairStatusResponse status = service.GetStatus();

                    if (status.Response == EResponse.Repairing)
                    {
                        return true;
                    }
                }
                else
                {
                    continue;
                }
            }

            return false;
        }

        #endregion

        #region Repair

        /// <summary>
        /// Runs on a background task and works through the cleaners one after another, in _cleaners
        /// order. The restore point steps block this thread while they poll.
        /// </summary>
        private void StartRepair()
        {
            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Starting repair");

            ChangeScannerState(OptimizingState.Initial);

            // Restore point
            if (CreateRestorePoint)
            {
                ChangeScannerState(OptimizingState.CreatingRestorePoint);
                StartCreateRestorePoint();
            }

            // A stop that arrives while the restore point is being created leaves the state at
            // Cancelling or Canceled, and the Optimizing state is not entered.
            if (_optimizingState != OptimizingState.Cancelling && _optimizingState != OptimizingState.Canceled)
            {
                ChangeScannerState(OptimizingState.Optimizing);
            }

            // Optimizing
            for (int i = 0; i < _cleaners.Count(); ++i)
            {
                Log.Info(LogModule.Repair, "starting " + _optimizingState + " for " +
                                _cleaners[i], false);

                // get the according scanner item
                OptimizingScannerItem info = _scannerInfos.FirstOrDefault(item => _cleaners[i].Name.Equals(item.Name));

                if (info != null)
                {
                    // The expert mode item never shows itself as optimizing.
                    info.Optimizing = !(info is ExpertModeOptimizingScannerItem);
                    info.Update("CheckboxVisible");

                    try
                    {
                        // only repair if the scanner is selected
                        if (info.IsChecked && _optimizingState != OptimizingState.Canceled && _optimizingState != OptimizingState.Cancelling)
                        {
                            _cleaners[i].Repair(ScanIsCanceled, info);
                        }
                        else
                        {
                            // Handles an item that is not repaired, because it is unchecked or a
                            // stop came in. With nothing found it counts as optimized: green if
                            // checked, white if not. Otherwise it stays unoptimized: red if
                            // checked, white if not. For example, a checked scanner with 12
                            // findings skipped after a stop gets a red icon.
                            if (info.TotalCount == 0)
                            {
                                info.Optimized = true;
                                info.SetIcon(info.IsChecked ? ScannerInfoIcon.Green : ScannerInfoIcon.White);
                            }
                            else
                            {
                                info.Optimized = false;
                                info.SetIcon(info.IsChecked ? ScannerInfoIcon.Red : ScannerInfoIcon.White);
                            }
                            info.NotOptimized = true;
                            info.Scanned = true;
                            info.Update();
                        }
                    }
                    finally
                    {
                        // The flag is cleared even when Repair throws; the exception still leaves
                        // StartRepair.
                        info.Optimizing = false;
                    }
                }
            }

            // wait for es service has finished optimizing
            Log.Info(LogModule.Repair, "waiting for " + _optimizingState + " finished", false);

            // Restore point
            if (CreateRestorePoint)
            {
                // Reads the setting again, so the finish step follows the value stored at this
                // moment.
                FinishCreateRestorePoint();
            }

            // Post-processing also runs after a stop, so the result text and icons reflect
            // whatever was repaired before the stop.
            RepairPostProcessing();

            // When a stop arrived during the run, the state is left at Cancelling or Canceled here.
            // WaitForRepairCancellationEnd moves it to Canceled, so the run never reaches
            // both Finished and Canceled.
            if (_optimizingState != OptimizingState.Cancelling && _optimizingState != OptimizingState.Canceled)
            {
                ChangeScannerState(OptimizingState.Finished);
            }
        }

        /// <summary>
        /// Stores the state first and then sets the display values for it. It is called from the UI
        /// thread by StopCommand and from background tasks, with no locking around the field.
        /// </summary>
        private void ChangeScannerState(OptimizingState state)
        {
            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Changing state to " + state);

            _optimizingState = state;

            switch (state)
            {
                case OptimizingState.Initial:
                    ProgressLabel = Localization.Optimizing;
                    OptimizationFinished = false;
                    StateProgressing = false;
                    break;
                case OptimizingState.CreatingRestorePoint:
                    // Clears the icon of every item, checked or not, while the restore point is
                    // created.
                    SetAllInfosIcon(ScannerInfoIcon.None, false);
                    OptimizingText = Localization.CreateSystemRestorePoint;
                    break;
                case OptimizingState.Optimizing:
                    // Only checked items get the optimizing icon, and SetAllInfosIcon always skips
                    // the expert mode item for this icon.
                    SetAllInfosIcon(ScannerInfoIcon.Optimizing, true);
                    StateProgressing = true;
                    OptimizationFinished = false;
                    OptimizingText = Localization.TextWhileOptimizing;
                    break;
                case OptimizingState.Cancelling:
                    ProgressLabel = Localization.OptimizationCanceled;
                    StateProgressing = false;
                    // _stateCancelling drives WaitingAnimation, which is passed to Update after
                    // the switch.
                    _stateCancelling = true;
                    break;
                case OptimizingState.Canceled:
                    _stateCancelling = false;
                    OptimizationFinished = true;
                    break;
                case OptimizingState.Finished:
                    ProgressLabel = Localization.OptimizationFinished;
                    OptimizationFinished = true;
                    StateProgressing = false;
                    // Only a run that reaches Finished offers the promo popup; a cancelled run
                    // does not.
                    ShowPromoAfterOptimizationPopup();
                    break;
                default:
                    // Cannot be reached with the enum's defined values.
                    throw new ArgumentOutOfRangeException("state", state, null);
            }

            Update("StateProgressing");
            Update("WaitingAnimation");
        }

        /// <summary>
        /// Dispatcher.Invoke runs the loop on the dispatcher's thread and blocks the caller until
        /// it ends, so the icons are set before StartRepair goes on. Unchecked items are skipped
        /// only when considerChecked is true.
        /// </summary>
        private void SetAllInfosIcon(ScannerInfoIcon infoIcon, bool considerChecked)
        {
            Container.Resolve<Dispatcher>().Invoke(() =>
                                                       {
                                                           foreach (var info in _scannerInfos)
                                                           {
                                                               if (infoIcon == ScannerInfoIcon.Optimizing && info is ExpertModeOptimizingScannerItem)
                                                               {
                                                                   continue;
                                                               }
                                                               else if (considerChecked && !info.IsChecked)
                                                               {
                                                                   continue;
                                                               }

                                                               info.SetIcon(infoIcon);
                                                           }

                                                    });

        }

        private void sendSettingsChangedMessage()
        {
            // Tells other listeners that Scanner settings changed after one of the setters below
            // writes a value.
            Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.Scanner));
        }
        
        /// <summary>
        /// Injected by the container through the Dependency attribute. It is used for the restore
        /// point, shutdown and feedback settings.
        /// </summary>
        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        /// <summary>
        /// Stored as the string "1" or "0" under Scanner/CreateRestorePoint. A missing key reads as
        /// "1", so the option is on by default, and any value other than "1" reads as off.
        /// </summary>
        private bool CreateRestorePoint
        {
            get
            {
                // true is default
                return SettingsService.GetValue(
                    new SettingsGetArgs { Section = "Scanner", Key = "CreateRestorePoint", Default = "1" }).Value == "1";
            }
            set
            {
                SettingsService.SetValue(new SettingsSetArgs
                {
                    Section = "Scanner",
                    Key = "CreateRestorePoint",
                    Value = value ? "1" : "0"
                });

                Update("CreateRestorePoint");
                sendSettingsChangedMessage();
            }
        }

        [Dependency]
        public ISystemRestoreServiceClient SystemRestoreService { get; set; }

        /// <summary>
        /// Starts creating the restore point under the localized name, with non-ASCII characters
        /// encoded. It then polls once a second until the status is Done, with no time limit.
        /// </summary>
        private void StartCreateRestorePoint()
        {
            Log.Info(LogModule.Repair, "Creating system restore point", false);

            CreatingRestorePoint = true;

            SystemRestoreService.StartCreate(
                new SystemRestoreStartCreateArgs { Name = GlobalFunctions.EncodeNonAsciiCharacters(Localization.OptimizationSystemRestorePointName) });

            while (SystemRestoreService.GetCreateStatus().Status != SystemRestoreCreateStatus.Done)
            {
                Thread.Sleep(1000);
            }

            CreatingRestorePoint = false;
        }

        /// <summary>
        /// Asks the service to finish the restore point and waits, again polling once a second,
        /// until the status is Done.
        /// </summary>
        private void FinishCreateRestorePoint()
        {
            Log.Info(LogModule.Repair, "Finalizing system restore point", false);

            SystemRestoreService.FinishCreate();

            while (SystemRestoreService.GetCreateStatus().Status != SystemRestoreCreateStatus.Done)
            {
                Thread.Sleep(1000);
            }
        }

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        [Dependency]
        public IDefragmenterServiceClient DefragmenterService { get; set; }

        /// <summary>
        /// Runs after every cleaner has been handled, whether the run finished or was stopped. It
        /// records feature use, resets the items that have no cleaner, colours the expert mode
        /// icon, refreshes the user's shell, updates the totals and picks the result text. Shutdown
        /// comes last.
        /// </summary>
        private void RepairPostProcessing()
        {
            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Post processing");

            // Mixpanel logging
            MixpanelHelper.NotifyFeatureUsed(MixpanelService, FeatureUsedFeature.FullOptimizer);

            // These are the items without a cleaner: expert mode, full optimization and the
            // headline. They are shown as neither optimizing nor scanned.
            foreach (OptimizingScannerItem item in
                _scannerInfos.Where(
                    info => _cleaners.FirstOrDefault(item => item.Name.Equals(info.Name)) == null))
            {
                item.Optimizing = false;
                item.Scanned = false;
                item.Update();
            }

            foreach (OptimizingScannerItem cleaner in _scannerInfos.Where(cleaner => cleaner is ExpertModeOptimizingScannerItem && cleaner.IsChecked))
            {
                // With skipNotChecked true, unchecked items are never considered, so PartlyCleaned
                // cannot occur. The icon is green for AllCleaned and red for NoneCleaned.
                cleaner.SetIcon(GetScannerCleanedState(true) == OptimizingResult.AllCleaned ? ScannerInfoIcon.Green : ScannerInfoIcon.Red);
                break;
            }

            UpdateCurrentUserSession();

            Update("IssuesSolved");
            Update("SpaceFreed");
            Update("UpgradeNowButtonText");

            // PartlyCleaned and any other value share the not-all-optimized text.
            switch (GetScannerCleanedState(false))
            {
                case OptimizingResult.AllCleaned:
                    OptimizingText = Localization.TextOptimizationFinished;
                    break;
                case OptimizingResult.PartlyCleaned:
                default:
                    OptimizingText = Localization.TextOptimizationFinishedNotAllOptimized;
                    break;
                case OptimizingResult.NoneCleaned:
                    OptimizingText = Localization.TextOptimizationFinishedNothingOptimized;
                    break;
            }

            // The setting is cleared before the shutdown call, so the next run does not shut down
            // again unless the option is turned back on.
            if (ShutdownAfterRepair)
            {
                Log.Info(LogModule.Repair, "Shutting down computer after repair", false);
                ShutdownAfterRepair = false;
                UtilsService.CloseWindows();
            }
        }

        #endregion

        #region ValidPaid

        /// <summary>
        /// Refreshes every item for the current license, then the cleaners' icons, and always
        /// allows the view to show.
        /// </summary>
        public bool OnShowView()
        {
            UpdateFeaturesEnabled();
            UpdateCleaners();
            return true;
        }

        public void OnHideView() { }

        #endregion

        #region Scanner Results
        enum OptimizingResult
        {
            AllCleaned,
            PartlyCleaned,
            NoneCleaned
        }

        /// <summary>
        /// Starts at AllCleaned. Any unchecked item that still has findings lowers the result to
        /// PartlyCleaned. noneFound stays true only while each checked item considered has
        /// CheckedCount 0 and IgnoreStatistics false. For example, A checked with 5 cleaned plus B
        /// unchecked with 3 found gives PartlyCleaned. When no item is considered at all, the
        /// result is NoneCleaned.
        /// </summary>
        private OptimizingResult GetScannerCleanedState(bool skipNotChecked)
        {
            OptimizingResult scanResult = OptimizingResult.AllCleaned;

            bool noneFound = true;

            foreach (OptimizingScannerItem cleaner in _scannerInfos)
            {
                if (skipNotChecked && !cleaner.IsChecked)
                {
                    continue;
                }

                if (!cleaner.IsChecked && cleaner.TotalCount > 0)
                {
                    scanResult = OptimizingResult.PartlyCleaned;
                }

                // The start message sets IgnoreStatistics to IsChecked, so a checked item keeps
                // noneFound false unless its IgnoreStatistics has since been set to false.
                noneFound = noneFound && (!cleaner.IsChecked || (cleaner.CheckedCount == 0 && !cleaner.IgnoreStatistics));
            }

            // none found beats partly cleaned
            if (noneFound)
            {
                scanResult = OptimizingResult.NoneCleaned;
            }

            return scanResult;
        }
        #endregion

        #region Shutdown
        
        /// <summary>
        /// The feature is gated by the license. Without the ShutdownAfterCleaning feature, the
        /// getter returns false whatever is stored. With it, the stored value is read, and a
        /// missing key reads as "0".
        /// </summary>
        private bool ShutdownAfterRepair
        {
            get
            {
                if (LicenseCache.GetFeature(
                        new LicenseFeatureArgs { Feature = LicenseFeature.ShutdownAfterCleaning })
                            .Available != LicenseFeatureAvailable.Yes)
                    return false;

                return SettingsService.GetValue(
                    new SettingsGetArgs { Section = "Scanner", Key = "ShutdownAfterRepair", Default = "0" }).Value == "1";
            }
            set
            {
                // The inner if belongs to this outer check. Without the feature, a request to turn
                // shutdown on stores nothing and only passes the name to Update. Turning it off is
                // always stored.
                if (LicenseCache.GetFeature(
                        new LicenseFeatureArgs { Feature = LicenseFeature.ShutdownAfterCleaning })
                            .Available != LicenseFeatureAvailable.Yes)
                    if (value)
                    {
                        Update("ShutdownAfterRepair");
                        return;
                    }
        
                SettingsService.SetValue(new SettingsSetArgs
                {
                    Section = "Scanner",
                    Key = "ShutdownAfterRepair",
                    Value = value ? "1" : "0"
                });

                Update("ShutdownAfterRepair");

                sendSettingsChangedMessage();
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A background task, named after this method, polls once a second while any cleaner's
        /// repair service reports Cancelling. It then moves the state to Canceled, which sets
        /// OptimizationFinished and clears the stopping animation.
        /// </summary>
        private void WaitForRepairCancellationEnd()
        {
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate
                                                                      {
                                                                          // Only the Cancelling status keeps the loop waiting;
                                                                          // services that report any other status, or have no
                                                                          // repair service, do not.
                                                                          while (_cleaners.Any(cleaner => cleaner.RepairService != null && cleaner.RepairService.GetStatus().Response == EResponse.Cancelling))
                                                                          {
                                                                              Thread.Sleep(1000);
                                                                          }

                                                                          ChangeScannerState(OptimizingState.Canceled);
                                                                      });
        }

        /// <summary>
        /// Calls Update on every item so each can pick up license changes. Before the lists are
        /// built it does nothing.
        /// </summary>
        private void UpdateFeaturesEnabled()
        {

            if (_scannerInfos != null)
            {
                foreach (OptimizingScannerItem cleaner in _scannerInfos)
                {
                    cleaner.Update();
                }
            }
        }

        private void UpdateCurrentUserSession()
        {
            Log.Verbose(LogModule.OtherViewModels, "<Optimization> Updating current user session");

            // user session may differ from elevated user session
            // therefore, update the icon whenever a scan has finished
            try
            {
                RecycleBin.UpdateRecycleBinIcon();

                // Sends the Windows shell an association-changed notification with no item
                // pointers, which asks the shell to refresh its view. Any failure here or in the
                // recycle bin update is logged and not rethrown.
                ShChangeNotify.SHChangeNotify(ShChangeNotify.ChangeNotifyEventID.SHCNE_ASSOCCHANGED,
                                              ShChangeNotify.ChangeNotifyFlags.SHCNF_IDLIST, IntPtr.Zero,
                                              IntPtr.Zero);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.OtherViewModels, "Error while updating current user session: " + ex.Message);
            }
        }

        #endregion

        #region Promo After Optimization

        private void ShowPromoAfterOptimizationPopup()
        {
            // The shared promo helper decides whether the dialog appears. This method only ever
            // sets the visible flag to true; it never hides the dialog.
            var dialogVisible = PromoAfterOptimization.ShowPromoAfterOptimizationPopup(Container);

            if (dialogVisible)
            {
                PromoAfterOptimizationPopupDlgVisible = true;
            }
        }

        private void HandlePromoAfterOptimizationPopupResult(bool skipped)
        {
            // The helper receives whether the user skipped the promo. The dialog is hidden in both
            // cases.
            PromoAfterOptimization.HandlePromoAfterOptimizationPopupResult(Container, skipped);
            PromoAfterOptimizationPopupDlgVisible = false;

            Update("PromoAfterOptimizationPopupDlgVisible");
        }

        #endregion

        #region Dependencies

        /// <summary>
        /// Injected by the container and used only in RepairPostProcessing to record that the full
        /// optimizer was used.
        /// </summary>
        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        #endregion
    }
}
