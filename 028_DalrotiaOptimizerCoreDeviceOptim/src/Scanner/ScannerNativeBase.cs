/*
 * Runs a set of scanning backends on worker threads, collects the rows they report into
 * per-content buffers, and streams those buffers into database tables while keeping running counts
 * and sizes. StartScan resets the totals and reads the scan preferences. It then starts an outer
 * thread that loads exclusions and starts an inner thread, which calls each backend in turn with
 * this object as the callback. Backends report through OnNewItem; subclasses turn items into rows
 * in OnItemFound and queue them with AddToScanResults. The outer thread flushes the buffers under
 * a lock on _scanResults until the inner thread ends, then writes what remains and records
 * statistics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Scanner
{
    public abstract class ScannerNativeBase : ScannerBase, IScannerServiceHost, IScannerServiceBase, ICleanerScanCallback
    {
        #region Definitions

        /// <summary>
        /// Per-content state: the target table name, the rows waiting to be flushed, and the
        /// checked store that is reset before a scan and applied after it. Items is filled by the
        /// scanning thread and drained by the flush loop, and the shown code touches it only while
        /// holding the lock on _scanResults.
        /// </summary>
        protected class ScannerData
        {
            public string ScanResultsTableName;
            public readonly List<TableRowItem> Items = new List<TableRowItem>(100);
            public readonly CleanerCheckedStore CheckedStore = new CleanerCheckedStore();

            public ScannerData(string tableName)
            {
                ScanResultsTableName = tableName;
            }
        }

        #endregion

        #region Fields and Properties
        
        /// <summary>
        /// StartScan clears this and CancelScan sets it. The backend loop reads it after each
        /// backend, and UpdateStatistics records it as LastScanCanceled (1 or 0).
        /// </summary>
        private bool _canceled = true;

        /// <summary>
        /// Keys are registered once through AddItemContent. AddToScanResults indexes this directly,
        /// so rows for an unregistered content type throw. The dictionary also serves as the lock
        /// guarding every ScannerData.Items buffer.
        /// </summary>
        protected Dictionary<CleanerItemContent, ScannerData> _scanResults = new Dictionary<CleanerItemContent, ScannerData>();
        protected CleanerDynamicExclusions DynamicExclusions;
        protected int SessionId;
        protected readonly CleanerExclusions Exclusions = new CleanerExclusions();
        /// <summary>
        /// Name of the backend currently being scanned, taken from its key in the backends
        /// dictionary; reset to empty when the scan thread ends.
        /// </summary>
        protected string ActiveBackend = String.Empty;
        protected LicenseFeature AnalyseFeature;
        protected LicenseFeature AnalyseFullFeature;
        protected OneClickFixMapping OneClickFixMapping;
        
        /// <summary>
        /// Set by StartScan and cleared as the last step of the scan thread; ScanIsBusy tests it to
        /// decide whether a scan is running.
        /// </summary>
        private Thread _scanThread;
        
        // Scan preferences:
        private bool _skipCreatedWithin;
        /// <summary>
        /// Age limit in days, read from the SkipCreatedWithin setting (default 30), used by
        /// SkipItemFromResults only while _skipCreatedWithin is true.
        /// </summary>
        private int _skipCreatedWithinRange;
        /// <summary>
        /// When true, FlushDbItems upserts rows keyed by EntryKey and scales each batch's statistic
        /// increments by 0.95; when false, it plain-inserts.
        /// </summary>
        private bool _scanRemoveDuplicates;

        // Scan statistics:
        private long _scanDefaultItemsCount;
        /// <summary>
        /// The Default totals count only rows whose RuleChecked is true, while the All totals count
        /// every row kept after SkipItemFromResults. GetStatistics reports them as Checked and
        /// Total.
        /// </summary>
        private long _scanDefaultItemsSize;
        private long _scanAllItemsCount;
        private long _scanAllItemsSize;

        /// <summary>
        /// Built lazily by GetScanBackends on first use, so RegisterBackends runs at most once per
        /// instance.
        /// </summary>
        private Dictionary<string, ICleanerBackend> _scanBackends;
        
        /// <summary>
        /// Invoked on the scan thread after the inner scanning thread has finished and before the
        /// final forced flush.
        /// </summary>
        protected Action OnScanEnd;
        #endregion

        #region Virtual functions
        
        /// <summary>
        /// Fills the dictionary with backends to scan. Each key becomes ActiveBackend while that
        /// backend runs, and the scan visits them in the dictionary's enumeration order.
        /// </summary>
        protected abstract void RegisterBackends(Dictionary<string, ICleanerBackend> backends);

        /// <summary>
        /// Called on the scan thread after statistics are written, on the success path only; the
        /// error path skips it.
        /// </summary>
        protected abstract void UnloadExclusions();

        /// <summary>
        /// Receives every non-null item a backend reports, on the backend's calling thread.
        /// Exceptions thrown here are logged and swallowed by OnNewItem.
        /// </summary>
        protected abstract void OnItemFound(ICleanerItem item);

        #endregion

        /// <summary>
        /// Dictionary.Add throws on a duplicate content key, so each content type can be registered
        /// only once.
        /// </summary>
        protected void AddItemContent(CleanerItemContent itemContent, string tableName)
        {
            _scanResults.Add(itemContent, new ScannerData(tableName));
        }
         
        #region Notifications
        /// <summary>
        /// Does nothing when no IAcpService is registered in the container.
        /// </summary>
        private void NotifyScanFinish()
        {
            if (Container.IsRegistered<IAcpService>())
            {
                Container.Resolve<IAcpService>().NotifyScanFinished(this);
            }
        }

        private void NotifyScanStart()
        {
            if (Container.IsRegistered<IAcpService>())
            {
                Container.Resolve<IAcpService>().NotifyScanStarted(this);
            }
        }
        #endregion

        protected bool ScanIsBusy()
        {
            var busy = CleanerCommonUtils.ThreadIsBusy(ref _scanThread);
            Log.Spam(LogModule.APP_SERVICE, "ScanIsBusy: <" + GetType().Name + "> " + busy);
            return busy;
        }

        protected Dictionary<string, ICleanerBackend> GetScanBackends()
        {
            if (_scanBackends == null)
            {
                _scanBackends = new Dictionary<string, ICleanerBackend>();
                RegisterBackends(_scanBackends);
            }

            return _scanBackends;
        }

        /// <summary>
        /// Detaches the buffered rows only when at least 5 are waiting, or when forceInsert is set
        /// and at least one is waiting. This batches writes during the scan, while the final forced
        /// call empties the buffer. Example: with 3 rows buffered, a call with forceInsert false
        /// writes nothing; a call with forceInsert true writes all 3.
        /// </summary>
        protected void FlushDbItems(bool forceInsert, ScannerData scannerData)
        {
            Log.Spam(LogModule.APP_SERVICE, "UpdateDb: <" + GetType().Name + ">");

            List<Dictionary<string, string>> items = null;
            int count = 0;

            lock (_scanResults)
            {
                count = scannerData.Items.Count;
                if (count >= 5 || (forceInsert && count > 0))
                {
                    // Snapshot and Clear happen under the same lock, so rows that AddToScanResults
                    // adds afterward stay in the buffer for the next flush.
                    items = scannerData.Items.Select(item => item.Data).ToList();
                    scannerData.Items.Clear();
                }
            }

            if (items == null) return;

            Log.Verbose(LogModule.APP_SERVICE, String.Format("UpdateDb: <" + GetType().Name + ">: Flushing {0} items", count));
            // A row without a FileSize column adds 0 to the size totals.
            Func<Dictionary<string, string>, long> sizeFunc = (list) => list.ContainsKey("FileSize") ? list["FileSize"].ToLong() : 0;
            
            // SkipItemFromResults also strips ModifiedTime from every row it sees, so it must run
            // before the rows are written. Dropped rows count toward neither total.
            items = items.Where(item => !SkipItemFromResults(item)).ToList();
            // Previous totals are kept so the duplicates branch can scale only this batch's
            // increase.
            long prevDefaultCount = _scanDefaultItemsCount, prevDefaultSize = _scanDefaultItemsSize;
            long prevAllCount = _scanAllItemsCount, prevAllSize = _scanAllItemsSize;
            foreach (var item in items)
            {
                _scanAllItemsCount++;
                _scanAllItemsSize += sizeFunc(item);
            }
            // IgnoreItemForStatistics indexes RuleChecked directly, so every row must carry that
            // column.
            foreach (var item in items.Where(item => !IgnoreItemForStatistics(item)))
            {
                _scanDefaultItemsCount++;
                _scanDefaultItemsSize += sizeFunc(item);
            }
            if (_scanRemoveDuplicates)
            {
                // The 0.95 factor is applied only to this batch's additions, not to the running
                // totals. Totals of 95 after one flush and 5 new items in the next give
                // 95 + round(5*0.95) = 100. Moving this scaling changes every reported figure.
                _scanDefaultItemsCount = prevDefaultCount + (long) Math.Round((_scanDefaultItemsCount - prevDefaultCount)*0.95);
                _scanDefaultItemsSize = prevDefaultSize + (long) Math.Round((_scanDefaultItemsSize - prevDefaultSize)*0.95);
                _scanAllItemsCount = prevAllCount + (long) Math.Round((_scanAllItemsCount - prevAllCount)*0.95);
                _scanAllItemsSize = prevAllSize + (long) Math.Round((_scanAllItemsSize - prevAllSize)*0.95);

                // One key dictionary is built per row, in the same order as items, using each
                // row's EntryKey; every row therefore needs an EntryKey column on this path.
                var primaryKeys = new List<Dictionary<string, string>>();
                foreach (var item in items)
                {
                    primaryKeys.Add(new Dictionary<string, string>
                                    {
                                        {"EntryKey", item["EntryKey"]}
                                    });
                }

                DatabaseService.BulkUpdateInsert(scannerData.ScanResultsTableName, items, primaryKeys);
            }
            else
            {
                DatabaseService.BulkInsert(scannerData.ScanResultsTableName, items);
            }
        }

        protected void ClearDb(string tableName)
        {
            Log.Info(LogModule.APP_SERVICE, "ClearDb: <" + GetType().Name + ">");

            DatabaseService.Clear(tableName);
        }

        /// <summary>
        /// Exclusions and the dynamic exclusions are created from the container's services here.
        /// Each content type already in _scanResults gets its checked store initialised; content
        /// added after this point is not initialised by this method.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            Exclusions.Init(Container);
            DynamicExclusions = new CleanerDynamicExclusions(DatabaseService);
            foreach (var keyValuePair in _scanResults)
            {
                keyValuePair.Value.CheckedStore.Init(keyValuePair.Key, DatabaseService, LicenseService);
            }
        }

        #region Statistics / Caching
        /// <summary>
        /// Stores the local scan start time at minute precision under General/LastScan in the
        /// settings.
        /// </summary>
        private void InitStatistics()
        {
            SettingsService.SetValue(new SettingsSetArgs
                                     {
                                         Section = "General",
                                         Key = "LastScan",
                                         Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm")
                                     });
        }

        /// <summary>
        /// Runs only when the scan thread completes without an exception. Each value is stored in
        /// CleanerStatistics under CleanerName followed by the key name, and the found items and
        /// size use the All totals, not the checked ones.
        /// </summary>
        private void UpdateStatistics()
        {
            CleanerScores.ResetSecondsSinceLastScan();

            string thisClass = CleanerName.ToString();
            var databaseServ = DatabaseService;

            DbAccessHelper.WriteLongValue(databaseServ, "CleanerStatistics", thisClass + StatisticsServiceKey.LastScanTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
            DbAccessHelper.WriteLongValue(databaseServ, "CleanerStatistics", thisClass + StatisticsServiceKey.LastScanCanceled, _canceled ? 1 : 0);
            DbAccessHelper.WriteLongValue(databaseServ, "CleanerStatistics", thisClass + StatisticsServiceKey.LastScanProduct, (long)ServiceHelper.GetProduct(LicenseService));
            DbAccessHelper.WriteLongValue(databaseServ, "CleanerStatistics", thisClass + StatisticsServiceKey.LastScanFoundItems, _scanAllItemsCount);
            DbAccessHelper.WriteLongValue(databaseServ, "CleanerStatistics", thisClass + StatisticsServiceKey.LastScanFoundSize, _scanAllItemsSize);

            ServiceHelper.UpdateAmeStatus(Container, false);
        }
        #endregion

        #region Statistics Filters
        /// <summary>
        /// A row counts toward the checked totals only when its RuleChecked value converts to true.
        /// </summary>
        private bool IgnoreItemForStatistics(Dictionary<string, string> item)
        {
            bool filter = false;
            filter |= !item["RuleChecked"].ToBool();

            return filter;
        }
        /// <summary>
        /// Returns true (drop the row) only when skipping is enabled and the row's ModifiedTime is
        /// within the range. Example: with a range of 30, a row modified 10 days ago gives 10 &lt;=
        /// 30 and is dropped, while one modified 31 days ago is kept. Rows without ModifiedTime are
        /// always kept, and the column is removed from every row either way.
        /// </summary>
        private bool SkipItemFromResults(Dictionary<string, string> item)
        {
            bool filter = false;
            bool hasModif = item.ContainsKey("ModifiedTime");
            if( _skipCreatedWithin) 
            {
                if( hasModif )
                {
                    filter = ( ( DateTime.Now - item["ModifiedTime"].ToDateTime() ).TotalDays <= _skipCreatedWithinRange );
                }
            }

            if (hasModif)
            {
                item.Remove("ModifiedTime");
            }

            return filter;
        }
        #endregion
	
        /// <summary>
        /// Rows that already name a backend keep it; others get the backend running at the moment
        /// of the call. The append happens under the same lock that FlushDbItems uses.
        /// </summary>
        protected void AddToScanResults(CleanerItemContent itemContent, TableRowItem data)
        {
            lock (_scanResults)
            {
                if (!data.ContainsKey(CleanerFileItemsColumn.Backend.ToString()))
                {
                    data[CleanerFileItemsColumn.Backend.ToString()] = ActiveBackend;
                }
                _scanResults[itemContent].Items.Add(data);
            }
        }

        #region ICleanerScanService members
        public DefaultResponse GetStatus()
        {
            Log.Spam(LogModule.APP_SERVICE, "GetStatus: <" + GetType().Name + "> " + ScanIsBusy());
            return new DefaultResponse
            {
                Response = ScanIsBusy() ? EResponse.Running : EResponse.Idle
            };
        }

        /// <summary>
        /// Maps the All totals to TotalFound and the Default totals to CheckedFound; during a scan
        /// these are partial, updated at each flush.
        /// </summary>
        public ScannerStatisticsResponse GetStatistics()
        {
            Log.Spam(LogModule.APP_SERVICE, "GetStatistics: <" + GetType().Name + "> " + ScanIsBusy());
            return new ScannerStatisticsResponse
            {
                Response = ScanIsBusy() ? EResponse.Running : EResponse.Idle,
                TotalFoundItems = _scanAllItemsCount,
                TotalFoundSize = _scanAllItemsSize,
                CheckedFoundItems = _scanDefaultItemsCount,
                CheckedFoundSize = _scanDefaultItemsSize
            };
        }

        /// <summary>
        /// Runs on the scan thread before InitStatistics; the base version loads the dynamic
        /// exclusions for this cleaner's name.
        /// </summary>
        protected virtual void LoadExclusions()
        {
            DynamicExclusions.Load(CleanerName);
        }

        /// <summary>
        /// Writes 1 to CheckScanDataExists under the optimizer's Scanner registry key only when the
        /// current value differs; a missing value reads as the default 1 and is not written.
        /// </summary>
        protected void ResetCheckScanDataExists()
        {
            string key = Path.Combine(GlobalDefinitions.OptimizerRegKey, "Scanner");
            if (RegistryHelper.ReadInteger(key, "CheckScanDataExists", 1) != 1)
            {
                RegistryHelper.WriteInteger(key, "CheckScanDataExists", 1);
            }

        }

        /// <summary>
        /// Returns Busy while a scan thread exists, NotNeeded when the analyse feature is disabled,
        /// and Ok as soon as the thread is launched. Ok does not reflect how the scan itself ends.
        /// ResetCheckScanDataExists runs in all three cases.
        /// </summary>
        public virtual DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            Log.Info(LogModule.SCANNER, "Got start scan command");
            var response = new DefaultResponse();
            ResetCheckScanDataExists();

            if (!ScanIsBusy())
            {
                var isFeatureActivated = ServiceHelper.IsFeatureEnabled(AnalyseFeature, Container);
                Log.Info(LogModule.SCANNER, String.Format("AnalyseFeature is enabled: {0}", isFeatureActivated));
                if (isFeatureActivated)
                {
                    Log.Info(LogModule.APP_SERVICE, "StartScan <" + GetType().Name + "> -> Start");

                    var scanStartTime = DateTime.Now;
                    _canceled = false;

                    _scanDefaultItemsCount = 0;
                    _scanDefaultItemsSize = 0;
                    _scanAllItemsCount = 0;
                    _scanAllItemsSize = 0;

                    this.SessionId = args.SessionId;

                    // Preference defaults: skipping recent items is off, the range is 30 days, and
                    // duplicate removal is on.
                    _skipCreatedWithin = ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1;
                    _skipCreatedWithinRange = ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithin", "30");
                    _scanRemoveDuplicates = ServiceHelper.ReadSetting(SettingsService, "Scanner", "RemoveDuplicates", "1") == 1;

                    _scanThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, (ThreadPriority)args.Priority, () =>
                    {
                        NotifyScanStart();
                        try
                        {
                            Log.Verbose(LogModule.APP_SERVICE, "ScanThread preparing");
                            LoadExclusions();
                            InitStatistics();
                            // The one-click fix mapping is loaded only in DEFAULT mode and is null
                            // otherwise; it is cleared again after the scan.
                            OneClickFixMapping = args.Mode == MasterScannerMode.DEFAULT ? new OneClickFixMapping(@"sdf\OneClickFixMapping.sdf", Container.Resolve<IDefinitionFileLoaderBackend>()) : null;

                            foreach (var keyValuePair in _scanResults)
                            {
                                keyValuePair.Value.CheckedStore.Reset();
                            }

                            Log.Verbose(LogModule.APP_SERVICE, "ScanThread scanning");
                            // An exception from any backend ends the loop over the remaining
                            // backends. It is logged with its inner exceptions and not rethrown,
                            // so the outer thread still flushes and records statistics.
                            var th = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, (ThreadPriority)args.Priority, () =>
                            {
                                try
                                {
                                    var backends = GetScanBackends();
                                    foreach (var item in backends)
                                    {
                                        Log.Verbose(LogModule.APP_SERVICE, "ScanForItems start: " + item.Key);
                                        // ActiveBackend is read by AddToScanResults to fill
                                        // Backend on rows that lack it. It must be set before
                                        // ScanForItems is called.
                                        ActiveBackend = item.Key;
                                        item.Value.ScanForItems(this, args.SessionId, args.Mode);
                                        Log.Verbose(LogModule.APP_SERVICE, "ScanForItems finished: " + item.Key);

                                        // Cancellation is checked only between backends; the
                                        // backend already running is stopped by CancelScan calling
                                        // its own CancelScan.
                                        if (_canceled)
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(LogModule.APP_SERVICE, "ScanForItems failed: " + ex.Message + " " + ex.StackTrace);
                                    for (var innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                                    {
                                        Log.Error(LogModule.APP_SERVICE, "innerException: " +
                                                                         innerException.Message + "\n" +
                                                                         innerException.StackTrace + "\n");
                                    }
                                }
                            });

                            // Each pass flushes every content buffer with the 5-row threshold and
                            // then waits up to 500 ms for the inner thread. At least one pass
                            // always runs, and the loop exits only after the thread has ended.
                            do
                            {
                                foreach (var keyValuePair in _scanResults)
                                {
                                    FlushDbItems(false, keyValuePair.Value);
                                }
                            } while (!th.Join(500));

                            Log.Verbose(LogModule.APP_SERVICE, "ScanThread: done");
                            if (OnScanEnd != null) OnScanEnd();

                            // The forced flush writes the remaining rows of each content type
                            // before that type's checked store is applied.
                            foreach (var keyValuePair in _scanResults)
                            {
                                Log.Verbose(LogModule.APP_SERVICE, "ScanThread saving found items");
                                FlushDbItems(true, keyValuePair.Value);

                                Log.Verbose(LogModule.APP_SERVICE, "ScanThread finalizing");
                                keyValuePair.Value.CheckedStore.Apply();
                            }

                            UpdateStatistics();

                            UnloadExclusions();
                            OneClickFixMapping = null;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(LogModule.APP_SERVICE, "Scan thread error: " + ex.Message);
                            Log.Error(LogModule.APP_SERVICE, "Canceling scan because of unrecoverable errors");
                            // On this path the final flush, UpdateStatistics, UnloadExclusions and
                            // the mapping reset are skipped, and cancellation is requested for the
                            // backends.
                            CancelScan();
                        }

                        Log.Verbose(LogModule.APP_SERVICE, "ScanThread finished");

                        // Runs on both the success and error paths. Clearing _scanThread last lets
                        // ScanIsBusy report idle so a new StartScan can proceed.
                        ActiveBackend = String.Empty;

                        NotifyScanFinish();

                        Log.Info(LogModule.APP_SERVICE, "Scan finished - time: " + (DateTime.Now - scanStartTime).TotalSeconds + " seconds");
                        _scanThread = null;
                    });

                    response.Response = EResponse.Ok;
                }
                else
                {
                    Log.Info(LogModule.APP_SERVICE, "StartScan <" + GetType().Name + "> -> Not needed");
                    response.Response = EResponse.NotNeeded;
                }
            }
            else
            {
                Log.Info(LogModule.APP_SERVICE, "StartScan <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
            }

            return response;
        }

        /// <summary>
        /// Always answers Ok, whatever the current scan state or arguments.
        /// </summary>
        public DefaultResponse ScanCanBeStarted(ScannerStartScanArgs args)
        {
            return new DefaultResponse
            {
                Response = EResponse.Ok
            };
        }

        /// <summary>
        /// Returns Cancel when no scan is running. Otherwise it sets the flag and asks every
        /// backend to stop on a separate task, returning Ok immediately without waiting for the
        /// scan to end.
        /// </summary>
        public DefaultResponse CancelScan()
        {
            var response = new DefaultResponse();
            if (ScanIsBusy())
            {
                Log.Info(LogModule.APP_SERVICE, "CancelScan <" + GetType().Name + "> canceling");
                _canceled = true;
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                                                                 {
                                                                     var backends = GetScanBackends();
                                                                     foreach (var item in backends)
                                                                     {
                                                                         item.Value.CancelScan();
                                                                     }
                                                                 });
                response.Response = EResponse.Ok;
            }
            else
            {
                Log.Warning(LogModule.APP_SERVICE, "CancelScan <" + GetType().Name + "> not running");
                response.Response = EResponse.Cancel;
            }

            return response;
        }
        #endregion
        #region ICleanerScanCallback members
        /// <summary>
        /// Callback for backends. Null items are logged and dropped, and exceptions from
        /// OnItemFound are logged here so one failing item does not propagate into the backend's
        /// scan.
        /// </summary>
        public void OnNewItem(ICleanerItem item)
        {
            try
            {
               if(item == null)
               {
                   Log.Error(LogModule.SCANNER, "OnNewItem bad item");
                   return;
               }
                OnItemFound(item);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.APP_SERVICE, "OnNewItem <" + GetType().Name + ">: " + ex.Message);
            }
        }

        /// <summary>
        /// Progress reports are only logged; nothing is stored or forwarded.
        /// </summary>
        public void OnProgress(string location)
        {
            Log.Spam(LogModule.APP_SERVICE, "OnProgress <" + GetType().Name + "> " + location);
        }
        #endregion
    }
}
