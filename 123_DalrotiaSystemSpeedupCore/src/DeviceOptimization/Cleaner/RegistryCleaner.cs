/*
 * Sets up the registry cleaner on the shared cleaner base with its own name, results table,
 * license feature and a backup file name, and registers one backend under the cleaner's name. Rows
 * become registry items, always report size zero, are all accepted for preparation and are marked
 * actionable. After a repair only the count of solved registry issues is added.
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
    /// Registry cleaner class
    /// </summary>
    public class RegistryCleaner : CleanerBase
    {
        public RegistryCleaner()
        {
            this.CleanerName = CleanerName.Registry;
            // Among the cleaners shown, only this one sets a BackupFilename.
            this.BackupFilename = "RegistryCleaner.reg";
            this.ScanResultsTableName = "CleanerRegistryItems";
            this.RepairFeature = LicenseFeature.MainRegistryCleaner;
        }

        #region Overriden from CleanerBase

        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            backends.Add(CleanerName.ToString(), this.Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
        }

        protected override ICleanerItem OnCreateICleanerItem(DatabaseBackendExecuteResultItem item)
        {
            return new ScannerRegistryItem(item);
        }

        protected override long OnGetItemSize(DatabaseBackendExecuteResultItem item)
        {
            // Registry entries carry no byte size, so every item reports 0 and contributes nothing
            // to size totals.
            return 0;
        }

        protected override void AdjustItem(DatabaseBackendExecuteResultItem item)
        {
            // Content is set to the numeric text of the Actionable value before the base
            // adjustment runs.
            item["Content"] = ((uint)RegistryCleanerContent.Actionable).ToString();
            base.AdjustItem(item);
        }

        protected override bool OnPrepareItem(DatabaseBackendExecuteResultItem item)
        {
            // No row is filtered out before preparation, unlike the junk and privacy cleaners.
            return true;
        }

        protected override void UpdateStatistics()
        {
            base.UpdateStatistics();

            //update statistics
            DbAccessHelper.IncrementLongValue(DatabaseService, "CleanerStatistics", StatisticsServiceKey.TotalRegistryIssuesSolved, RepairedFiles);
        }
        #endregion
    }
}
