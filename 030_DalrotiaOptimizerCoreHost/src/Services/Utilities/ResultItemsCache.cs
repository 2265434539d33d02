/*
 * Keeps a per-category summary table, CleanerItemsCache, built from the cleaner file, registry and
 * database item tables. Rebuild runs one aggregating query, passes each row through ValidateEntry
 * and the stored checked state, then clears the table and bulk-inserts the new rows, optionally
 * carrying over the boot items row. GetAllCategories rebuilds when the table reads back empty, so
 * InvalidateAllEntries leads to a fresh rebuild on the next read. UpdateEntry and AddCustomEntry
 * change or add single rows, and a static flag shared by all callers makes Rebuild return at once
 * while a rebuild is already marked as running.
 */
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Infrastructure.Database;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Common.Tools;


namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    /// <summary>
    /// Cleaner center Result list cache helper
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public static class ResultItemsCache
    {

        /// <summary>
        /// Set for the duration of Rebuild; a call that finds it set returns without reading or
        /// clearing anything.
        /// </summary>
        private static bool _rebuildingCache;
        /// <summary>
        /// Name of the cache table that every method here reads or writes.
        /// </summary>
        private static string _table = "CleanerItemsCache";
        /// <summary>
        /// Item tables that ValidateEntry sums over when it recomputes checked counts and sizes;
        /// the results are added together, so their order does not matter.
        /// </summary>
        private static readonly List<string> Tables = new List<string>(new[] { "CleanerFileItems", "CleanerRegistryItems", "CleanerDatabaseItems" });

        /// <summary>
        /// Adds new custom entry in result items cache
        /// </summary>
        /// <param name="db">database service instance</param>
        /// <param name="category">category name</param>
        /// <param name="subcategory">subcategory name</param>
        /// <param name="isChecked">is item checked</param>
        /// <param name="items">number of items</param>
        /// <param name="size">size of items</param>
        /// <param name="backend">backend</param>
        /// <param name="checkedItems">checked items</param>
        public static void AddCustomEntry(IDatabaseService db, string category, string subcategory, bool isChecked, long items, long size, string backend, long checkedItems = -1)
        {
            // The default of -1 means no checked count was given, so every item counts as checked;
            // for example items 12 gives checkedItems 12.
            if (checkedItems == -1)
                checkedItems = items;

            // CheckedSize and TotalSize both get the same size. DefaultChecked mirrors Checked, and
            // Warning is always empty for custom entries.
            var data = new Dictionary<string, string>
            {
                { CleanerItemsCacheTableColumn.Checked.ToString(), TableHelper.FromBool(isChecked)},
                { CleanerItemsCacheTableColumn.RuleCategory.ToString(), category},
                { CleanerItemsCacheTableColumn.RuleSubcategory.ToString(), subcategory},
                { CleanerItemsCacheTableColumn.CheckedItems.ToString(), checkedItems.ToString()},
                { CleanerItemsCacheTableColumn.CheckedSize.ToString(), size.ToString()},
                { CleanerItemsCacheTableColumn.TotalItems.ToString(), items.ToString()},
                { CleanerItemsCacheTableColumn.TotalSize.ToString(), size.ToString()},
                { CleanerItemsCacheTableColumn.DefaultChecked.ToString(), TableHelper.FromBool(isChecked)},
                { CleanerItemsCacheTableColumn.Warning.ToString(), string.Empty},
                { CleanerItemsCacheTableColumn.Backend.ToString(), backend}
            };

            // Writes the single row built above.
            db.Insert(_table, data);
        }

        /// <summary>
        /// Rebuilds result items cache
        /// </summary>
        /// <param name="db">database service instance</param>
        /// <param name="keepBootItems">keep boot items as checked on scan end</param>
        public static void Rebuild(IDatabaseService db, bool keepBootItems = false)
        {
            // Returns early when a rebuild is in progress or there is no database, leaving the
            // table as it is.
            if (_rebuildingCache || db == null)
                return;

            _rebuildingCache = true;
            // The inner union has four parts per category and subcategory. The first gives total
            // file size, the checked count as the sum of UserChecked flags, and the total count.
            // The second gives checked file size from checked rows only. The registry and database
            // parts add counts with zero size. The outer query sums them. Example: three files of
            // sizes 10, 20 and 30 with only the 20 checked, plus two registry items with one
            // checked, give TotalSize 60, CheckedSize 20, TotalItems 5, CheckedItems 2.
            var query = @"SELECT RuleCategory, RuleSubcategory, SUM(totalFileSize) as TotalSize, SUM(countChecked) as CheckedItems, 
                                SUM(countTotal) as TotalItems, Warning, SUM(checkedFileSize) as CheckedSize, RuleChecked, Backend
                    FROM (
	                    SELECT RuleCategory, RuleSubcategory, SUM(FileSize) as totalFileSize, SUM(UserChecked) as countChecked, 
                                COUNT(RuleCategory) as countTotal, Warning, 0 as checkedFileSize, RuleChecked, Backend
	                    FROM CleanerFileItems
	                    GROUP BY RuleCategory, RuleSubcategory
	                    UNION ALL
	                    SELECT RuleCategory, RuleSubCategory, 0 as totalFileSize, 0 as countChecked, 0 as countTotal, 
                                Warning, SUM(FileSize) as checkedFileSize, RuleChecked, Backend
	                    FROM CleanerFileItems
	                    WHERE UserChecked == 1
	                    GROUP BY RuleCategory, RuleSubcategory	
	                    UNION ALL
	
	                    SELECT RuleCategory, RuleSubCategory, 0 as totalFileSize, SUM(UserChecked) as countChecked,
                                COUNT(RuleCategory) as countTotal, Warning, 0 as checkedFileSize, RuleChecked, Backend
	                    FROM CleanerRegistryItems
	                    GROUP BY RuleCategory, RuleSubcategory	
	                    UNION ALL
	
	                    SELECT RuleCategory, RuleSubCategory, 0 as totalFileSize, SUM(UserChecked) as countChecked, 
                                COUNT(RuleCategory) as countTotal, Warning, 0 as checkedFileSize, RuleChecked, Backend
	                    FROM CleanerDatabaseItems
	                    GROUP BY RuleCategory, RuleSubcategory
                    ) 
                    GROUP BY RuleCategory, RuleSubcategory";

            // The query takes no parameters, so the parameter list is empty.
            var categories = db.CustomSelect(query, new List<string>());
            if (categories == null)
            {
                Log.Error(LogModule.CleanerCenter, $"ResultItemsCache-{System.Reflection.MethodBase.GetCurrentMethod().Name}" +
                                                 "Could not get categories from db");
                // Resets the flag so later rebuilds can run; the table has not been cleared yet,
                // so its old rows stay.
                _rebuildingCache = false;
                return;
            }

            var bulk = new List<Dictionary<string, string>>();
            for (var i = 0; i < categories.Count; i++)
            {
                // ValidateEntry recomputes only when the checked values are negative. Its
                // write-back goes to the old table, which is cleared below, so only the returned
                // values reach the new rows.
                var item = ValidateEntry(db, categories[i]);
                // The stored checked state is keyed by category and subcategory joined with no
                // separator, for example "A" and "B" give "AB".
                var isChecked = CleanerCheckedStore.IsCategoryChecked(item[CleanerItemsCacheTableColumn.RuleCategory.ToString()] + item[CleanerItemsCacheTableColumn.RuleSubcategory.ToString()], db);
                // Checked comes from the stored user state, while DefaultChecked comes from the
                // rule's RuleChecked column.
                bulk.Add(new Dictionary<string, string>
                {
                    {CleanerItemsCacheTableColumn.Checked.ToString(), TableHelper.FromBool(isChecked)},
                    {CleanerItemsCacheTableColumn.RuleCategory.ToString(), item[CleanerItemsCacheTableColumn.RuleCategory.ToString()]},
                    {CleanerItemsCacheTableColumn.RuleSubcategory.ToString(), item[CleanerItemsCacheTableColumn.RuleSubcategory.ToString()]},
                    {CleanerItemsCacheTableColumn.CheckedItems.ToString(), item[CleanerItemsCacheTableColumn.CheckedItems.ToString()]},
                    {CleanerItemsCacheTableColumn.CheckedSize.ToString(), item[CleanerItemsCacheTableColumn.CheckedSize.ToString()]},
                    {CleanerItemsCacheTableColumn.TotalItems.ToString(), item[CleanerItemsCacheTableColumn.TotalItems.ToString()]},
                    {CleanerItemsCacheTableColumn.TotalSize.ToString(), item[CleanerItemsCacheTableColumn.TotalSize.ToString()]},
                    {CleanerItemsCacheTableColumn.DefaultChecked.ToString(), item["RuleChecked"]},
                    {CleanerItemsCacheTableColumn.Warning.ToString(), item[CleanerItemsCacheTableColumn.Warning.ToString()]},
                    {CleanerItemsCacheTableColumn.Backend.ToString(), item[CleanerItemsCacheTableColumn.Backend.ToString()]}
                });
            }

            // The boot items row does not come from the query, so it is read before the clear or
            // it would be lost.
            var bootEntries = db.Select(_table, new Dictionary<string, string>
            {
                {CleanerItemsCacheTableColumn.RuleCategory.ToString(), "STR_CAT_BOOT_ITEMS"},
                {CleanerItemsCacheTableColumn.RuleSubcategory.ToString(), "STR_CAT_BOOT_ITEMS"}
            });

            db.Clear(_table);
            // Re-adds the boot items row only when asked, using the first matching row's item
            // counts, size 0, checked true and backend "Startup".
            if (keepBootItems && bootEntries != null && bootEntries.Any())
                AddCustomEntry(db, "STR_CAT_BOOT_ITEMS", "STR_CAT_BOOT_ITEMS", true, bootEntries[0][CleanerItemsCacheTableColumn.TotalItems.ToString()].ToLong(), 0L,
                    "Startup", bootEntries[0][CleanerItemsCacheTableColumn.CheckedItems.ToString()].ToLong());
            // ReSharper disable once PossibleInvalidOperationException
            if (bulk.Any() && !db.BulkInsert(_table, bulk))
            {
                // A failed bulk insert is only logged; the table stays cleared apart from any boot
                // items row.
                Log.Error(LogModule.CleanerCenter, $"ResultItemsCache-{System.Reflection.MethodBase.GetCurrentMethod().Name} Could not save items in cache table");
            }
            // Cleared on both the success path and the insert-failure path.
            _rebuildingCache = false;
        }

        /// <summary>
        /// If result cache values are invalidated they are recalculated here
        /// </summary>
        /// <param name="db">database service instance</param>
        /// <param name="entry">cache entry</param>
        /// <returns></returns>
        public static DatabaseBackendExecuteResultItem ValidateEntry(IDatabaseService db, DatabaseBackendExecuteResultItem entry)
        {
            // A negative checked count or checked size marks the entry as invalidated, and either
            // one causes both values to be recomputed.
            if (entry[CleanerItemsCacheTableColumn.CheckedItems.ToString()].ToLong() < 0 || entry[CleanerItemsCacheTableColumn.CheckedSize.ToString()].ToLong() < 0)
            {
                var data = new Dictionary<string, string>
                {
	                {"RuleCategory", entry[CleanerItemsCacheTableColumn.RuleCategory.ToString()]},
	                {"RuleSubcategory", entry[CleanerItemsCacheTableColumn.RuleSubcategory.ToString()]},
	                {"UserChecked", "1"}
                };

                // Running totals across the three item tables.
                var items = 0L;
                var size = 0L;

                foreach (var table in Tables)
                {
                    // Counts the checked rows of this category and subcategory and adds their
                    // FileSize values.
                    items += db.SelectCount(table, data);
                    size += db.SelectSum(table, "FileSize", data);
                }

                // Changes the passed entry itself and also returns it.
                entry[CleanerItemsCacheTableColumn.CheckedItems.ToString()] = items.ToString();
                entry[CleanerItemsCacheTableColumn.CheckedSize.ToString()] = size.ToString();

                // Writes the recomputed values back to the matching cache row.
                UpdateEntry(db, entry[CleanerItemsCacheTableColumn.RuleCategory.ToString()], entry[CleanerItemsCacheTableColumn.RuleSubcategory.ToString()], new Dictionary<string, string>
                {
                    {CleanerItemsCacheTableColumn.CheckedItems.ToString(), items.ToString()},
                    {CleanerItemsCacheTableColumn.CheckedSize.ToString(), size.ToString()}
                });
            }

            return entry;
        }

        /// <summary>
        /// Get all categories from cache table
        /// </summary>
        /// <param name="db">database service instance</param>
        /// <param name="where">where data conditions</param>
        /// <returns>cache table entries</returns>
        public static DatabaseBackendExecuteResults GetAllCategories(IDatabaseService db, Dictionary<string, string> where = null)
        {
            // A null database gives an empty result and no rebuild.
            if (db == null)
                return new DatabaseBackendExecuteResults();

            where = where == null ? new Dictionary<string, string>() : where;
            var categories = db.Select(_table, where);

            // A null or empty result triggers one rebuild and one re-read. If a rebuild is already
            // marked as running, Rebuild returns at once and the re-read may still be empty.
            if (categories == null || categories.Count == 0)
            {
                Rebuild(db);
                categories = db.Select(_table, where);
            }

            return categories;
        }


        /// <summary>
        /// Update entry in cache table by category and subcategory
        /// </summary>
        /// <param name="databaseService">database service instance</param>
        /// <param name="category">category name</param>
        /// <param name="subcategory">subcategory name</param>
        /// <param name="data">data which should be updated</param>
        public static void UpdateEntry(IDatabaseService databaseService, string category, string subcategory, Dictionary<string, string> data)
        {
            // Matches on both category and subcategory, so only that single pair is updated.
            databaseService.Update(_table, data, new Dictionary<string, string>
            {
                {"RuleCategory", category},
                {"RuleSubcategory", subcategory}
            });
        }
        /// <summary>
        /// Updates entry in cache table by category
        /// </summary>
        /// <param name="databaseService">database service instance</param>
        /// <param name="category">category name</param>
        /// <param name="data">data which should be updated</param>
        public static void UpdateEntry(IDatabaseService databaseService, string category, Dictionary<string, string> data)
        {
            // Matches on category only, so every subcategory row of that category is updated.
            databaseService.Update(_table, data, new Dictionary<string, string>
            {
                {"RuleCategory", category}
            });
        }

        /// <summary>
        /// Invalidates all entries in cache
        /// </summary>
        /// <param name="databaseService">database service instance</param>
        public static void InvalidateAllEntries(IDatabaseService databaseService)
        {
            // Clearing the table means the next GetAllCategories call finds it empty and rebuilds
            // it.
            databaseService.Clear(_table);
        }
        /// <summary>
        /// Get a category entry from cache
        /// </summary>
        /// <param name="databaseService">database service instance</param>
        /// <param name="category">category name</param>
        /// <param name="subcategory">subcategory name</param>
        /// <returns></returns>
        public static DatabaseBackendExecuteResultItem GetEntry(IDatabaseService databaseService, string category, string subcategory)
        {
            var result = databaseService.Select(_table, new Dictionary<string, string>
            {
                {"RuleCategory", category},
                {"RuleSubcategory", subcategory}
            });

            // Returns null when no row matches.
            if (!result.Any())
                return null;

            // If several rows match, only the first is returned.
            return result.First();
        }
    }
}
