/*
 * Sets up the shared repair base for privacy items, in the same way as the junk service but with
 * its own results table, license features and item wrapper. Only the backend named after the
 * service is registered. The item filter also accepts rows already marked deleted. Repaired size
 * and count go into the same junk/privacy statistics keys. Both filesystem and registry watcher
 * events are suppressed while the base repair runs.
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
    public class PrivacyRepairService : RepairServiceBase
    {
        public PrivacyRepairService()
        {
            Name = "Privacy";
            ExclusionType = ExclusionType.Junk;
            ScanResultsTableName = "CleanerPrivacyItems";
            RepairFeature = LicenseFeature.SelectivePrivacy;
            RepairFullFeature = LicenseFeature.MultifilePrivacy;
        }

        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            // Unlike the junk service, no RecycleBin backend is added here.
            backends.Add(Name, Container.Resolve<ICleanerBackend>(Name));
        }

        protected override SpeedupInterface.ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            return new ScanPrivacyItem(item);
        }

        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            return TableHelper.ToLong(item[PrivacyCleanerItemsTableColumn.Size.ToString()]);
        }

        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            // A row passes if Deleted is non-zero, whatever its flags; otherwise it passes only
            // without the Protected bit. For example, Deleted 1 with Protected set gives true,
            // Deleted 0 with Protected set gives false, and Deleted 0 with Flags 0 gives true.
            return TableHelper.ToInt(item[PrivacyCleanerItemsTableColumn.Deleted.ToString()]) != 0 || (TableHelper.ToInt(item[PrivacyCleanerItemsTableColumn.Flags.ToString()]) & (int)ScannerFlags.Protected) == 0;
        }

        protected override void UpdateStatistics()
        {
            base.UpdateStatistics();
            // The keys are shared with the junk service, so both add into one running total.
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalJunkPrivacyDataRemoved, RepairedSize);
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalJunkPrivacyIssuesRemoved, RepairedFiles);
        }

        protected override void Repair(RepairStartRepairArgs args)
        {
            try
            {
                // Both watchers get the ignore value 2 before the repair, and the finally block
                // resets both to 0 even if the repair throws.
                SetWatcherIgnoreEvent(WatcherType.FilesystemWatcher, 2);
                SetWatcherIgnoreEvent(WatcherType.RegistryWatcher, 2);
                base.Repair(args);
            }
            finally
            {
                SetWatcherIgnoreEvent(WatcherType.FilesystemWatcher, 0);
                SetWatcherIgnoreEvent(WatcherType.RegistryWatcher, 0);
            }
        }
    }
}
