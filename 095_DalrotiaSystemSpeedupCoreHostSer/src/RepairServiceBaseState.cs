// The half of RepairServiceBase that no first-commit file holds (its state, the hooks its subclasses
// override and the repair run itself), written from RepairServiceBase.cs, its subclasses and the repair filters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>A service that may be dropped once no client uses it and no job runs.</summary>
    public interface IPotentiallyPersistent
    {
        event UnusedHandler OnUnused;
        void MarkInUse();
        void MarkUnUsed();
    }

    public abstract partial class RepairServiceBase : IRepairServiceBase
    {
        private Dictionary<string, ICleanerBackend> _repairBackends;
        private bool _expertMode;
        private volatile bool _cancelling;
        private readonly CleanerLogfile _logfile;
        private readonly CleanerResultsCache _resultsCache;
        private DatabaseBackendExecuteResults _repairedItems;
        private string _name = string.Empty;

        protected Task RepairThread;
        protected object StatisticsSync;
        protected volatile bool Canceled;
        protected bool InUse;
        protected long RepairedFiles;
        protected long RepairedSize;
        protected long CheckedFiles;
        protected long CheckedSize;
        protected string BackupFilename;
        protected ExclusionType ExclusionType;
        protected LicenseFeature RepairFeature;
        protected LicenseFeature RepairFullFeature;

        public string ScanResultsTableName { get; protected set; }

        public CleanerName CleanerName { get; protected set; }

        /// <summary>The cleaner's name; a name that is a cleaner's also sets CleanerName.</summary>
        public string Name
        {
            get { return _name; }
            protected set
            {
                _name = value;
                if (Enum.TryParse(value, out CleanerName cleanerName))
                    CleanerName = cleanerName;
            }
        }

        protected abstract void RegisterBackends(Dictionary<string, ICleanerBackend> backends);

        protected virtual ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item) => null;

        protected virtual long OnGetItemSize(DatabaseBackendExecuteResultItem item) => 0;

        protected virtual bool OnPrepareItem(DatabaseBackendExecuteResultItem item) => true;

        protected virtual void AdjustItem(DatabaseBackendExecuteResultItem item) { }

        /// <summary>The rows of the scan results table that the chosen items-to-repair filter selects.</summary>
        protected static ICleanerRepairFilter GetRepairFilter(RepairItemsToRepair itemsToRepair)
        {
            switch (itemsToRepair)
            {
                case RepairItemsToRepair.CheckedSafeOnly: return new CleanerRepairFilterCheckedSaveOnly();
                case RepairItemsToRepair.All: return new CleanerRepairFilterAll();
                case RepairItemsToRepair.AllSafe: return new CleanerRepairFilterAllSave();
                case RepairItemsToRepair.DefaultCheckedOnly: return new CleanerRepairFilterDefaultCheckedOnly();
                case RepairItemsToRepair.AllDefault: return new CleanerRepairFilterAllDefault();
                default: return new CleanerRepairFilterCheckedOnly();
            }
        }

        /// <summary>
        /// Repairs the filtered scan results into the cleaner's log file and deletes the repaired rows from the
        /// scan results table.
        /// </summary>
        protected virtual void Repair(RepairStartRepairArgs args)
        {
            _resultsCache.Init(Name, ScanResultsTableName, DatabaseService, SettingsService);
            _logfile.Start(GetLogfileFilename());
            long files = 0, size = 0;
            var items = GetRepairFilter(args.ItemsToRepair).GetItems(this, ref files, ref size);
            lock (StatisticsSync)
            {
                CheckedFiles = files;
                CheckedSize = size;
            }
            _repairedItems = new DatabaseBackendExecuteResults();
            try
            {
                PrepareAndRepairItems(items);
                var repaired = _repairedItems.Select(item => new DatabaseBackendExecuteResultItem { { "Id", item["Id"] } })
                    .Cast<Dictionary<string, string>>().ToList();
                if (repaired.Count > 0)
                    DatabaseService.BulkDelete(ScanResultsTableName, repaired);
            }
            finally
            {
                _logfile.Stop(items.Count);
            }
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>Selects the scan results a repair service repairs and adds their count and size to the counters.</summary>
    public interface ICleanerRepairFilter
    {
        DatabaseBackendExecuteResults GetItems(RepairServiceBase repairService, ref long files, ref long size);
    }
}
