/*
 * Collects the scan results to clean for each category and subcategory marked checked, and adds
 * their row count and total FileSize to the caller's running totals. GetItems reads the distinct
 * categories, then the distinct subcategories of each. It skips pairs that CleanerCheckedStore
 * reports unchecked and selects rows matching the condition from GetWhereStatement, which
 * subclasses extend with extra columns.
 */
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class CleanerRepairFilterCheckedOnly : ICleanerRepairFilter
    {
        /// <summary>
        /// Base condition: matching category and subcategory with Checked equal to "1"; overrides
        /// call this and add to the returned item.
        /// </summary>
        protected virtual DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            var where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("Checked", "1");

            return where;
        }

        /// <summary>
        /// files and size are added to, not reset, so any values the caller passes in carry over
        /// into the totals.
        /// </summary>
        public DatabaseBackendExecuteResults GetItems(RepairServiceBase repairService, ref long files,
            ref long size)
        {
            bool skipCreatedEnabled = ServiceHelper.ReadSetting(repairService.SettingsService,
                Core.Services.Interface.SettingsSections.Scanner, Core.Services.Interface.ScannerKeys.SkipCreatedWithinEnabled,
                Core.Services.Interface.Defaults.SkipCreatedWithinEnabled) == 1;
            var skipCreatedDays = ServiceHelper.ReadSetting(repairService.SettingsService,
                Core.Services.Interface.SettingsSections.Scanner, Core.Services.Interface.ScannerKeys.SkipCreatedWithin,
                Core.Services.Interface.Defaults.SkipCreatedWithin);

            var result = new DatabaseBackendExecuteResults();
            var categories = repairService.DatabaseService.SelectDistinct(repairService.ScanResultsTableName, "RuleCategory", new DatabaseBackendExecuteResultItem());
            foreach (DatabaseBackendExecuteResultItem category in categories)
            {
                var subCategories = repairService.DatabaseService.SelectDistinct(repairService.ScanResultsTableName, "RuleSubcategory",
                    new DatabaseBackendExecuteResultItem
                    {
                        {"RuleCategory", category["RuleCategory"]}
                    });

                foreach (DatabaseBackendExecuteResultItem subCategory in subCategories)
                {
                    // The checked-state key is the category text and subcategory text joined
                    // without a separator.
                    bool isCategoryChecked =
                        CleanerCheckedStore.IsCategoryChecked(
                            category["RuleCategory"] + subCategory["RuleSubcategory"], repairService.DatabaseService);

                    if (!isCategoryChecked)
                        continue;

                    DatabaseBackendExecuteResultItem where = GetWhereStatement(category, subCategory);

                    // Example: with SkipCreatedWithin set to 7, the value added for ModifiedTime
                    // is ?<DATE('now','-7 days').
                    if (skipCreatedEnabled)
                    {
                        where.Add("ModifiedTime", $"?<DATE('now','-{skipCreatedDays} days')");
                    }

                    // The count and the FileSize sum use the same condition as the selected rows,
                    // so the totals describe exactly the returned records.
                    var records = repairService.DatabaseService.Select(repairService.ScanResultsTableName, where);

                    files += records.Count;
                    size += repairService.DatabaseService.SelectSum(repairService.ScanResultsTableName, "FileSize", where);

                    result.AddRange(records);
                }
            }

            return result;
        }
    }
}
