/*
 * Runs a scan for one named dashboard entry: it replaces the entry's overview and detail
 * collections with new ones, starts the scanner service, and blocks until the service finishes or
 * the start fails. Service events arrive on a non-UI thread. The overview and item-detail handlers
 * post their work to the dispatcher and wait for it, while the progress handler posts without
 * waiting. Two manual-reset events carry state between threads: one marks that the service has
 * initialized (or finished, failed or been skipped) and can be awaited through
 * WaitForInitializedFlag, and the other releases Scan itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common.Event;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    class DashboardScanner : DashBoardCleanerBase
    {
        /// <summary>
        /// Taken from Scan's argument and also set by Cancel; read through WasCanceled.
        /// </summary>
        private bool _wasCanceled;
        /// <summary>
        /// Set on OnFinished or on a failed StartScan; Scan waits on it.
        /// </summary>
        private readonly ManualResetEvent _scanFinishedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set on initialize, on finish, on a failed start, or when the scan is skipped;
        /// WaitForInitializedFlag waits on it.
        /// </summary>
        private readonly ManualResetEvent _scanInitializedEvent = new ManualResetEvent(false);
        private IScannerService _scannerService;

        public DashboardScanner(string name) : base(name)
        {
        }

        public IScannerService ScannerService
        {
            get
            {
                if (_scannerService == null)
                {
                    // Resolved lazily under _name. Handlers are attached only on this first
                    // resolve, so each one is hooked once.
                    _scannerService = Container.Resolve<IScannerService>(_name);
                    _scannerService.OnStarted += ScannerServiceOnStarted;
                    _scannerService.OnInitialized += this._scannerService_OnInitialized; 
                    _scannerService.OnProgress += ScannerServiceOnProgress;
                    _scannerService.OnNewItemDetails += ScannerServiceOnNewItemDetails;
                    _scannerService.OnOverviewDisplayChange += ScannerServiceOnOnOverviewDisplayChange;
                    _scannerService.OnFinished += ScannerServiceOnFinished;
                }

                return _scannerService;
            }
        }

        void _scannerService_OnInitialized()
        {
            Log.Spam(LogModule.Dev, "Event: Scan OnInitialize " + _name);
            _scanInitializedEvent.Set();
        }

        /// <summary>
        /// When canceled is true the service is not started. The collections are still replaced,
        /// the initialized event is set so waiters are not stuck, and the entry is still marked
        /// scanned.
        /// </summary>
        public void Scan(bool canceled)
        {
            Log.Info(LogModule.UI, "Scan " + _name + "(" + canceled + ")");

            _wasCanceled = canceled;

            GetDashBoard().NewScannerOverviewCollection(_name);
            GetDashBoard().NewScannerDetailsCollection(_name);

            if (canceled == false)
            {
                Log.Info(LogModule.Dev, "Scan -> ScannerService.StartScan " + _name);

                // Reset before StartScan so that signals from a previous scan cannot release
                // either wait early.
                _scanInitializedEvent.Reset();
                _scanFinishedEvent.Reset();

                ScannerStartScanArgs args = new ScannerStartScanArgs
                                                {
                                                    SessionId = Process.GetCurrentProcess().SessionId
                                                };

                var ret = ScannerService.StartScan(args);

                // On a non-Ok response both events are set, so the WaitOne below and any
                // WaitForInitializedFlag caller return instead of waiting for events from a scan
                // that reported failure.
                if (ret.Response != Infrastructure.Communication.Interface.EResponse.Ok)
                {
                    Log.Info(LogModule.Dev, "Scan failed " + _name);
                    _scanInitializedEvent.Set();
                    _scanFinishedEvent.Set();
                }
                
                // Waits with no timeout.
                _scanFinishedEvent.WaitOne();
            }
            else
            {
                _scanInitializedEvent.Set();
            }

            GetDashBoardInfo().Scanned = true;
        }

        public void Cancel()
        {
            // The finished event is not set here, so a running Scan keeps waiting until the
            // service raises OnFinished.
            ScannerService.CancelScan();
            _wasCanceled = true;
        }

        public bool WasCanceled()
        {
            return _wasCanceled;
        }


        private void ScannerServiceOnStarted()
        {
            Log.Info(LogModule.Dev, "Event: Scan OnStarted " + _name);
        }


        private void ScannerServiceOnOnOverviewDisplayChange(object sender,
                                                                ScannerDisplayOverviewResponseArgs args)
        {
            Log.Verbose(LogModule.Dev, "Event: Scan OverviewDisplayChange " + _name);
 
            ManualResetEvent done = new ManualResetEvent(false);
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(() =>
            {
                // A null or empty response leaves the existing overview collection in place but
                // still releases the waiting thread.
                if (args.Response != null && args.Response.Any())
                {
                    var items = args.Response.Select(infoResponse =>
                        {
                            // Each overview item is given this entry's details collection and a
                            // command obtained from the dashboard for that response.
                            var infoItem = new ScannerDisplayOverviewInfoItem(infoResponse,
                                                                              GetDashBoard().
                                                                                  GetScannerDetailsCollection(_name));
                            infoItem.Command = GetDashBoard().GetScannerDetailsCommand(_name,
                                                                                       infoResponse, infoItem);
                            return infoItem;

                        }).ToList();

                    // Items are grouped by Category, and each group becomes one overview entry
                    // whose Subcategory is the group itself. Groups appear in the order their
                    // categories first occur.
                    var groupedItems = from j in items group j by (object)j.Category; 
                    var categorys = new ObservableCollection<ScannerDisplayOverviewInfo>();

                    foreach (var group in groupedItems)
                    {
                        categorys.Add(new ScannerDisplayOverviewInfo
                                        {Category = group.Key, Subcategory = group});
                    }


                    Log.Info(LogModule.Dev, "ScannerServiceOnOnOverviewDisplayChange " + _name + " " + categorys.Count);

                    GetDashBoard().NewScannerOverviewCollection(_name, categorys);
                }
                done.Set();
            });
            
            done.WaitOne();
        }

        private void ScannerServiceOnNewItemDetails(object sender,
                                                        ScannerDisplayItemDetailResponseArgs
                                                            args)
        {
            Log.Verbose(LogModule.Dev, "Event: Scan OnNewItem " + _name);

            ManualResetEvent done = new ManualResetEvent(false);
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(() =>
            {
                if (args.Items != null && args.Items.Any())
                {
                    foreach (var item in args.Items)
                    {
                        // Every underscore is doubled, so my_file becomes my__file. The undoubled
                        // text is kept in OriginalLocation and OriginalName.
                        item.OriginalLocation = item.Location;
                        item.Location = ((string)item.Location).Replace("_", "__");

                        // A null or empty name is replaced with the localized default, and
                        // OriginalName then holds that default rather than the empty value.
                        if (string.IsNullOrEmpty((string) item.Name))
                        {
                            item.Name = Localization.CleanerEmptyNameDefaultValue;
                            item.OriginalName = item.Name;
                        }
                        else
                        {
                            item.OriginalName = item.Name;
                            item.Name = ((string) item.Name).Replace("_", "__");
                        }
                    }

                    var details = GetDashBoard().GetScannerDetailsCollection(_name);

                    Log.Info(LogModule.Dev, "ScannerServiceOnNewItemDetails " + _name + " current: " + details.Count + 
                                                " add: " + args.Items.Count);

                    // The new items are appended to the existing details collection rather than
                    // replacing it.
                    details.AddRange(args.Items);
                }
                done.Set();
            });

            done.WaitOne();
        }


        private void ScannerServiceOnFinished(ScannerFinishedEventArgs e)
        {
            Log.Info(LogModule.Dev, "Event: Scan OnFinished " + _name);

            // Unchecked items are loaded before the events are set, so Scan returns only after
            // this has run.
            GetDashBoard().LoadUncheckedScannerItems(_name);

            // The initialized event is also set here, so waiters are released even if
            // OnInitialized was never raised.
            _scanInitializedEvent.Set();
            _scanFinishedEvent.Set();
        }


        /// <summary>
        /// Lets a caller clear the initialized state before waiting on it with
        /// WaitForInitializedFlag.
        /// </summary>
        public void ResetInitializedFlag()
        {
            Log.Verbose(LogModule.Dev, "ResetInitialized " + _name);
            _scanInitializedEvent.Reset();
        }

        public void WaitForInitializedFlag()
        {
            Log.Verbose(LogModule.Dev, "WaitForInitialized " + _name);
            // Blocks with no timeout until one of the paths that set the initialized event has
            // run.
            _scanInitializedEvent.WaitOne();
            Log.Verbose(LogModule.Dev, "WaitForInitialized -> signaled" + _name);
        }


        /// <summary>
        /// Posted without waiting. e.Count and e.Size are assigned rather than added, so each event
        /// carries the current totals, and every found item is counted as checked.
        /// </summary>
        private void ScannerServiceOnProgress(ScannerProgressEventArgs e)
        {
            Container.Resolve<System.Windows.Threading.Dispatcher>().BeginInvoke(() =>
                {
                    var item = GetDashBoardInfo();
                    item.TotalCount = e.Count;
                    item.CheckedCount = e.Count;
                    item.TotalSize = e.Size;
                    item.CheckedSize = e.Size;
                    // Only TotalCount and CheckedCount raise change notifications; the two size
                    // fields are set without calling Update.
                    item.Update("TotalCount");
                    item.Update("CheckedCount");
                    Log.Spam(LogModule.Dev, "Event: Scan OnProgress " + _name + " count: " + e.Count + " size: " + e.Size);
                });
        }
     }
}
