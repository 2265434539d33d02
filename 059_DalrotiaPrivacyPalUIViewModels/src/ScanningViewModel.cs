/*
 * Runs the scanning page's steps on a background task: it checks whether the current privacy level
 * has broken rules, reapplies the level if so, scans with every digital-trace scanner, collects a
 * summary for each scanner and then moves to the next page. Each step that waits for a service
 * event subscribes a handler, starts the call and blocks the task on a ManualResetEvent. The
 * handler unsubscribes itself and then sets that event. Status text is pushed to the UI thread
 * through the resolved Dispatcher. Page switching in the main window is turned off when the view
 * is shown and back on when it is hidden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.UI.Common;
using Microsoft.Practices.Unity;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using System.Windows.Threading;
using Dalrotia.PrivacyPal.Core.Host;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Text = Dalrotia.PrivacyPal.UI.Resources.Text; // the code names it Text.Localization

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class ScanningViewModel : ViewModel2, IViewModelEvents, IDisposable
    {
        /// <summary>
        /// Set by the scan-finished handler. It is reset before each scan so that a signal left
        /// from an earlier scan cannot end the new wait early.
        /// </summary>
        private readonly ManualResetEvent _digitalTracesScanFinishedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Signals that a summary reply has arrived. Requests share this one event and one result
        /// field, so summaries are asked for one at a time and never in parallel.
        /// </summary>
        private readonly ManualResetEvent _digitalTracesGetSummaryEvent = new ManualResetEvent(false);
        /// <summary>
        /// Signals the end of a reapply. It is set either by the service event or by the direct
        /// handler call made when the reply is not Pending.
        /// </summary>
        private readonly ManualResetEvent _privacyLevelReapplyFinishedEvent = new ManualResetEvent(false);

        [Dependency]
        public IPrivacyProfileServiceClient PrivacyProfileService { get; set; }

        [Dependency]
        public IMasterScannerServiceClient MasterScannerService { get; set; }

        [Dependency]
        public ICleanerItemsServiceClient CleanerItemsService { get; set; }

        public ScanningViewModel()
        {
            _status = String.Empty;
        }

        /// <summary>
        /// Runs on the task started by OnShowView and blocks it until the scan ends. One scan
        /// requests every MasterScannerScanner value, for the session of the current process.
        /// </summary>
        private void ScanForDigitalTraces()
        {
            UpdateStatus(Text.Localization.LookingForDigitalTraces);
            _digitalTracesScanFinishedEvent.Reset();
            MasterScannerService.OnScanFinished += MasterScannerServiceOnScanFinished;            
            MasterScannerService.OnScanProgress += MasterScannerServiceOnScanProgress;
            var scanResult = MasterScannerService.StartScan(new MasterScannerStartScanArgs
                {
                    Scanners = ((MasterScannerScanner[]) Enum.GetValues(typeof (MasterScannerScanner))).ToList(),
                    SessionId = Process.GetCurrentProcess().SessionId
                });
            // Waits two seconds after starting. If the reply is not Success, the method returns
            // without waiting for the finished event.
            Thread.Sleep(2000);
            if (scanResult.Response == EResponse.Success)
            {
                _digitalTracesScanFinishedEvent.WaitOne();
            }
        }

        private void MasterScannerServiceOnScanProgress(object sender, ScannerStatusResponse status)
        {
        }

        /// <summary>
        /// Removes both handlers before it releases the waiting task, so the next scan subscribes
        /// them again.
        /// </summary>
        private void MasterScannerServiceOnScanFinished(object sender)
        {
            MasterScannerService.OnScanProgress -= MasterScannerServiceOnScanProgress;
            MasterScannerService.OnScanFinished -= MasterScannerServiceOnScanFinished;
            _digitalTracesScanFinishedEvent.Set();
        }

        /// <summary>
        /// If the query is refused, this returns a new Fail response at once. Otherwise it blocks
        /// until the summary handler has stored its reply, then returns that reply.
        /// </summary>
        private CleanerItemsSummaryResponse GetDigitalTracesSummary(MasterScannerScanner cleaner)
        {
            _digitalTracesGetSummaryEvent.Reset();
            CleanerItemsService.OnItemsSummary += CleanerItemsServiceOnItemsSummary;
            if (CleanerItemsService.QueryItemsSummary(new CleanerGetResultItemsArgs
            {
                Cleaner = cleaner
            }).Response != EResponse.Success)
            {
                return new CleanerItemsSummaryResponse { Response = EResponse.Fail };
            }
            _digitalTracesGetSummaryEvent.WaitOne();
            return _digitalTracesGetSummaryResult;
        }

        /// <summary>
        /// A Busy reply is rewritten as Success, so the caller keeps its counts instead of storing
        /// null.
        /// </summary>
        private void CleanerItemsServiceOnItemsSummary(object sender, CleanerItemsSummaryResponse summary)
        {
            CleanerItemsService.OnItemsSummary -= CleanerItemsServiceOnItemsSummary;
            _digitalTracesGetSummaryResult = summary;
            if (_digitalTracesGetSummaryResult.Response == EResponse.Busy)
            {
                _digitalTracesGetSummaryResult.Response = EResponse.Success;
            }
            _digitalTracesGetSummaryEvent.Set();
        }

        private CleanerItemsSummaryResponse _digitalTracesGetSummaryResult;

        private String _status;
        public String Status
        {
            get { return _status; }
            set
            {
                _status = value;
                Update("Status");
            }
        }

        /// <summary>
        /// The value is set on the UI thread because every caller runs on the background task.
        /// </summary>
        private void UpdateStatus(string newStatus)
        {
            Container.Resolve<Dispatcher>().Invoke(() => { Status = newStatus; });
        }

        /// <summary>
        /// currentPrivacyLevelChanged chooses the target view: "ProfileChanged" when it is true,
        /// "SelectDigitalTraces" otherwise.
        /// </summary>
        private void SwitchToNextView(bool currentPrivacyLevelChanged)
        {
            // Note: Create the page.
            Container.Resolve<Object>("SelectDigitalTracesViewModel");

            // Scanners are queried one after another. Any non-Success summary is stored as null,
            // and the select page reads a null or missing entry as zero traces.
            var scannerData = new Dictionary<MasterScannerScanner, CleanerItemsSummaryResponse>();
            foreach (MasterScannerScanner scanner in Enum.GetValues(typeof(MasterScannerScanner)))
            {
                var response = GetDigitalTracesSummary(scanner);
                scannerData.Add(scanner, response.Response == EResponse.Success ? response : null);
            }

            // The message is received by the view model resolved above, because its constructor
            // registered for this message type.
            Messenger.Default.Send(new TracesSelectInitializeMessage { ScannerData = scannerData });
            Container.Resolve<Dispatcher>().Invoke(
                () => ((MainWindowViewModel)Container.Resolve<Object>("MainWindowViewModel"))
                    .SetContentView(currentPrivacyLevelChanged ? "ProfileChanged" : "SelectDigitalTraces", PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Right));
        }

        /// <summary>
        /// Returns true only when the query succeeds, reports at least one rule and reports at
        /// least one broken rule. For example, 10 rules with 0 broken gives false, and 10 rules
        /// with 2 broken gives true.
        /// </summary>
        private bool CheckCurrentPrivacyLevelChanged()
        {
            UpdateStatus(Text.Localization.LookingForIssues);

            var checkFinishedEvent = new ManualResetEvent(false);
            bool levelChanged = false;
            TaskFactory.Start("CheckCurrentPrivacyLevelChanged", () =>
            {
                var privacyLevelCheckResult = PrivacyProfileService.GetCurrentLevel();
                levelChanged = privacyLevelCheckResult.Response == EResponse.Success &&
                               privacyLevelCheckResult.TotalRulesCount > 0 &&
                               privacyLevelCheckResult.BrokenRulesCount > 0;
                checkFinishedEvent.Set();
            });

            // Note: Add small delay to prevent the window to flash in case privacy level 
            // check is done quickly.
            Thread.Sleep(1000);
            // Together with the sleep above, this step takes at least one second even when the
            // query returns at once.
            checkFinishedEvent.WaitOne();
            return levelChanged;
        }

        private void ReapplyCurrentPrivacyLevel()
        {
            UpdateStatus(Text.Localization.FixingPrivacySettings);
            _privacyLevelReapplyFinishedEvent.Reset();
            PrivacyProfileService.OnApplyFinished += PrivacyProfileServiceOnApplyFinished;
            // Only a Pending reply is followed by OnApplyFinished; on any other reply the wait ends
            // here.
            if (PrivacyProfileService.ReapplyCurrentProfile().Response != EResponse.Pending)
            {
                PrivacyProfileServiceOnApplyFinished(this, 0);
            }
            // As with the scan, a two-second pause comes before the wait. If the reply was not
            // Pending, the event is already set at this point.
            Thread.Sleep(2000);
            _privacyLevelReapplyFinishedEvent.WaitOne();
        }

        private void PrivacyProfileServiceOnApplyFinished(object sender, int rulesApplied)
        {
            PrivacyProfileService.OnApplyFinished -= PrivacyProfileServiceOnApplyFinished;
            _privacyLevelReapplyFinishedEvent.Set();
        }

        /// <summary>
        /// The result of the check decides both whether to reapply and which view comes next. This
        /// returns true at once while the steps run on the task.
        /// </summary>
        public bool OnShowView()
        {
            // Note: We prevent switching pages while scanning.
            ((MainWindowViewModel)Container.Resolve<Object>("MainWindowViewModel")).SwitchingPagesIsEnabled = false;           

            // Writes the backing field directly, so no change notification is raised here. The
            // later UpdateStatus calls do raise it.
            _status = Text.Localization.LookingForIssues;
            TaskFactory.Start("StartScanning", () =>
            {
                bool privacyLevelValid = CheckCurrentPrivacyLevelChanged();
                if (privacyLevelValid)
                {
                    ReapplyCurrentPrivacyLevel();
                }

                ScanForDigitalTraces();
                SwitchToNextView(privacyLevelValid);
            });

            return true;
        }

        public void OnHideView()
        {
            // Note: Switching pages is allowed again once scanning is left.
            ((MainWindowViewModel)Container.Resolve<Object>("MainWindowViewModel")).SwitchingPagesIsEnabled = true;
        }

        /// <summary>
        /// Releases the three wait handles that this instance owns.
        /// </summary>
        public void Dispose()
        {
            _digitalTracesScanFinishedEvent.Dispose();
            _digitalTracesGetSummaryEvent.Dispose();
            _privacyLevelReapplyFinishedEvent.Dispose();
        }
    }
}
