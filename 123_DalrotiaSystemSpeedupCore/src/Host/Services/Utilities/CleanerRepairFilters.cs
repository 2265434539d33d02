/*
 * Filters that pick which scan result rows a cleaner repairs, reading its results table through
 * the cleaner's database service. The checked-only filter walks every distinct category and
 * subcategory and keeps only pairs the CleanerCheckedStore reports as checked. For each such pair
 * it fetches rows ordered by Id, adding their count and FileSize sum to the caller's totals.
 * Subclasses change only the row conditions: some override GetWhereStatement to add SafeRule or
 * RuleChecked, others add them through CustomWhereStatements on CleanerRepairFilterAll.
 */
using System.Linq;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Core.Host.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public interface ICleanerRepairFilter
    {
        /// <summary>
        /// files and size are passed by ref and increased, not reset, so the caller must start them
        /// at the values it wants to add to.
        /// </summary>
        DatabaseBackendExecuteResults GetItems(Dalrotia.SystemSpeedup.Core.DeviceOptimization.Cleaner.CleanerBase repairService, int limit, ref long files, ref long size);
    }

    public class CleanerRepairFilterCheckedOnly : ICleanerRepairFilter
    {
        /// <summary>
        /// Builds the base conditions for one pair: the matching category and subcategory plus
        /// Checked = 1; subclasses replace this to add more conditions.
        /// </summary>
        protected virtual DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            DatabaseBackendExecuteResultItem where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("Checked", "1");
            return where;
        }

        public DatabaseBackendExecuteResults GetItems(Dalrotia.SystemSpeedup.Core.DeviceOptimization.Cleaner.CleanerBase repairService, int limit, ref long files, ref long size)
        {
            // The setting is compared with 1, and its default "0" leaves the age filter off.
            var skipFilterEnabled = ServiceHelper.ReadSetting(repairService.SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1;
            var skipFilter = ServiceHelper.ReadSetting(repairService.SettingsService, "Scanner", "SkipCreatedWithin", "30");

            DatabaseBackendExecuteResults result = new DatabaseBackendExecuteResults();
            DatabaseBackendExecuteResults categories = repairService.DatabaseService.SelectDistinct(repairService.ScanResultsTableName, "RuleCategory", new Dictionary<string, string>());
            foreach (DatabaseBackendExecuteResultItem category in categories)
            {
                DatabaseBackendExecuteResults subCategories = repairService.DatabaseService.SelectDistinct(repairService.ScanResultsTableName, "RuleSubcategory", new Dictionary<string, string>() { { "RuleCategory", category["RuleCategory"] } });
                foreach (DatabaseBackendExecuteResultItem subCategory in subCategories)
                {
                    // The store is asked with the category and subcategory strings joined
                    // directly, for example "A" + "B" gives "AB".
                    bool categoryChecked = CleanerCheckedStore.IsCategoryChecked(repairService.CleanerName.ToString(), category["RuleCategory"] + subCategory["RuleSubcategory"], repairService.DatabaseService);
                    if (categoryChecked)
                    {
                        var where = GetWhereStatement(category, subCategory);
                        if (skipFilterEnabled)
                        {
                            where.Add("ModifiedTime", "!<DATE('now','-" + skipFilter + " days')");
                        }
                        DatabaseBackendExecuteResults scanResultRange = repairService.DatabaseService.SelectRange(repairService.ScanResultsTableName,
                                                                        where, "Id", "Asc", limit, -1);
                        files += scanResultRange.Count;
                        // Size always sums the FileSize column of each row.
                        size += scanResultRange.Sum(item => TableHelper.ToLong(item["FileSize"]));
                        result.AddRange(scanResultRange);
                        // The check runs after adding, so the result can exceed limit: with limit
                        // 100, batches of 80 and 60 return 140 rows.
                        if (result.Count > limit)
                            return result;
                    }
                }
            }
            return result;
        }
    }

    public class CleanerRepairFilterCheckedSaveOnly : CleanerRepairFilterCheckedOnly
    {
        /// <summary>
        /// Same as the base conditions, plus SafeRule = 1.
        /// </summary>
        protected override DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            DatabaseBackendExecuteResultItem where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("Checked", "1");
            where.Add("SafeRule", "1");
            return where;
        }
    }

    public class CleanerRepairFilterAllSave : CleanerRepairFilterAll
    {
        /// <summary>
        /// Adds a SafeRule = 1 condition through the CustomWhereStatements hook.
        /// </summary>
        protected override void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
            where.Add("SafeRule", "1");
        }
    }

    public class CleanerRepairFilterDefaultCheckedOnly : CleanerRepairFilterCheckedOnly
    {
        /// <summary>
        /// Same as the base conditions, plus RuleChecked = 1.
        /// </summary>
        protected override DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            DatabaseBackendExecuteResultItem where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("Checked", "1");
            where.Add("RuleChecked", "1");
            return where;
        }
    }

    public class CleanerRepairFilterAllDefault : CleanerRepairFilterAll
    {
        /// <summary>
        /// Adds a RuleChecked = 1 condition through the CustomWhereStatements hook.
        /// </summary>
        protected override void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
            where.Add("RuleChecked", "1");
        }
    }
}
