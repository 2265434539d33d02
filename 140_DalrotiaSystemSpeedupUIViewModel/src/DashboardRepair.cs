/*
 * Runs a repair for one named dashboard entry and blocks the caller until the repair service
 * reports it has finished or Cancel is called. The repair service is resolved from the container
 * under the entry's name the first time it is needed. Its progress events are posted to the UI
 * dispatcher, where the repaired count is moved from checked to solved, and the service's thread
 * waits until that update has run. The file also declares a small menu item holder and the
 * dashboard callback interface, whose operations are keyed by scanner name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class DashboardRepair : DashBoardCleanerBase
    {
        /// <summary>
        /// Stays null until RepairService is first read.
        /// </summary>
        private IRepairService _repairService;

        public IRepairService RepairService
        {
            get
            {
                if (_repairService == null)
                {
                    // The service is keyed by _name, so each entry gets its own registration.
                    // Handlers are attached only inside this branch, so they are hooked once per
                    // instance.
                    _repairService = Container.Resolve<IRepairService>(_name);
                    _repairService.OnStarted += RepairServiceOnStarted;
                    _repairService.OnProgress += RepairServiceOnProgress;
                    _repairService.OnFinished += RepairServiceOnFinished;
                }

                return _repairService;
            }
        }

        /// <summary>
        /// Set by RepairServiceOnFinished. Both events are reset at the start of each Repair, so a
        /// signal left over from an earlier run cannot release the wait early.
        /// </summary>
        private readonly ManualResetEvent _repairFinishedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set by Cancel, so a blocked Repair returns even if the service never raises OnFinished.
        /// </summary>
        private readonly ManualResetEvent _optimizeCancelEvent = new ManualResetEvent(false);

        public DashboardRepair(string name) : base(name)
        {
        }

        public void Cancel()
        {
            RepairService.CancelRepair();
            _optimizeCancelEvent.Set();
        }

        /// <summary>
        /// Blocks until the repair finishes or is canceled. Progress updates run through the
        /// dispatcher while the service's thread waits, so calling this on the dispatcher thread
        /// would stall them.
        /// </summary>
        public void Repair(bool scanWasCanceledBefore)
        {
            var dashboardInfo = GetDashBoardInfo();

            // An unchecked entry skips the service entirely but is still marked scanned and
            // optimized below.
            if (dashboardInfo.Checked)
            {
                // Cleared while the repair runs and set back to true after the wait.
                dashboardInfo.Scanned = false;

                _optimizeCancelEvent.Reset();
                _repairFinishedEvent.Reset();

                List<ScannerDisplayItemDetailResponse> list = GetDashBoard().GetCheckedScannerDetailsItems(_name);

                var args = new RepairStartItemsArgs();

                args.ScanWasCanceledBefore = scanWasCanceledBefore;

                args.ItemId = new List<int>();
                foreach (var item in list)
                {
                    args.ItemId.Add((int) item.Id);
                }

                RepairService.StartRepair(args);
                
                var handles = new WaitHandle[] { _repairFinishedEvent, _optimizeCancelEvent };
                // Returns on whichever event is set first, with no timeout.
                WaitHandle.WaitAny(handles);
            }

            Log.Spam(LogModule.Dev, "Repair Finished " + _name);

            dashboardInfo.Scanned = true;
            dashboardInfo.Optimized = true;
            // With Checked true, CheckedCount 3 and TotalCount 10, the result is true; with
            // CheckedCount 0 it is false; with TotalCount 0 it is always false.
            dashboardInfo.NotOptimized = ((dashboardInfo.Checked == false) || ((int)dashboardInfo.CheckedCount > 0)) && ((int)dashboardInfo.TotalCount > 0);
        }

        private void RepairServiceOnStarted()
        {
            Log.Info(LogModule.Dev, "RepairServiceOnStarted");
        }

        private void RepairServiceOnFinished(ScannerFinishedEventArgs e)
        {
            // This is the same ScannerInfo registration that the progress handler modifies.
            var dashboardInfo = Container.Resolve<ScannerInfo>(_name);
            Log.Info(LogModule.Dev, string.Format("RepairServiceOnFinished {0} checked {1}, solved {2}, size {3}", _name, dashboardInfo.CheckedCount, dashboardInfo.TotalSolved, dashboardInfo.TotalSizeSolved));

            // Unchecked items are reloaded before the waiting Repair is released.
            GetDashBoard().LoadUncheckedScannerItems(_name);
            _repairFinishedEvent.Set();
        }

        private void RepairServiceOnProgress(ScannerProgressEventArgs e)
        {
            Log.Spam(LogModule.Dev, "RepairServiceOnProgress " + _name);
            // The service's thread waits on this until the dispatcher has applied the counts, so
            // it does not continue before they change.
            ManualResetEvent done = new ManualResetEvent(false);
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(() =>
            {
                Log.Spam(LogModule.Dev, "RepairServiceOnProgress " + _name + " Invoke");
                var dashboardInfo = Container.Resolve<ScannerInfo>(_name);
                Log.Verbose(LogModule.Dev, string.Format("RepairServiceOnProgress update: {0} checked {1}-{2}={3}, solved {4}-{5}={6}, size {7}-{8}={9}", _name, dashboardInfo.CheckedCount, e.Count, (int)dashboardInfo.CheckedCount - e.Count, dashboardInfo.TotalSolved, e.Count, (int)dashboardInfo.TotalSolved + e.Count, dashboardInfo.TotalSizeSolved, e.Size, (long)dashboardInfo.TotalSizeSolved + e.Size));
                
                if(e.Count > 0)
                {
                    // For example, CheckedCount 10, TotalSolved 2 and e.Count 3 give 7 and 5, and
                    // e.Size is added to TotalSizeSolved.
                    dashboardInfo.CheckedCount = (int)dashboardInfo.CheckedCount - e.Count;
                    dashboardInfo.TotalSolved = (int)dashboardInfo.TotalSolved + e.Count;
                    dashboardInfo.TotalSizeSolved = (long)dashboardInfo.TotalSizeSolved + e.Size;
                    // Only CheckedCount is named in the change notification.
                    dashboardInfo.Update("CheckedCount");
                }
                // The chart advances by 6 on every progress event, even when e.Count is 0.
                GetDashBoard().AddScanChartAngle(6);
                done.Set();
            });
            done.WaitOne();
            Log.Spam(LogModule.Dev, "RepairServiceOnProgress " + _name + " done");
        }
    }

    public class MenuSelectionInfo
    {
        public object Text { get; set; }
        public object Command {get;set;}
    }



    interface IDashBoardCallback
    {
        void NewScannerOverviewCollection(string name);
        void NewScannerOverviewCollection(string name, ObservableCollection<ScannerDisplayOverviewInfo> list);
        void NewScannerDetailsCollection(string name);
        ObservableCollection<ScannerDisplayItemDetailResponse> GetScannerDetailsCollection(string name);
        ObservableCollection<ScannerDisplayOverviewInfo> GetScannerOverviewCollection(string name);
        object GetScannerDetailsCommand(string name, ScannerDisplayOverviewResponse responseItem, 
                                        ScannerDisplayOverviewInfoItem item);
        List<ScannerDisplayItemDetailResponse> GetCheckedScannerDetailsItems(string name);
        void AddScanChartAngle(int angle);
        void SaveUncheckedScannerItems(string name);
        void LoadUncheckedScannerItems(string name);
        void SaveUncheckedScanners();
        void LoadUncheckedScanners();
    }

}
