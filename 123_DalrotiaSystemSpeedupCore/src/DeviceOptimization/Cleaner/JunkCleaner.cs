/*
 * Sets up the junk-file cleaner on the shared cleaner base by giving it its own name, scan results
 * table and license feature. It also fills the per-item hooks that turn result rows into file
 * items, read their byte size, mark them actionable and choose which rows to prepare. Two backends
 * are registered: the junk backend and a recycle bin backend. After a repair, the base statistics
 * run first and then the junk totals and the customer value are raised.
 */
#region Using Directives
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Host.Services;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Common.Library;
#endregion

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Cleaner
{
    public class JunkCleaner : CleanerBase
    {
        public JunkCleaner()
        {
            CleanerName = CleanerName.Junk;
            ScanResultsTableName = "CleanerJunkItems";
            RepairFeature = LicenseFeature.MainJunkCleaner;
        }

        #region Overriden CleanerBase methods
        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            // Both backends are resolved from the Unity container by name, and Dictionary.Add
            // throws if a key is already present, so the dictionary passed in must not hold either
            // key yet.
            backends.Add(CleanerName.ToString(), this.Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
            backends.Add("RecycleBin", this.Container.Resolve<ICleanerBackend>("RecycleBin"));
        }

        protected override ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            return new ScannerFileItem(item);
        }

        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            return TableHelper.ToLong(item[JunkCleanerItemsTableColumn.JunkFileBytes.ToString()]);
        }

        protected override void AdjustItem(DatabaseBackendExecuteResultItem item)
        {
            // Content is overwritten with the numeric text of the Actionable value before the base
            // adjustment runs, so every junk row reaches the base as actionable.
            item["Content"] = ((uint)JunkCleanerContent.Actionable).ToString();
            base.AdjustItem(item);
        }

        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            // Rows whose RuleFlags carry the RegistryCacheItem bit are rejected: if the bit is
            // set, the AND is nonzero and the method returns false.
            return (TableHelper.ToInt(item[JunkCleanerItemsTableColumn.RuleFlags.ToString()]) & (int)RuleType.RegistryCacheItem) == 0;
        }

        protected override void UpdateStatistics()
        {
            base.UpdateStatistics();
            //update statistics
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalJunkPrivacyDataRemoved, RepairedSize);
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalJunkPrivacyIssuesRemoved, RepairedFiles);
            //update lifetime customer value
            DbAccessHelper.IncrementLongValue(DatabaseService, "CustomerValue", CustomerValue.JunkRemoved.ToString(), RepairedSize);
        }

        #endregion
    }
}
