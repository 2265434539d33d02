/*
 * Selects the stored scan results to repair and adds their count and total FileSize to the
 * caller's running totals. If the scanner setting for it is enabled, only rows whose ModifiedTime
 * is earlier than the configured number of days ago are included. Subclasses can add more
 * conditions by overriding CustomWhereStatements, which runs after the age filter is added and
 * before the query runs.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class CleanerRepairFilterAll : ICleanerRepairFilter
    {
        protected virtual void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        { }

        public DatabaseBackendExecuteResults GetItems(RepairServiceBase repairService, ref long files, ref long size)
        {
            bool skip_created_within_enabled = ServiceHelper.ReadSetting(repairService.SettingsService, SettingsSections.Scanner, ScannerKeys.SkipCreatedWithinEnabled, Defaults.SkipCreatedWithinEnabled) == 1;

            int skip_created_with = ServiceHelper.ReadSetting(repairService.SettingsService, SettingsSections.Scanner, ScannerKeys.SkipCreatedWithin, Defaults.SkipCreatedWithin);

            var where = new DatabaseBackendExecuteResultItem();
            // The day count goes into the condition text, so a setting of 7 gives
            // "?<DATE('now','-7 days')" for ModifiedTime.
            if (skip_created_within_enabled)
            {
                where.Add("ModifiedTime", "?<DATE('now','-" + skip_created_with + " days')");
            }

            // The same where item drives both the row select and the FileSize sum, so the count
            // and the size cover the same rows.
            CustomWhereStatements(where);

            var results = repairService.DatabaseService.Select(repairService.ScanResultsTableName, where);

            // The counters are added to, not reset, so a caller can total them over several calls.
            files += results.Count;
            size += repairService.DatabaseService.SelectSum(repairService.ScanResultsTableName, "FileSize", where);

            return results;
        }
    }
}
