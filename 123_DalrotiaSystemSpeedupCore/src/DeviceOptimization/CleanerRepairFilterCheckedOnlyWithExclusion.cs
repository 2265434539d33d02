/*
 * Gathers checked scan rows per category and subcategory pair in the same way as
 * CleanerRepairFilterCheckedOnly, except that a category equal to the exclusion given at
 * construction is skipped. It derives from CleanerRepairFilter directly, so it has its own
 * GetWhereStatement, and overrides in the checked-only subclasses do not change it.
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
    /// <summary>
    /// Same as CleanerRepairFilterCheckedOnly, but the specified exclusion
    /// is not taken into account.
    /// </summary>
    public class CleanerRepairFilterCheckedOnlyWithExclusion : CleanerRepairFilter, ICleanerRepairFilter
    {
        /// <summary>
        /// Category name to skip; a null or empty value disables the skip.
        /// </summary>
        readonly string _exclusion;

        public CleanerRepairFilterCheckedOnlyWithExclusion(IUnityContainer container, string exclusion)
            : base(container)
        {
            _exclusion = exclusion;
        }

        /// <summary>
        /// Conditions are category, subcategory and UserChecked equal to 1; the method is virtual
        /// so subclasses can replace them.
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
            // An item content with no mapped table yields an empty result and leaves the totals
            // untouched.
            if (!TableHelper.ScanResultsTable.ContainsKey(itemContent))
            {
                return new DatabaseBackendExecuteResults();
            }

            var itemsToReturn = new DatabaseBackendExecuteResults();
            // get all different RuleCategories
            DatabaseBackendExecuteResults categories = _databaseService.SelectDistinct(TableHelper.ScanResultsTable[itemContent], "RuleCategory", new Dictionary<string, string>());
            foreach (DatabaseBackendExecuteResultItem category in categories)
            {
                // This is an exact, case-sensitive match on the RuleCategory value. An excluded
                // category costs no subcategory query and adds nothing to files or size.
                if (!string.IsNullOrEmpty(_exclusion) && category["RuleCategory"].Equals(_exclusion))
                {
                    continue;
                }

                DatabaseBackendExecuteResults subCategories = _databaseService.SelectDistinct(TableHelper.ScanResultsTable[itemContent], "RuleSubcategory", new Dictionary<string, string>
                {
                    { "RuleCategory", category["RuleCategory"] }
                });

                foreach (DatabaseBackendExecuteResultItem subCategory in subCategories)
                {
                    // The checked state is keyed by the category and subcategory names
                    // concatenated with no separator.
                    if (CleanerCheckedStore.IsCategoryChecked(category["RuleCategory"] + subCategory["RuleSubcategory"], _databaseService))
                    {
                        DatabaseBackendExecuteResultItem where = GetWhereStatement(category, subCategory);

                        // Each pair is capped at limit on its own, and its count and size are
                        // added even if this pushes the combined list past limit.
                        DatabaseBackendExecuteResults itemsCounted = _databaseService.SelectRange(TableHelper.ScanResultsTable[itemContent], where, "Id", "Asc", limit);
                        files += itemsCounted.Count;
                        size += itemsCounted.Sum(item => GetFileSize(item));

                        itemsToReturn.AddRange(itemsCounted);
                        // The early return fires only after the total exceeds limit. With limit
                        // 50, pairs of 30 and then 30 return 60 rows.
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
