/*
 * Sets up the privacy cleaner on the shared cleaner base with its own name, scan results table and
 * license feature, plus a single backend resolved by the cleaner's name. Result rows become
 * privacy items sized from their PrivacyFileBytes column. Registry cache rows are let through to
 * preparation only when they are marked for shredding. After a repair it adds to the same
 * junk/privacy totals as the junk cleaner but counts customer value in items.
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
    /// <summary>
    /// Privacy cleaner class
    /// </summary>
    public class PrivacyCleaner : CleanerBase
    {
        public PrivacyCleaner()
        {
            this.CleanerName = CleanerName.Privacy;
            this.ScanResultsTableName = "CleanerPrivacyItems";
            this.RepairFeature = LicenseFeature.MainPrivacyCleaner;
        }

        #region Overriden from CleanerBase

        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            // Only one backend is registered, and Dictionary.Add throws if that key is already in
            // the dictionary.
            backends.Add(CleanerName.ToString(), this.Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
        }

        protected override ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            return new ScanPrivacyItem(item);
        }

        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            return TableHelper.ToLong(item[PrivacyCleanerItemsTableColumn.PrivacyFileBytes.ToString()]);
        }

        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            // A row is prepared if UseShredder is nonzero, or if RuleFlags lacks the
            // RegistryCacheItem bit; for example, UseShredder 0 with that bit set gives false ||
            // false, so the row is skipped.
            return (TableHelper.ToInt(item[PrivacyCleanerItemsTableColumn.UseShredder.ToString()]) != 0) ||
                   ((TableHelper.ToInt(item[PrivacyCleanerItemsTableColumn.RuleFlags.ToString()]) & (int)RuleType.RegistryCacheItem) == 0);
        }

        protected override void UpdateStatistics()
        {
            base.UpdateStatistics();

            //update statistics
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalJunkPrivacyDataRemoved, RepairedSize);
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalJunkPrivacyIssuesRemoved, RepairedFiles);
            //update lifetime customer value
            DbAccessHelper.IncrementLongValue(DatabaseService, "CustomerValue", CustomerValue.PrivacyIssuesRemoved.ToString(), RepairedFiles);
        }
        #endregion
    }
}
