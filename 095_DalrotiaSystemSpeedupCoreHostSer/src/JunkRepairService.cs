/*
 * Sets up the shared repair base for junk items. The constructor fills in the name, exclusion
 * type, results table and the two license features, and the overrides supply the backends, item
 * wrappers, item sizes and the filter for protected items. After the base statistics update, it
 * adds the repaired size and count to the shared junk/privacy totals. Filesystem watcher events
 * are suppressed for the duration of the base repair.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class JunkRepairService : RepairServiceBase
    {

        public JunkRepairService()
        {
            Name = "Junk";
            ExclusionType = ExclusionType.Junk;
            ScanResultsTableName = "CleanerJunkItems";
            RepairFeature = LicenseFeature.JunkCleaner;
            RepairFullFeature = LicenseFeature.MultifileCleaner;
        }

        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            // Two backends are registered, one under this service's own name ("Junk") and one
            // under "RecycleBin"; Dictionary.Add throws if either key is already present.
            backends.Add(Name, Container.Resolve<ICleanerBackend>(Name));
            backends.Add("RecycleBin", Container.Resolve<ICleanerBackend>("RecycleBin"));
        }

        protected override SpeedupInterface.ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            return new ScannerFileItem(item);
        }

        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            return TableHelper.ToLong(item[JunkCleanerItemsTableColumn.Size.ToString()]);
        }

        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            // Items with the ScannerFlags.Protected bit set in Flags are rejected. For example,
            // Flags 0 passes, while any value that includes the Protected bit yields false.
            return (TableHelper.ToInt(item[JunkCleanerItemsTableColumn.Flags.ToString()]) & (int)ScannerFlags.Protected) == 0;
        }

        protected override void UpdateStatistics()
        {
            base.UpdateStatistics();
            // These are the same statistics keys the privacy service increments, so junk and
            // privacy results add up in one total.
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalJunkPrivacyDataRemoved, RepairedSize);
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalJunkPrivacyIssuesRemoved, RepairedFiles);
        }

        protected override void Repair(RepairStartRepairArgs args)
        {
            try
            {
                // The ignore value is set to 2 before the base repair and reset to 0 in finally,
                // so the reset happens even when the repair throws.
                SetWatcherIgnoreEvent(WatcherType.FilesystemWatcher, 2);
                base.Repair(args);
            }
            finally
            {
                SetWatcherIgnoreEvent(WatcherType.FilesystemWatcher, 0);
            }
        }
    }
}
