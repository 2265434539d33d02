/*
 * Gathers scan rows for one item content by walking each distinct RuleCategory and, within it,
 * each distinct RuleSubcategory. Only pairs that CleanerCheckedStore reports as checked are
 * queried, using conditions from GetWhereStatement, which subclasses override. Each query's row
 * count and summed size go into the caller's totals, and its rows go into one combined list.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    public class CleanerRepairFilterCheckedOnly : CleanerRepairFilter, ICleanerRepairFilter
    {
        public CleanerRepairFilterCheckedOnly(IUnityContainer container)
            : base(container)
        {
        }

        /// <summary>
        /// Matches rows of this category and subcategory that have UserChecked set to 1.
        /// </summary>
        protected virtual DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            var where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("UserChecked", "1");
            return where;
        }

        public DatabaseBackendExecuteResults GetItems(CleanerItemContent itemContent, int limit, ref long files, ref long size)
        {
            // An item content with no mapped table yields an empty result and leaves files and
            // size untouched.
            if (!TableHelper.ScanResultsTable.ContainsKey(itemContent))
            {
                return new DatabaseBackendExecuteResults();
            }

            var itemsToReturn = new DatabaseBackendExecuteResults();
            // get all different RuleCategories
            DatabaseBackendExecuteResults categories = _databaseService.SelectDistinct(TableHelper.ScanResultsTable[itemContent], "RuleCategory", new Dictionary<string, string>());
            foreach (DatabaseBackendExecuteResultItem category in categories)
            {
                DatabaseBackendExecuteResults subCategories = _databaseService.SelectDistinct(TableHelper.ScanResultsTable[itemContent], "RuleSubcategory", new Dictionary<string, string>
                {
                    { "RuleCategory", category["RuleCategory"] }
                });

                foreach (DatabaseBackendExecuteResultItem subCategory in subCategories)
                {
                    // The checked state is keyed by the category and subcategory names joined with
                    // no separator.
                    if (CleanerCheckedStore.IsCategoryChecked(category["RuleCategory"] + subCategory["RuleSubcategory"], _databaseService))
                    {
                        DatabaseBackendExecuteResultItem where = GetWhereStatement(category, subCategory);

                        // Each pair is capped at limit on its own, so the combined list can hold
                        // more than limit rows.
                        DatabaseBackendExecuteResults itemsCounted = _databaseService.SelectRange(TableHelper.ScanResultsTable[itemContent], where, "Id", "Asc", limit);
                        files += itemsCounted.Count;
                        size += itemsCounted.Sum(item => GetFileSize(item));

                        itemsToReturn.AddRange(itemsCounted);
                        // The loop stops only once the total exceeds limit. For example, with
                        // limit 100, pairs returning 60 and then 60 give 120 rows before the
                        // return, and files grows by 120.
                        if (itemsToReturn.Count > limit)
                        {
                            return itemsToReturn;
                        }
                    }
                }
            }

            return itemsToReturn;
        }
    }
}
