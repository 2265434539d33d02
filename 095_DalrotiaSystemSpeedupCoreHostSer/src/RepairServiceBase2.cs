namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Dalrotia.SystemSpeedup.Core.Host.Database;
    using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
    using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
    using Dalrotia.SystemSpeedup.Infrastructure.Database;
    using SpeedupInterface;

    /// <summary>
    /// Base class for repair services.
    /// </summary>
    public abstract partial class RepairServiceBase2 : HostPipeService, IRepairServiceCommunication2, IRepairServiceBase2
    {
        /// <summary>
        /// The repair backend.
        /// </summary>
        protected ICleanerBackend RepairBackend;

        /// <summary>
        /// The repair thread.
        /// </summary>
        protected Task RepairThread;

        /// <summary>
        /// Gets or sets the ExclusionType.
        /// </summary>
        protected ExclusionType ExclusionType;

        /// <summary>
        /// Identifies the BackupFilename.
        /// </summary>
        protected string BackupFilename = "Cleaner.bak";

        /// <summary>
        /// Identifies the Issue Key.
        /// </summary>
        protected string IssueKey = string.Empty;

        /// <summary>
        /// Identifier for the SizeKey.
        /// </summary>
        protected string SizeKey = string.Empty;

        /// <summary>
        /// Identifier for the Timestamp key.
        /// </summary>
        protected string TimestampKey = string.Empty;

        /// <summary>
        /// Gets the name of the table which holds the scan results.
        /// </summary>
        protected string ScanResultsTableName = string.Empty;

        /// <summary>
        /// Gets the name.
        /// </summary>
        protected string Name = string.Empty;

        /// <summary>
        /// Determines whether vales canceled.
        /// </summary>
        private bool _canceled = true;

        /// <summary>
        /// Creates an object of type <see cref="ICleanerItem"/>.
        /// </summary>
        /// <param name="item">item to create.</param>
        /// <returns>result.</returns>
        protected abstract ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item);

        /// <summary>
        /// gets the item size.
        /// </summary>
        /// <param name="item">gets the item size.</param>
        /// <returns>item size.</returns>
        protected abstract long OnGetItemSize(DatabaseBackendExecuteResultItem item);

        /// <summary>
        /// Prepares the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>item.</returns>
        protected abstract bool OnPrepareItem(DatabaseBackendExecuteResultItem item);

        /// <summary>
        /// Gets or Sets the ExclusionList.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public IExclusionListBackend ExclusionList { get; set; }

        /// <summary>
        /// Load the definition files, which defines what is the junk and what not.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public IDefinitionFileLoaderBackend DefinitionFileLoader { get; set; }

        /// <summary>
        /// Gets or sets the SettingsService.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public ISettingsService SettingsService { get; set; }

        /// <summary>
        /// Gets or sets the LicenseService.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public ILicenseService LicenseService { get; set; }

        /// <summary>
        /// Gets or sets the DatabaseService.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Gets the RepairBackupFilename.
        /// </summary>
        /// <returns>Repair backup file name.</returns>
        private string GetRepairBackupFilename()
        {
            const string Companypath = @"Dalrotia\SystemSpeedup\Backup\";
            // The backup folder sits under the machine-wide application data folder, not the user
            // profile, so every account shares it.
            var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + Companypath;
            // The timestamp is inserted between the file name and its extension. For example,
            // "Cleaner.bak" at 14:05:09 on 3 Feb 2024 becomes "Cleaner-03022024140509.bak". The
            // format uses the current culture but has only numeric parts.
            var filename = Path.GetFileNameWithoutExtension(this.BackupFilename) + "-" + DateTime.Now.ToLocalTime().ToString("ddMMyyyyHHmmss") + Path.GetExtension(this.BackupFilename);
            Log.Info(LogModule.RepairService, "GetRepairBackupFilename: " + Path.Combine(path, filename));
            return Path.Combine(path, filename);
        }

        /// <summary>
        /// Checks the busy state of the Task.
        /// </summary>
        /// <returns>true if class is busy, else false.</returns>
        private bool IsBusy()
        {
            Log.Spam(LogModule.RepairService, "IsBusy (Repair): <" + this.GetType().Name + ">");

            if (this.RepairThread != null)
            {
                // Wait(1) polls the task for one millisecond instead of blocking. Once the task
                // has finished, the reference is dropped, so later checks skip the wait and report
                // idle.
                bool isBusy = !this.RepairThread.Wait(1);

                if (isBusy == false)
                {
                    // Clearing here lets a finished repair count as idle even if the task body
                    // never reached its own reset of RepairThread.
                    this.RepairThread = null;
                }

                return isBusy;
            }

            return false;
        }

        /// <summary>
        /// Writes the Score.
        /// </summary>
        /// <param name="scoreString">score string as input.</param>
        /// <param name="regKey">regKey input.</param>
        private void WriteScore(string scoreString, string regKey)
        {
            var setArgs = new SettingsSetArgs
                          {
                              Section = SettingsSections.Scanner,
                              Key = regKey,
                              Value = scoreString
                          };
            this.SettingsService.SetValue(setArgs);
        }

        /// <summary>
        /// Updates the Score.
        /// </summary>
        private void UpdateScore()
        {
            this.WriteScore(this._issueScore.ToString(CultureInfo.InvariantCulture), this.IssueKey);
            this.WriteScore(this._sizeScore.ToString(CultureInfo.InvariantCulture), this.SizeKey);
            // The timestamp is written in invariant culture, so it can be parsed the same way
            // whatever the machine's culture.
            this.WriteScore(DateTime.Now.ToString(CultureInfo.InvariantCulture), this.TimestampKey);
        }

        /// <summary>
        /// Reads the Score.
        /// </summary>
        /// <param name="regKey">regKey input.</param>
        /// <returns>decimal score.</returns>
        protected decimal ReadScore(string regKey)
        {
            // A missing key falls back to "0". Text that decimal.TryParse cannot read also gives
            // 0, because tempScore is then set to zero.
            string score = this.SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.Scanner, Key = regKey, Default = "0" }).Value;
            decimal tempScore = 0;
            // Invariant culture is used here, matching how UpdateScore writes the score.
            decimal.TryParse(score, NumberStyles.Number, CultureInfo.InvariantCulture, out tempScore);
            return tempScore;
        }

        /// <summary>
        /// Loads the Score.
        /// </summary>
        private void LoadScore()
        {
            this._issueScore = this.ReadScore(this.IssueKey);
            this._sizeScore = this.ReadScore(this.SizeKey);
        }

        /// <summary>
        /// stores the cleaner state.
        /// </summary>
        private CleanerState _cleanerState;

        /// <summary>
        /// determines boolean of allow optimize.
        /// </summary>
        private bool _allowOptimize;

        /// <summary>
        /// stores the global sync item.
        /// </summary>
        private string _sync = string.Empty;

        /// <summary>
        /// stores the size score.
        /// </summary>
        private decimal _sizeScore;

        /// <summary>
        /// stores the issue score.
        /// </summary>
        private decimal _issueScore;

        /// <summary>
        /// stores the repaired files number.
        /// </summary>
        private long _repairedFiles;

        /// <summary>
        /// stores the repaired size.
        /// </summary>
        private long _repairedSize;

        /// <summary>
        /// stores the checked files.
        /// </summary>
        private long _checkedFiles;

        /// <summary>
        /// stores the checked size.
        /// </summary>
        private long _checkedSize;

        /// <summary>
        /// Prepare the selected items.
        /// </summary>
        /// <param name="items">given input items.</param>
        private void PrepareAndRepair(DatabaseBackendExecuteResults items)
        {
            Log.Info(LogModule.RepairService, "PrepareAndRepair " + this.GetType().Name);
            var filteredItems = new DatabaseBackendExecuteResults();
            var excludedItemsToNotCalculateInTotal = new DatabaseBackendExecuteResults();

            foreach (DatabaseBackendExecuteResultItem item in items)
            {
                // Cancelling stops only the sorting loop. Items sorted before the flag was seen
                // are still handed to RepairItems below, and later items go to neither list.
                if (this._canceled)
                {
                    break;
                }

                if (this.OnPrepareItem(item))
                {
                    filteredItems.Add(item);
                }
                else
                {
                    excludedItemsToNotCalculateInTotal.Add(item);
                }
            }

            // Items that pass OnPrepareItem are repaired first. Rejected items are still repaired
            // afterwards in a separate call, so a rejection changes the order and grouping, not
            // whether the item is handled.
            this.RepairItems(filteredItems);
            this.RepairItems(excludedItemsToNotCalculateInTotal);

            Log.Info(LogModule.RepairService, "PrepareAndRepair " + this.GetType().Name + " done");
        }

        /// <summary>
        /// Repair all items.
        /// </summary>
        private void RepairCategories()
        {
            Log.Info(LogModule.RepairService, "RepairCategories " + this.GetType().Name);
            this._checkedFiles = 0;
            this._checkedSize = 0;
            this.LoadScore();

            var complete = new DatabaseBackendExecuteResults();

            const string RuleCategory = "RuleCategory";
            const string RuleSubcategory = "RuleSubcategory";
            var cleaners = this.DatabaseService.SelectDistinct(this.ScanResultsTableName, RuleCategory, new Dictionary<string, string>());

            foreach (var cleaner in cleaners)
            {
                var subcleaners = this.DatabaseService.SelectDistinct(this.ScanResultsTableName, RuleSubcategory, new Dictionary<string, string> { { RuleCategory, cleaner[RuleCategory] } });

                foreach (var subcleaner in subcleaners)
                {
                    // The unchecked-entry key is the category and subcategory joined with no
                    // separator. For example, "Browser" + "Cache" gives "BrowserCache". Distinct
                    // pairs that join to the same text therefore share one unchecked entry.
                    var updater = cleaner[RuleCategory] + subcleaner[RuleSubcategory];
                    var selectedUpdater = this.DatabaseService.Select("CleanerUnchecked", new Dictionary<string, string> { { "Cleaner", this.Name }, { "Entry", updater } });
                    // A subcategory is repaired only when no CleanerUnchecked row exists for this
                    // service's Name and the joined key. One matching row skips the whole
                    // subcategory.
                    if (selectedUpdater.Count == 0)
                    {
                        // Only rows with Checked = "1" are counted, sized and repaired. Unchecked
                        // rows in an allowed subcategory stay in the table.
                        var filter = new Dictionary<string, string> { { RuleCategory, cleaner[RuleCategory] }, { RuleSubcategory, subcleaner[RuleSubcategory] }, { "Checked", "1" } };
                        var res = this.DatabaseService.Select(this.ScanResultsTableName, filter);

                        // The checked totals build up across subcategories during the run, so
                        // GetStatus can report them while the repair is still going. They were
                        // reset to zero at the start of RepairCategories.
                        this._checkedFiles += res.Count;
                        // Size comes from a database sum over the same filter as the row count,
                        // not from OnGetItemSize. Both figures therefore describe the same
                        // selected rows.
                        this._checkedSize += this.DatabaseService.SelectSum(this.ScanResultsTableName, "FileSize", filter);

                        complete.AddRange(res);
                    }
                }
            }

            // With nothing selected, the table is left as it is and no delete is issued.
            if (complete.Any())
            {
                this.PrepareAndRepair(complete);
                // Each delete key holds only the row Id. Every collected row is deleted after
                // PrepareAndRepair returns, including rows that were skipped because of
                // cancellation.
                var deleted = complete.Select(item => new DatabaseBackendExecuteResultItem { { "Id", item["Id"] } }).Cast<Dictionary<string, string>>().ToList();
                this.DatabaseService.BulkDelete(this.ScanResultsTableName, deleted);
            }
        }

        /// <summary>
        /// Gets the backuped status response.
        /// </summary>
        /// <returns>Returns backuped status response object.</returns>
        public RepairStatusResponse2 GetStatus()
        {
            Log.Spam(LogModule.RepairService, "GetStatus: <" + this.GetType().Name + "> " + this._repairedFiles + " " + this._repairedSize);
            // The status is built under the lock on _sync. IsBusy may clear RepairThread while the
            // lock is held.
            lock (this._sync)
            {
                var backup = new RepairStatusResponse2
                             {
                                 State = this.IsBusy() ? EScannerState2.Running : EScannerState2.Idle,
                                 TotalRepairedItems = this._repairedFiles,
                                 TotalRepairedSize = this._repairedSize,
                                 CheckedRepairItems = this._checkedFiles,
                                 CheckedRepairSize = this._checkedSize
                             };
                return backup;
            }
        }

        /// <summary>
        /// Starts the Repairing.
        /// </summary>
        /// <param name="args">arguments given.</param>
        /// <returns>Default Response.</returns>
        public DefaultResponse StartRepair(RepairStartRepairArgs2 args)
        {
            Log.Info(LogModule.RepairService, "StartRepair <" + this.GetType().Name + "> scancanceled: " + args.ScanWasCanceledBefore);

            // Only one repair may run per service instance. A second start while the task is still
            // alive is refused.
            if (this.IsBusy())
            {
                return new DefaultResponse { Response = EResponse.Denied };
            }

            // The state is set to Repairing before the backend is asked to start. This lets
            // CancelRepair return Ok even if the backend then fails with a nonzero code.
            this._cleanerState = CleanerState.Repairing;
            // The backup name carries a timestamp, so each run gets its own backup file. A nonzero
            // return from the backend means no task is started and the counters are left
            // unchanged.
            var wrc = this.RepairBackend.StartRepair(this.GetRepairBackupFilename());
            if (wrc == 0)
            {
                this._repairedFiles = 0;
                this._repairedSize = 0;
                this._checkedFiles = 0;
                this._checkedSize = 0;
                // _canceled starts out true and becomes false only here. A cancel that arrives
                // before this point is overwritten by the new run.
                this._canceled = false;
                this.RepairThread = TaskFactory.Start(
                    "StartRepair", 
                    () =>
                    {
                        // The optimization permission is read inside the task, once per run, and
                        // cleared again after FinishRepair.
                        this._allowOptimize = ServiceHelper.IsOptimizationAllowed(this.LicenseService, this.SettingsService);
                        this.RepairCategories();
                        Log.Info(LogModule.RepairService, "FinishRepair <" + this.GetType().Name + ">");
                        // FinishRepair runs even after a cancellation, because RepairCategories
                        // returns normally when it stops early.
                        this.RepairBackend.FinishRepair();
                        this._allowOptimize = false;

                        // Scores are stored only when the earlier scan finished. After a cancelled
                        // scan, the values loaded by LoadScore are never written back, and the
                        // timestamp keeps its old value.
                        if (args.ScanWasCanceledBefore == false)
                        {
                            this.UpdateScore();
                        }
                        this.RepairThread = null;
                    },
                    null);
                return new DefaultResponse { Response = EResponse.Ok };
            }

            return new DefaultResponse { Response = EResponse.Error };
        }

        /// <summary>
        /// Cancels the Repairing.
        /// </summary>
        /// <returns>repair response.</returns>
        public DefaultResponse CancelRepair()
        {
            Log.Info(LogModule.RepairService, "CancelRepair <" + this.GetType().Name + ">");
            DefaultResponse result = new DefaultResponse { Response = EResponse.Error };

            // Either condition is enough for Ok: the run is marked as repairing, or its task is
            // still alive. If neither holds, Error is returned, but the state is still set to
            // Stopped.
            if (this._cleanerState == CleanerState.Repairing)
            {
                this._canceled = true;
                result.Response = EResponse.Ok;
            }

            if (this.IsBusy())
            {
                this._canceled = true;
                result.Response = EResponse.Ok;
            }

            this._cleanerState = CleanerState.Stopped;
            return result;
        }
    }
}
