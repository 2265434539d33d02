/*
 * Runs a repair pass over scan results stored in the database, on a background task. StartRepair
 * refuses while a task is still running, zeroes the per-content counters and opens every
 * registered backend with a timestamped backup path. The task then walks each item content in
 * batches fetched by a checked-only filter, puts plain files before folders, hands every item to
 * its backend and deletes processed rows by Id. All counters live in _cleanerResults behind
 * _statisticsSync, so status calls from other threads read consistent numbers, and the _canceled
 * flag is polled between items to stop early. When the pass ends, backends are finished,
 * exclusions saved, statistics written and any registered ACP service notified.
 */
namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Host.Database;
    using Dalrotia.SystemSpeedup.Core.Host.Services;
    using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.Infrastructure.Database;

    using Microsoft.Practices.Unity;

    using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;
    using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;
    using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;

    /// <summary>
    /// Repair host whose fields hold the state of a single run; IsBusy keeps a second StartRepair
    /// from starting while RepairThread is unfinished.
    /// </summary>
    public class Cleaner : IRepairServiceHost
    {
        /// <summary>
        /// The number of items retrieved in one repair iteration from the database.
        /// </summary>
        private const int ItemsToRepairOnce = 25000;

        /// <summary> Inject by unity</summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary> Inject by unity</summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary> Inject by unity</summary>
        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        /// <summary> Inject by unity</summary>
        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }

        /// <summary> Inject by unity</summary>
        [Dependency]
        public IRestoreServiceHost RestoreService { get; set; }

        /// <summary>
        /// Split around a timestamp by GetRepairBackupFilename, so "Cleaner.bak" becomes "Cleaner-"
        /// plus a 14-digit stamp plus ".bak"; subclasses can assign another name.
        /// </summary>
        protected String BackupFilename = "Cleaner.bak";
        private const LogModule LogModules = LogModule.Cleaner;
        /// <summary>
        /// One counter set per content value, filled by CleanResults at the start of StartRepair;
        /// every lookup indexes it directly, so the entries must exist before a repair or status
        /// read.
        /// </summary>
        private readonly Dictionary<CleanerItemContent, CleanerResults> _cleanerResults = new Dictionary<CleanerItemContent, CleanerResults>(3);
        /// <summary>
        /// Guards _cleanerResults between the repair task, the disk-space callback and status
        /// readers on other threads.
        /// </summary>
        private readonly object _statisticsSync = new object();
        /// <summary>
        /// True while idle; StartRepair clears it, CancelRepair sets it, and the repair loops poll
        /// it between items; UpdateStatistics records its final value as LastRepairCanceled.
        /// </summary>
        private bool _canceled = true;
        /// <summary> The running repair task</summary>
        protected Task RepairThread;

        /// <summary> Protected Dynamic Exclude Files list object</summary>
        protected CleanerDynamicExclusions Exclusions;

        /// <summary>
        /// Rows processed in the current batch; Repair creates it per batch, RepairItems appends,
        /// and the Ids are then deleted from the scan results table.
        /// </summary>
        private DatabaseBackendExecuteResults _repairedItems;
        private readonly CleanerLogfile _logfile = new CleanerLogfile();
        /// <summary>
        /// Set by CancelRepair even when idle; while the task still runs it makes status report
        /// Repair_Cancel_Pending, and it is cleared by StartRepair or by a status read that finds
        /// the task done.
        /// </summary>
        private bool _cancelling;

        /// <summary> The repair backends </summary>
        private Dictionary<string, ICleanerBackend> _repairBackends;
        /// <summary>
        /// Reset for each content in Repair and bumped only on a successful repair; it feeds the
        /// per-content log line.
        /// </summary>
        private long _repairedItemsCount;

        // initialized in ctor, this is needed, since the action needs a reference to _statisticsSync
        private readonly DiskSpaceHelper _diskSpaceHelper;
        /// <summary>
        /// Snapshot from the start arguments, used to prepare and confirm registry values with the
        /// restore service.
        /// </summary>
        private int _snapshotId;

        /// <summary>
        /// Fields rather than properties because Repair passes CheckedItemsCount and
        /// CheckedItemsSize by ref to the filter, which fills them; ItemsCount and ItemsSize are
        /// filled by RepairItems and the disk-space callback.
        /// </summary>
        class CleanerResults
        {
            public CleanerItemContent ItemContent;
            public long CheckedItemsCount;
            public long CheckedItemsSize;
            public long ItemsCount;
            public long ItemsSize;
        }

        public Cleaner()
        {
            _diskSpaceHelper = new DiskSpaceHelper
            {
                OnSpaceFreed = (spaceFreed) =>
                {
                    lock (_statisticsSync)
                    {
                        // Always credited to the File bucket, since only directory repairs start
                        // the disk-space helper.
                        _cleanerResults[CleanerItemContent.File].ItemsSize += spaceFreed;
                    }
                }
            };
        }

        /// <summary>
        /// Replaces every bucket with zeroed counters; enum aliases share a value, so they land on
        /// the same key and are simply assigned twice.
        /// </summary>
        private void CleanResults()
        {
            lock (_statisticsSync)
            {
                _cleanerResults.Clear();
                foreach (CleanerItemContent itemContent in Enum.GetValues(typeof(CleanerItemContent)))
                {
                    _cleanerResults[itemContent] = new CleanerResults { ItemContent = itemContent };
                }
            }
        }

        /// <summary>
        /// Stamp resolution is one second, so two calls within the same second yield the same path.
        /// </summary>
        private string GetRepairBackupFilename()
        {
            var file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\Backup\";
            var filenameWoExt = Path.GetFileNameWithoutExtension(this.BackupFilename);
            var name2 = filenameWoExt + "-" + DateTime.Now.ToLocalTime().ToString("ddMMyyyyHHmmss") +
                        Path.GetExtension(this.BackupFilename);
            Log.Info(LogModules, "GetRepairBackupFilename: " + Path.Combine(file, name2));
            return Path.Combine(file, name2);
        }

        /// <summary>
        /// Same naming scheme as the backup file, with a fixed "Cleaner-" prefix, ".log" extension
        /// and the Logs folder.
        /// </summary>
        private string GetLogfileFilename()
        {
            var file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\Logs\";
            var filenameWoExt = "Cleaner-";
            var name2 = filenameWoExt + DateTime.Now.ToLocalTime().ToString("ddMMyyyyHHmmss") + ".log";
            Log.Info(LogModules, "GetLogfileFilename: " + Path.Combine(file, name2));
            return Path.Combine(file, name2);
        }

        /// <summary>
        /// Waits at most 1 ms on the task; a task already finished is dropped so later calls return
        /// false without waiting.
        /// </summary>
        private bool IsBusy()
        {
            var result = false;
            if (this.RepairThread != null)
            {
                if (!this.RepairThread.Wait(1))
                {
                    result = true;
                }
                else
                {
                    this.RepairThread = null;
                }
            }
            Log.Spam(LogModules, "IsBusy (Repair): <" + this.GetType().Name + "> " + result.ToString());
            return result;
        }

        /// <summary>
        /// Built once on first use and cached, so backends registered in the container afterwards
        /// are not picked up.
        /// </summary>
        protected Dictionary<string, ICleanerBackend> GetRepairBackends()
        {
            // the backends are resolved from the container
            if (_repairBackends == null)
            {
                _repairBackends = new Dictionary<string, ICleanerBackend>();
                RegisterBackends(_repairBackends);
            }

            return _repairBackends;
        }

        /// <summary> Update Statistic </summary>
        protected virtual void UpdateStatistics()
        {
            var result = this.GetStatus();
            DbAccessHelper.IncrementLongValue(this.DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalRepairRepairedSize, result.TotalRepairedSize);
            DbAccessHelper.IncrementLongValue(this.DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalRepairIssuesSolved,result.TotalRepairedItems);
            DbAccessHelper.WriteLongValue(this.DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastRepairTimestamp, TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now));
            DbAccessHelper.WriteLongValue(this.DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastRepairCanceled, this._canceled ? 1 : 0);
            DbAccessHelper.WriteLongValue(this.DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastRepairRepairedItems, result.TotalRepairedItems);
            DbAccessHelper.WriteLongValue(this.DatabaseService, "CleanerStatistics", StatisticsServiceKey.LastRepairRepairedSize, result.TotalRepairedSize);

            var statistics = new List<Dictionary<string, string>>();
            if (result.TotalRepairedItems > 0)
            {
                statistics.Add(new Dictionary<string, string> {
                            {UserBenefitsColumn.Type.ToString(), "2"},
                            {UserBenefitsColumn.Value.ToString(), result.TotalRepairedItems.ToString()},
                            {UserBenefitsColumn.Date.ToString(), TableHelper.FromDateTime(DateTime.Today)}
                    });
            }
            if (result.TotalRepairedSize > 0)
            {
                statistics.Add(new Dictionary<string, string> {
                            {UserBenefitsColumn.Type.ToString(), "0"},
                            {UserBenefitsColumn.Value.ToString(), result.TotalRepairedSize.ToString() },
                            {UserBenefitsColumn.Date.ToString(), TableHelper.FromDateTime(DateTime.Today)}
                    });
            }
            this.DatabaseService.BulkInsert("UserBenefits", statistics);
        }

        /// <summary>
        /// Startup has no case and would throw here; both repair paths skip Startup before reaching
        /// this call.
        /// </summary>
        private ICleanerItem CreateCleanerItem(CleanerItemContent itemContent, DatabaseBackendExecuteResultItem item)
        {
            switch (itemContent)
            {
                case CleanerItemContent.File:
                    return new FileCleanerItem(item);
                case CleanerItemContent.Registry:
                    return new RegistryCleanerItem(item);
                case CleanerItemContent.Database:
                    return new DatabaseCleanerItem(item);
            }
            throw new ArgumentOutOfRangeException("Unknown content item type: " + itemContent.ToString());
        }

        /// <summary>
        /// Gets the size of the item. Only files have a size, registry items will return 0.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The size of the item in bytes</returns>
        private long GetItemSize(DatabaseBackendExecuteResultItem item)
        {
            if (!item.ContainsKey(CleanerFileItemsColumn.FileSize.ToString()))
            {
                return 0;
            }
            return TableHelper.ToLong(item[CleanerFileItemsColumn.FileSize.ToString()]);
        }

        /// <summary>
        /// Keys are the enum names, which GetCleanerBackend matches against each row's "Backend"
        /// column.
        /// </summary>
        private void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            foreach (CleanerName cleanerName in Enum.GetValues(typeof(CleanerName)))
            {
                // The cleaners with a backend (the host Module registers them by name); the other CleanerName
                // values (licence groups, statistics names) have none, as the host's own loops over CleanerName check.
                if (Container.IsRegistered<ICleanerBackend>(cleanerName.ToString()))
                    backends[cleanerName.ToString()] = Container.Resolve<ICleanerBackend>(cleanerName.ToString());
            }
        }

        /// <summary>
        /// A name with no registered backend falls back to the first dictionary entry; with no
        /// backends at all the default pair yields a null backend.
        /// </summary>
        private ICleanerBackend GetCleanerBackend(DatabaseBackendExecuteResultItem item)
        {
            var backendRequired = item["Backend"];
            var backends = this.GetRepairBackends();
            if (!backends.ContainsKey(backendRequired))
            {
                return backends.FirstOrDefault().Value;
            }
            return backends[backendRequired];
        }

        /// <summary>
        /// Handles one list of rows: builds a typed item, prepares registry restore data, calls the
        /// backend until it stops reporting pending, logs and excludes the result, and updates
        /// counters.
        /// </summary>
        private void RepairItems(CleanerItemContent itemContent, DatabaseBackendExecuteResults dbItems)
        {
            // startup items aren't repaired at the moment, so we'll just skip them
            if (itemContent == CleanerItemContent.Startup)
            {
                Log.Verbose(LogModules, "RepairItems: Skipping not supported startup items");
                return;
            }

            Log.Verbose(LogModules, $"RepairItems ({itemContent}) {dbItems.Count}");

            // The setting defaults to "1", so successful items join the exclusions unless it is
            // turned off; failed items are excluded either way.
            var excludeCleaned = ServiceHelper.ReadSetting(SettingsService, "Scanner", "ExcludeCleaned", "1") == 1;

            foreach (DatabaseBackendExecuteResultItem item in dbItems)
            {
                // Returning here skips adding this and the remaining rows to _repairedItems, so
                // they stay in the scan results table.
                if (this._canceled)
                {
                    // we have been asked to cancel
                    return;
                }
                var cleanerItem = CreateCleanerItem(itemContent, item);
                string name = "";
                bool isDirectory = false;
                switch (itemContent)
                {
                    case CleanerItemContent.File:
                        name = ((ICleanerFileItem)cleanerItem).FullFileName;
                        // Directory is read from the attribute bit, e.g. attributes 0x10 set gives
                        // true, 0x20 alone gives false.
                        isDirectory = ((((ICleanerFileItem)cleanerItem).Attributes & (int)FileAttributes.Directory) > 0);
                        break;

                    case CleanerItemContent.Registry:
                        RegistryRestoreItem registryItem = new RegistryRestoreItem
                        {
                            Key = ((ICleanerRegistryItem)cleanerItem).Key,
                            Item = ((ICleanerRegistryItem)cleanerItem).Item
                        };
                        name = registryItem.Key + "|" + registryItem.Item;
                        // PrepareOnly registers the value in the snapshot before the backend acts
                        // on it; ConfirmItem below then keeps or drops it based on the result.
                        RestoreService.AddItem(new RegistryRestoreAddArgs()
                        {
                            SnapshotId = _snapshotId,
                            Item = registryItem,
                            PrepareOnly = true
                        });
                        break;

                    case CleanerItemContent.Database:
                        name = ((ICleanerDatabaseItem)cleanerItem).Database + "|" + ((ICleanerDatabaseItem)cleanerItem).Value;
                        break;
                }

                Log.Verbose(LogModules, $"Item repairing {name} ({cleanerItem.RuleCategory}: {cleanerItem.RuleSubcategory})");

                // Init receives the first character of the full path, the drive letter for a path
                // such as C:\Temp.
                if (isDirectory)
                {
                    // dir sizes from os can contain size from subdirs, so directly add to the result folder size
                    this._diskSpaceHelper.Init(name[0]);
                }

                // A pending result is polled once a second, updating the disk-space meter each
                // round, until the backend reports another result or the run is canceled.
                var result = this.GetCleanerBackend(item).RepairItem(cleanerItem);
                // Only a directory whose first call came back pending is measured by the helper;
                // one finished at once keeps its enumerated size.
                var hasToUpdateSize = isDirectory && result == (int)EFileActionResult.PENDING;
                while (result == (int)EFileActionResult.PENDING)
                {
                    _diskSpaceHelper.Update();
                    Thread.Sleep(1000);
                    if (this._canceled)
                    {
                        // we have been asked to cancel
                        return;
                    }
                    result = this.GetCleanerBackend(item).RepairItem(cleanerItem);
                }
                if (result == (int)EFileActionResult.SUCCESS)
                {
                    if (hasToUpdateSize)
                    {
                        this._diskSpaceHelper.Update();
                    }

                    Log.Verbose(LogModules, "Item repaired");
                    this._logfile.LogItem(CleanerLogKind.Repaired, cleanerItem);
                    _repairedItemsCount++;
                    if (excludeCleaned)
                    {
                        Exclusions.Add(cleanerItem);
                    }
                }
                else
                {
                    Log.Verbose(LogModules, "Item NOT repaired: " + result.ToString());
                    this._logfile.LogItem(CleanerLogKind.NotRepaired, cleanerItem);
                    // Unsuccessful items are always excluded, regardless of the ExcludeCleaned
                    // setting.
                    Exclusions.Add(cleanerItem);
                }

                if (itemContent == CleanerItemContent.Registry)
                {
                    RestoreService.ConfirmItem(new RegistryRestoreConfirmArgs()
                    {
                        SnapshotId = _snapshotId,
                        Confirm = (result == (int)EFileActionResult.SUCCESS)
                    });
                }

                // ItemsCount grows for every processed item, repaired or not. Example: a folder
                // enumerated at 4096 bytes frees 10 MB measured by the helper; 4096 is subtracted
                // and added back, so the bucket grows by the 10 MB only.
                lock (_statisticsSync)
                {
                    _cleanerResults[itemContent].ItemsCount++;
                    // The helper's measured space already reached the File bucket through
                    // OnSpaceFreed, so the enumerated size is taken back out here to offset the
                    // addition below.
                    if (hasToUpdateSize)
                    {
                        // subtract sizes from enumeration since _diskSpaceHelper will do the count
                        _cleanerResults[itemContent].ItemsSize -= GetItemSize(item);
                    }
                    _cleanerResults[itemContent].ItemsSize += GetItemSize(item);
                }

                // add the items that were actually repaired into the list of items removed in the database
                _repairedItems.Add(item);
            }
        }

        /// <summary>
        /// Reads the raw row, so it works before an item object exists; a row without the
        /// Attributes column throws on the lookup.
        /// </summary>
        private static bool IsDirectory(DatabaseBackendExecuteResultItem item)
        {
            return ((TableHelper.ToInt(item[CleanerFileItemsColumn.Attributes.ToString()]) & ((int)FileAttributes.Directory)) != 0);
        }

        /// <summary>
        /// Only File content is split; registry and database rows all go into the first list.
        /// Running files before folders means every plain file in the batch is handled before any
        /// folder.
        /// </summary>
        private void PrepareAndRepairItems(CleanerItemContent itemContent, DatabaseBackendExecuteResults items)
        {
            Log.Info(LogModules, "PrepareAndRepairItems <" + this.GetType().Name + ">: " + items.Count.ToString());

            // split between files and folders
            DatabaseBackendExecuteResults files = new DatabaseBackendExecuteResults();
            DatabaseBackendExecuteResults folders = new DatabaseBackendExecuteResults();

            foreach (DatabaseBackendExecuteResultItem item in items)
            {
                // After a break here, both RepairItems calls return at once because they check the
                // same flag first.
                if (this._canceled)
                {
                    // we have been asked to cancel
                    break;
                }
                if (itemContent == CleanerItemContent.File && IsDirectory(item))
                {
                    folders.Add(item);
                }
                else
                {
                    files.Add(item);
                }
            }
            RepairItems(itemContent, files);
            RepairItems(itemContent, folders);

            // Releases the batch rows before Repair fetches the next batch.
            files.Clear();
            folders.Clear();
            Log.Info(LogModules, "PrepareAndRepair <" + this.GetType().Name + "> done");
        }

        /// <summary>
        /// Counters are copied under the lock while IsBusy runs outside it; finding the task done
        /// also clears _cancelling.
        /// </summary>
        private RepairStatusResponse GetCleanerItemStatus(CleanerItemContent itemContent)
        {
            RepairStatusResponse response = new RepairStatusResponse();
            lock (_statisticsSync)
            {
                response.TotalRepairedItems = _cleanerResults[itemContent].ItemsCount;
                response.TotalRepairedSize = _cleanerResults[itemContent].ItemsSize;
                response.CheckedRepairItems = _cleanerResults[itemContent].CheckedItemsCount;
                response.CheckedRepairSize = _cleanerResults[itemContent].CheckedItemsSize;
            }
            if (IsBusy())
            {
                response.Response = _cancelling ? EResponse.Repair_Cancel_Pending : EResponse.Repair_Running;
            }
            else
            {
                _cancelling = false;
                response.Response = EResponse.Repair_Idle;
            }
            return response;
        }

        /// <summary>
        /// Stores the current status into the response object.
        /// </summary>
        /// <returns>
        /// The response <see cref="RepairStatusResponse" /> object that describes the current status.
        /// </returns>
        public RepairStatusResponse GetStatus()
        {
            // Sums all buckets; Response ends as the value from the last content, and every
            // content reports the same task state.
            RepairStatusResponse response = new RepairStatusResponse();
            // Distinct: the enum holds aliases (Files = File) that would count a content twice.
            foreach (CleanerItemContent itemContent in Enum.GetValues(typeof(CleanerItemContent)).Cast<CleanerItemContent>().Distinct())
            {
                RepairStatusResponse statusItem = GetCleanerItemStatus(itemContent);
                response.TotalRepairedItems += statusItem.TotalRepairedItems;
                response.TotalRepairedSize += statusItem.TotalRepairedSize;
                response.CheckedRepairItems += statusItem.CheckedRepairItems;
                response.CheckedRepairSize += statusItem.CheckedRepairSize;
                response.Response = statusItem.Response;
            }
            return response;
        }

        /// <summary>
        /// Notification only happens when an IAcpService is registered in the container; the
        /// service receives this host.
        /// </summary>
        private void NotifyRepairFinish(EventHandler<RepairedEventArgs> argsEventHandler)
        {
            if (this.Container.IsRegistered<IAcpService>())
            {
                this.Container.Resolve<IAcpService>().NotifyRepairFinished(this);
            }
        }

        private void NotifyRepairStart()
        {
            if (this.Container.IsRegistered<IAcpService>())
            {
                this.Container.Resolve<IAcpService>().NotifyRepairStarted(this);
            }
        }

        /// <summary>
        /// Per content, fetches up to 25000 rows at a time, repairs them and deletes the processed
        /// ones, until the filter returns null or nothing or a cancel arrives. Any exception is
        /// logged and ends the pass without the log file being stopped.
        /// </summary>
        private void Repair(RepairStartRepairArgs args)
        {
            try
            {
                this._logfile.Start(GetLogfileFilename());

                int totalNoOfItemsFound = 0;
                var category = string.Empty;
                // Any availability other than Disabled passes the application-junk category to the
                // filter; otherwise it gets an empty string.
                if (this.LicenseService.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.Cleaner_ApplicationJunk }).Available != LicenseFeatureAvailable.Disabled)
                {
                    category = "STR_CAT_APPLICATION_JUNK";
                }

                var repairFilter = new CleanerRepairFilterCheckedOnlyWithExclusion(Container, category);
                foreach (CleanerItemContent itemContent in Enum.GetValues(typeof(CleanerItemContent)).Cast<CleanerItemContent>().Distinct()) // once per content (aliases)
                {
                    // startup items aren't repaired at the moment, so we'll just skip them here
                    if (itemContent == CleanerItemContent.Startup)
                    {
                        Log.Verbose(LogModules, "Repair: Skipping not supported startup items");
                        continue;
                    }

                    int numberOfItemsFound = 0;
                    // Reset per content, so the repaired count logged below covers only this
                    // content.
                    _repairedItemsCount = 0;
                    var items = repairFilter.GetItems(itemContent, ItemsToRepairOnce,
                                                        ref _cleanerResults[itemContent].CheckedItemsCount,
                                                        ref _cleanerResults[itemContent].CheckedItemsSize);
                    while (!this._canceled && items != null && items.Any())
                    {
                        numberOfItemsFound += items.Count;
                        _repairedItems = new DatabaseBackendExecuteResults();
                        PrepareAndRepairItems(itemContent, items);

                        // delete _repaired_ items only
                        var list = _repairedItems.Select(item => new DatabaseBackendExecuteResultItem { { "Id", item["Id"] } }).Cast<Dictionary<string, string>>().ToList();
                        this.DatabaseService.BulkDelete(TableHelper.ScanResultsTable[itemContent], list);

                        _repairedItems.Clear();

                        if (this._canceled)
                        {
                            break;
                        }

                        items.Clear();
                        // The next batch is requested only after this batch's rows were deleted.
                        items = repairFilter.GetItems(itemContent, ItemsToRepairOnce, ref _cleanerResults[itemContent].CheckedItemsCount, ref _cleanerResults[itemContent].CheckedItemsSize);
                    }

                    totalNoOfItemsFound += numberOfItemsFound;

                    Log.Verbose(LogModules, $"Total number items found for {itemContent}: {numberOfItemsFound}");
                    Log.Verbose(LogModules, $"Total number items repaired for {itemContent}: {_repairedItemsCount}");
                }

                GC.Collect();

                this._logfile.Stop(totalNoOfItemsFound);
            }
            catch (Exception ex)
            {
                Log.Error(LogModules, "Repair error <" + this.GetType().Name + ">: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the repair process of found problems in the database.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>
        /// A <see cref="DefaultResponse" /> object describing the success of the operation.
        /// </returns>
        public DefaultResponse StartRepair(RepairStartRepairArgs args)
        {
            Log.Info(LogModules, "StartRepair <" + this.GetType().Name + "> scancanceled: " + args.ScanWasCanceledBefore.ToString());
            if (IsBusy())
            {
                if (this._cancelling)
                {
                    return new DefaultResponse { Response = EResponse.Repair_Cancel_Pending };
                }
                return new DefaultResponse { Response = EResponse.Repair_Busy };
            }

            this._cancelling = false;
            this._canceled = false;
            this._snapshotId = args.SnapshotId;
            this.CleanResults();

            Log.Info(LogModules, "StartRepair <" + this.GetType().Name + ">");

            var repairBackupFilename = this.GetRepairBackupFilename();
            // Any stops at the first backend returning nonzero, so backends after it never get
            // StartRepair while those before it were already started.
            if (this.GetRepairBackends().Values.Select(
                                                    repairBackend => repairBackend.StartRepair(repairBackupFilename))
                                                .Any(result => result != 0))
            {
                Log.Error(LogModules, "Cannot start repair");
                return new DefaultResponse { Response = EResponse.Repair_Failed };
            }

            // Inside the task, exclusions must exist before Repair adds to them, and FinishRepair,
            // saving exclusions and statistics follow Repair so they see its final counts.
            this.RepairThread = TaskFactory.Start(
                                                "StartRepair",
                                                () =>
                                                    {
                                                        this.NotifyRepairStart();
                                                        try
                                                        {
                                                            this.Exclusions = new CleanerDynamicExclusions(
                                                                this.DatabaseService);

                                                            this.Repair(args);

                                                            Log.Info(
                                                                LogModules,
                                                                "FinishRepair <" + this.GetType().Name + ">");
                                                            foreach (var backend in this.GetRepairBackends().Values)
                                                            {
                                                                backend.FinishRepair();
                                                            }

                                                            Log.Info(
                                                                LogModules,
                                                                "Saving exclusions <"
                                                                + this.GetType().Name
                                                                + ">");
                                                            this.Exclusions.Save();

                                                            Log.Info(
                                                                LogModules,
                                                                "Updating stats <" + this.GetType().Name + ">");
                                                            this.UpdateStatistics();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.Error(LogModules, "Repair thread error: " + ex.Message);
                                                            Log.Error(LogModules, "Canceling repair because of unrecoverable errors");
                                                            // Called from inside the task itself, so IsBusy sees
                                                            // it running and both cancel flags are set; the
                                                            // finalization below still runs.
                                                            CancelRepair();
                                                        }

                                                        Log.Info(
                                                            LogModules,
                                                            "Finalizing repair <" + this.GetType().Name + ">");
                                                        this._repairedItems = null;

                                                        this.NotifyRepairFinish(args.OnRepairFinish);

                                                        // Cleared as the last step so IsBusy reports idle
                                                        // immediately and a new StartRepair is accepted.
                                                        this.RepairThread = null;
                                                    });

            return new DefaultResponse { Response = EResponse.OK };
        }

        /// <summary>
        /// Cancels the current repair process.
        /// </summary>
        /// <returns>The response <see cref="DefaultResponse" /> object that indicates success or failure of the operation.</returns>
        public DefaultResponse CancelRepair()
        {
            var response = new DefaultResponse();
            this._cancelling = true;
            if (IsBusy())
            {
                Log.Info(LogModules, "CancelScan <" + this.GetType().Name + "> canceling");
                this._canceled = true;
                response.Response = EResponse.Repair_Cancel_Pending;
            }
            else
            {
                Log.Warning(LogModules, "CancelScan <" + this.GetType().Name + "> not running");
                response.Response = EResponse.Repair_Failed;
            }

            return response;
        }
    }
}
