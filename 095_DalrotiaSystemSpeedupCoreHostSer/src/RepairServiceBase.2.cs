/*
 * Runs the clean-up ("repair") phase for one kind of scanned item as a background task and reports
 * its progress through the pipe service. StartRepair checks IsBusy and opens the backend repair
 * with a new timestamped backup path. It then starts a task that repairs, finishes the backend and
 * clears the stored scan items; unless the earlier scan was canceled, the task also writes the
 * issue score, size score and a timestamp to the Scanner settings. GetStatus and CancelRepair are
 * called while that task runs and share the counters, cancel flag, state and task fields with it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

using Microsoft.Practices.Unity;

using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;


namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Generic base class for all repair services (junk, registry, privacy cleaner).
    /// </summary>
    /// <typeparam name="IBo">Business Object interface type</typeparam>
    internal abstract partial class RepairServiceBase<IBo> : HostPipeService, IRepairServiceCommunication, IRepairServiceBase
        where IBo : IBusinessEntity
    {
        /// <summary>
        /// Base name of the backup file; GetRepairBackupFilename inserts a timestamp before its
        /// extension.
        /// </summary>
        protected String _backupFilename = "Cleaner.bak";

        protected ICleanerBackend _cleaner;

        protected Task _repairThread;

        /// <summary>
        /// Lock object for the read-and-reset of the deleted counters in GetStatus.
        /// </summary>
        private String _sync = "";

        protected List<IBo> _scanResultDbItems;

        [Dependency]
        public IBusinessService BusinessService { get; set; }

        [Dependency]
        public IExclusionListBackend ExclusionList { get; set; }

        [Dependency]
        public IDefinitionFileLoaderBackend DefinitionFileLoader { get; set; }

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        [Dependency]
        public ILicenseService LicenseService { get; set; }

        protected ExclusionType _exclusionType;

        /// <summary>
        /// Running totals for the current repair, reset in StartRepair and after every GetStatus
        /// read.
        /// </summary>
        private int _deletedFiles = 0;
        private decimal _deletedSize = 0;
        /// <summary>
        /// StartRepair sets this to false when a repair begins, and CancelRepair sets it to true.
        /// </summary>
        private bool _canceled = true;
        private bool _allowOptimize = false;
        private CleanerState _cleanerState;
        private decimal _sizeScore = 0;
        private decimal _issueScore = 0;

        /// <summary>
        /// Settings keys in the Scanner section under which UpdateScore stores the issue score, the
        /// size score and the finish time.
        /// </summary>
        protected String _issueKey = "";
        protected String _sizeKey = "";
        protected String _timestampKey = "";

        #region Abstract methods
        /// <summary>
        /// Derived classes must implement this to create a cleaner item.
        /// </summary>
        /// <param name="dbItem">Database item.</param>
        protected abstract SpeedupInterface.ICleanerItem CreateBo(IBo dbItem);

        /// <summary>
        /// Derived classes must implement this to return the item size.
        /// </summary>
        /// <returns></returns>
        protected abstract decimal GetItemSize(IBo dbItem);
        #endregion Abstract methods

        #region Base methods
        /// <summary>
        /// Builds a new backup path for each repair under the common application data folder. For
        /// example, "Cleaner.bak" becomes "Cleaner-" plus the local time as ddMMyyyyHHmmss plus
        /// ".bak", so two repairs started within the same second get the same name.
        /// </summary>
        protected String GetRepairBackupFilename()
        {
            String backupPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + @"\Dalrotia\SystemSpeedup\Backup\";

            String backupFile = Path.GetFileNameWithoutExtension(_backupFilename)
                + "-" + DateTime.Now.ToLocalTime().ToString("ddMMyyyyHHmmss")
                + Path.GetExtension(_backupFilename);

            Log.Info(LogModule.PipesService, "GetRepairBackupFilename: " + Path.Combine(backupPath, backupFile));

            return Path.Combine(backupPath, backupFile);
        }

        /// <summary>
        /// Checks if the cleaning thread is busy.
        /// </summary>
        protected bool IsBusy()
        {
            Log.Spam(LogModule.PipesService, "IsBusy (Repair): <" + typeof(IBo).Name + ">");

            // A null task means no repair was started, or the last one cleared the reference at
            // its end.
            if (_repairThread != null)
            {
                // the time should be 0, but somehow it does not work, is it a timer bug?
                if (!_repairThread.Wait(1))
                {
                    return true;
                }
                _repairThread = null;
            }

            return false;
        }

        /// <summary>
        /// Cancel the cleaning process.
        /// </summary>
        public DefaultResponse CancelRepair()
        {
            Log.Info(LogModule.PipesService, "CancelRepair <" + typeof(IBo).Name + ">");

            DefaultResponse response = new DefaultResponse
                {
                    Response = EResponse.Failed
                };

            // Returns Succeeded if a repair is in progress, either by state or by a still-running
            // task, and Failed otherwise. Only the flag and the state change here; the task is
            // neither stopped nor awaited.
            if (_cleanerState == CleanerState.Repairing)
            {
                response.Response = EResponse.Succeeded;
                _canceled = true;
            }

            if (IsBusy())
            {
                response.Response = EResponse.Succeeded;
                
                _canceled = true;
            }

            // The state becomes Stopped in every case, even when Failed is returned.
            _cleanerState = CleanerState.Stopped;

            return response;
        }

        /// <summary>
        /// Get repair (cleaning) status.
        /// </summary>
        public RepairCommandStatusResponse GetStatus()
        {
            Log.Spam(LogModule.PipesService, "GetStatus: <" + typeof(IBo).Name + "> " + _deletedFiles + " " + (long)_deletedSize);

            lock (_sync)
            {
                // The counts are handed out and zeroed in one locked step, so each response holds
                // only what was deleted since the previous call, and the caller must add them up.
                // The size is cast to long, which drops any fraction.
                RepairCommandStatusResponse response = new RepairCommandStatusResponse
                    {
                        Count = _deletedFiles,
                        Size = (long)_deletedSize,
                        Response = IsBusy() ? EResponse.Busy : EResponse.Successful
                    };

                _deletedFiles = 0;
                _deletedSize = 0;

                return response;
            }
        }

        /// <summary>
        /// Start Cleaning.
        /// </summary>
        public DefaultResponse StartRepair(RepairStartItemsArgs args)
        {
            Log.Info(LogModule.PipesService, "StartRepair <" + typeof(IBo).Name + "> scancanceled: " + args.ScanWasCanceledBefore);

            if (IsBusy())
            {
                return new DefaultResponse
                    {
                        Response = EResponse.AlreadyRunning
                    };
            }

            // The state is set before the backend call and stays Repairing if that call fails.
            _cleanerState = CleanerState.Repairing;

            // A nonzero return from the backend aborts before the counters are reset or a task is
            // started.
            int ret = _cleaner.StartRepair(GetRepairBackupFilename());
            if (ret != 0)
            {
                return new DefaultResponse
                    {
                        Response = EResponse.Failed
                    };
            }

            // The counters and the cancel flag are reset before the task starts, so the first
            // GetStatus poll sees only this run.
            _deletedFiles = 0;
            _deletedSize = 0;
            _canceled = false;
            _repairThread = TaskFactory.Start("StartRepair",
                () =>
                    {
                        // Whether optimization is allowed is worked out once per run from the
                        // license and settings, and it is reset to false after the run.
                        _allowOptimize = ServiceHelper.IsOptimizationAllowed(LicenseService, SettingsService);

                        PrepareAndRepair(args);

                        Log.Info(LogModule.PipesService, "FinishRepair <" + typeof(IBo).Name + ">");
                        // The backend finish runs after PrepareAndRepair returns, including after
                        // a cancel, and before the stored items are cleared.
                        _cleaner.FinishRepair();

                        // clear the item cache
                        ClearDb();

                        _allowOptimize = false;
                        // When the preceding scan was canceled, the stored scores and the
                        // timestamp are left as they were.
                        if (args.ScanWasCanceledBefore == false)
                        {
                            UpdateScore();
                        }
                        // Clearing the reference lets IsBusy report idle without waiting on the
                        // task.
                        _repairThread = null;

                        return;
                    }, null);

            return new DefaultResponse
                {
                    Response = EResponse.Succeeded
                };
        }

        protected void ClearDb()
        {
            Log.Info(LogModule.PipesService, "ClearDb: <" + typeof(IBo).Name + ">");
            BusinessService.ClearAll<IBo>();
        }

        /// <summary>
        /// Writes the in-memory scores in invariant culture, plus the current time, under the three
        /// key fields.
        /// </summary>
        private void UpdateScore()
        {
            WriteScore(_issueScore.ToString(CultureInfo.InvariantCulture), _issueKey);
            WriteScore(_sizeScore.ToString(CultureInfo.InvariantCulture), _sizeKey);
            WriteScore(DateTime.Now.ToString(CultureInfo.InvariantCulture), _timestampKey);
        }

        /// <summary>
        /// Reloads both in-memory scores from settings; a missing or unparsable value becomes 0.
        /// </summary>
        private void LoadScore()
        {
            _issueScore = ReadScore(_issueKey);
            _sizeScore = ReadScore(_sizeKey);
        }

        /// <summary>
        /// Reads a decimal from the Scanner section with a default of "0". If TryParse fails, the
        /// result is 0, so callers get no exception for bad text.
        /// </summary>
        protected decimal ReadScore(String regKey)
        {
            String strScore = SettingsService.GetValue(new SettingsGetArgs
                {
                    Section = SettingsSections.Scanner,
                    Key = regKey,
                    Default = "0"
                }).Value;
            decimal dblScore = 0;
            decimal.TryParse(strScore, NumberStyles.Number, CultureInfo.InvariantCulture, out dblScore);

            return dblScore;
        }

        protected void WriteScore(String scoreString, String regKey)
        {
            SettingsService.SetValue(new SettingsSetArgs
                {
                    Section = SettingsSections.Scanner,
                    Key = regKey,
                    Value = scoreString
                });
        }
        #endregion Base methods
    }
}
