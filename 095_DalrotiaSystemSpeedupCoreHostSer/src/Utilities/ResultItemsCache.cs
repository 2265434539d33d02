/*
 * Keeps a summary table with one row per rule category and subcategory, holding how many cleaner
 * items and bytes were found and how many are user-checked. Rebuild builds it from the three item
 * tables with one SQL query. It repairs negative checked counts through ValidateEntry and takes
 * each row's Checked flag from CleanerCheckedStore, then clears the table and bulk-inserts the new
 * rows, carrying boot items across the clear separately. GetAllCategories triggers a Rebuild when
 * it finds the table empty. UpdateEntry, GetEntry and InvalidateAllEntries work on rows directly.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
  public static class ResultItemsCache
  {
    #region Constants and Fields

    /// <summary>
    /// Name of the summary table that every method here reads and writes.
    /// </summary>
    private static string _table = "CleanerItemsCache";

    /// <summary>
    /// The item tables ValidateEntry recounts from; Rebuild's query names the same three tables in
    /// its own text.
    /// </summary>
    private static readonly List<string> Tables = new List<string> {"CleanerFileItems", "CleanerRegistryItems", "CleanerDatabaseItems"};

    #endregion

    /// <summary>
    /// Set for the length of Rebuild, so an overlapping call returns at once instead of clearing
    /// the table a second time; it is reset on both the failed-query path and the normal end.
    /// </summary>
    private static bool _rebuildingCache;

    #region Methods

    /// <summary>
    /// Inserts one cache row. Checked size is always set to the full size, and both Checked and
    /// DefaultChecked take isChecked.
    /// </summary>
    public static void AddCustomEntry(IDatabaseService db, string category, string subcategory, bool isChecked, long items, long size, string backend, long checkedItems = -1)
    {
      // -1 means the argument was not given and every item counts as checked, so
      // AddCustomEntry(db, "A", "B", true, 5, 100, "X") stores CheckedItems 5, TotalItems 5 and
      // 100 in both size columns.
      if (checkedItems == -1)
        checkedItems = items;
      // All values are stored as strings, with booleans converted through TableHelper.FromBool;
      // custom entries get an empty Warning.
      var data = new Dictionary<string, string>
             {
               {CleanerItemsCacheTableColumn.Checked.ToString(), TableHelper.FromBool(isChecked)},
               {CleanerItemsCacheTableColumn.RuleCategory.ToString(), category},
               {CleanerItemsCacheTableColumn.RuleSubcategory.ToString(), subcategory},
               {CleanerItemsCacheTableColumn.CheckedItems.ToString(), checkedItems.ToString()},
               {CleanerItemsCacheTableColumn.CheckedSize.ToString(), size.ToString()},
               {CleanerItemsCacheTableColumn.TotalItems.ToString(), items.ToString()},
               {CleanerItemsCacheTableColumn.TotalSize.ToString(), size.ToString()},
               {CleanerItemsCacheTableColumn.DefaultChecked.ToString(), TableHelper.FromBool(isChecked)},
               {CleanerItemsCacheTableColumn.Warning.ToString(), string.Empty},
               {CleanerItemsCacheTableColumn.Backend.ToString(), backend}
             };

      db.Insert(_table, data);
    }

    public static void UpdateBootItemsCategory(IDatabaseService db, long items, long checkedItems = -1)
    {
      // The checked-store key is category and subcategory joined with no separator, the same form
      // Rebuild builds, which here repeats the boot category name twice.
      var checkedBootItems = CleanerCheckedStore.IsCategoryChecked("STR_CAT_BOOT_ITEMSSTR_CAT_BOOT_ITEMS", db);
      // Boot items carry no size, so 0 goes into both size columns, and the backend is always
      // Startup.
      AddCustomEntry(db, "STR_CAT_BOOT_ITEMS", "STR_CAT_BOOT_ITEMS", checkedBootItems, items, 0, "Startup", checkedItems);
    }

    public static void Rebuild(IDatabaseService db, bool keepBootItems = false)
    {
      // A null database or a rebuild already in progress makes this a no-op, so a GetAllCategories
      // call can then read the table still empty.
      if (_rebuildingCache || db == null)
        return;

      _rebuildingCache = true;
      // The inner union yields four row sets: file totals from summed FileSize and ItemsCount;
      // file rows with UserChecked 1, summed into the checked columns; and registry and database
      // items counted one per row, with SUM(UserChecked) as the checked count. Unused columns are
      // 0 so the outer GROUP BY can add the sets together. Example: file rows with ItemsCount 4
      // and 6 and sizes 300 and 200, only the first checked, give TotalItems 10, TotalSize 500,
      // CheckedItems 4, CheckedSize 300.
      const string subQuery = @"SELECT RuleCategory, RuleSubcategory, SUM(totalFileSize) as TotalSize, SUM(countChecked) as CheckedItems, 
                                SUM(countTotal) as TotalItems, Warning, SUM(checkedFileSize) as CheckedSize, RuleChecked, Backend
                    FROM (
	                    SELECT RuleCategory, RuleSubcategory, SUM(FileSize) as totalFileSize, 0 as countChecked, 
                                SUM(ItemsCount) as countTotal, Warning, 0 as checkedFileSize, RuleChecked, Backend
	                    FROM CleanerFileItems
	                    GROUP BY RuleCategory, RuleSubcategory
	                    UNION ALL
	                    SELECT RuleCategory, RuleSubCategory, 0 as totalFileSize, SUM(ItemsCount) as countChecked, 0 as countTotal, 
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

      // The query takes no parameters, hence the empty argument list.
      var cacheEntries = db.CustomSelect(subQuery, new List<String>());

      // On a failed query the table is left as it was and the guard is released so a later call
      // can try again.
      if (cacheEntries == null)
      {
        Log.Error(LogModule.DatabaseManagement, "ResultItemsCache-" + MethodBase.GetCurrentMethod().Name + "Could not get categories from db");
        _rebuildingCache = false;
        return;
      }

      var cacheEntriesWithChecked = new List<Dictionary<String, String>>();
      for (var i = 0; i < cacheEntries.Count; i++)
      {
        // Negative checked counts are repaired before they are copied into the new row.
        var entry = ValidateEntry(db, cacheEntries[i]);
        // Reading the flag by key from the store lets a user's tick survive the clear and reinsert
        // below; category A with subcategory B gives the key AB.
        var checkedRule = CleanerCheckedStore.IsCategoryChecked(entry[CleanerItemsCacheTableColumn.RuleCategory.ToString()] + entry[CleanerItemsCacheTableColumn.RuleSubcategory.ToString()], db);
        // DefaultChecked is taken from the aggregated RuleChecked, while Checked comes from the
        // checked store.
        cacheEntriesWithChecked.Add(new Dictionary<string, string>
                                      {
                                        {CleanerItemsCacheTableColumn.Checked.ToString(), TableHelper.FromBool(checkedRule)},
                                        {CleanerItemsCacheTableColumn.RuleCategory.ToString(), entry[CleanerItemsCacheTableColumn.RuleCategory.ToString()]},
                                        {CleanerItemsCacheTableColumn.RuleSubcategory.ToString(), entry[CleanerItemsCacheTableColumn.RuleSubcategory.ToString()]},
                                        {CleanerItemsCacheTableColumn.CheckedItems.ToString(), entry[CleanerItemsCacheTableColumn.CheckedItems.ToString()]},
                                        {CleanerItemsCacheTableColumn.CheckedSize.ToString(), entry[CleanerItemsCacheTableColumn.CheckedSize.ToString()]},
                                        {CleanerItemsCacheTableColumn.TotalItems.ToString(), entry[CleanerItemsCacheTableColumn.TotalItems.ToString()]},
                                        {CleanerItemsCacheTableColumn.TotalSize.ToString(), entry[CleanerItemsCacheTableColumn.TotalSize.ToString()]},
                                        {CleanerItemsCacheTableColumn.DefaultChecked.ToString(), entry["RuleChecked"]},
                                        {CleanerItemsCacheTableColumn.Warning.ToString(), entry[CleanerItemsCacheTableColumn.Warning.ToString()]},
                                        {CleanerItemsCacheTableColumn.Backend.ToString(), entry[CleanerItemsCacheTableColumn.Backend.ToString()]}
                                      });

      }

      // Cache boot items separetly because they cannot be simple inserted in the cleaner item table
      var bootItems = db.Select(_table, new Dictionary<string, string>
                                          {
                                            {CleanerItemsCacheTableColumn.RuleCategory.ToString(), "STR_CAT_BOOT_ITEMS"},
                                            {CleanerItemsCacheTableColumn.RuleSubcategory.ToString(), "STR_CAT_BOOT_ITEMS"}
                                          });

      // Every row goes, the boot row included; with keepBootItems false it is not put back.
      db.Clear(_table);
      // The saved boot row's TotalItems and CheckedItems are reinserted through
      // UpdateBootItemsCategory, which reads its checked flag from the store again and sets its
      // size to 0.
      if (keepBootItems && bootItems.Any())
        UpdateBootItemsCategory(db, TableHelper.ToLong(bootItems[0][CleanerItemsCacheTableColumn.TotalItems.ToString()]), TableHelper.ToLong(bootItems[0][CleanerItemsCacheTableColumn.CheckedItems.ToString()]));

      // BulkInsert is skipped when the query returned no groups, leaving the table empty apart
      // from a restored boot row; a failed insert is only logged.
      if (cacheEntriesWithChecked.Any() && !db.BulkInsert(_table, cacheEntriesWithChecked))
        Log.Error(LogModule.DatabaseManagement, "ResultItemsCache-" + MethodBase.GetCurrentMethod().Name + " Could not save items in cache table");



      _rebuildingCache = false;
    }

    /// <summary>
    /// Returns the same entry object, changed in place only when CheckedItems or CheckedSize is
    /// negative; otherwise it comes back untouched.
    /// </summary>
    public static DatabaseBackendExecuteResultItem ValidateEntry(IDatabaseService db, DatabaseBackendExecuteResultItem entry)
    {
      if (TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.CheckedItems.ToString()]) < 0 ||
          TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.CheckedSize.ToString()]) < 0)
      {
        // Recount filter: rows of this category and subcategory that the user has checked.
        var where = new Dictionary<string, string>
                        {
                          {"RuleCategory", entry[CleanerItemsCacheTableColumn.RuleCategory.ToString()]},
                          {"RuleSubcategory", entry[CleanerItemsCacheTableColumn.RuleSubcategory.ToString()]},
                          {"UserChecked","1" }
                        };

        long newCheckedItems = 0, newCehckedSize = 0;
        // Counts and FileSize sums from all three item tables are added together, so 2 checked
        // file rows and 3 checked registry rows give CheckedItems 5.
        foreach (var table in Tables)
        {
          newCheckedItems += db.SelectCount(table, @where);
          newCehckedSize += db.SelectSum(table, CleanerFileItemsColumn.FileSize.ToString(), @where);
        }

        entry[CleanerItemsCacheTableColumn.CheckedItems.ToString()] = newCheckedItems.ToString();
        entry[CleanerItemsCacheTableColumn.CheckedSize.ToString()] = newCehckedSize.ToString();

        // The repaired values also go to any cache row already stored for this category and
        // subcategory, not only to the returned entry.
        UpdateEntry(db, entry[CleanerItemsCacheTableColumn.RuleCategory.ToString()], entry[CleanerItemsCacheTableColumn.RuleSubcategory.ToString()], new Dictionary<string, string>
                    {
                      {CleanerItemsCacheTableColumn.CheckedItems.ToString(), newCheckedItems.ToString()},
                      {CleanerItemsCacheTableColumn.CheckedSize.ToString(), newCehckedSize.ToString()}
                    });
      }

      return entry;
    }
    
    /// <summary>
    /// The drop down menu for the cleaner detailed view for the specified category is getting fed.
    /// Use this method for different views e.g. for an overview table
    /// </summary>
    public static DatabaseBackendExecuteResults GetAllCategories(IDatabaseService db, Dictionary<string, string> where = null)
    {
      // Without a database an empty result is returned rather than null.
      if (db == null)
        return new DatabaseBackendExecuteResults();

      where = where == null ? new Dictionary<string, string>() : where;
      // A null filter has been replaced by an empty one, which selects every row.
      var entries = db.Select(_table, where);

      // An empty table is treated as an invalidated cache: it is rebuilt and queried once more,
      // and if it is still empty, that empty result is returned.
      if (entries == null || entries.Count == 0)
      {
        Rebuild(db);
        entries = db.Select(_table, where);
      }

      return entries;
    }

    /// <summary>
    /// Updates only the row that matches both category and subcategory.
    /// </summary>
    public static void UpdateEntry(IDatabaseService databaseService, string category, string subcategory, Dictionary<string, string> data)
    {
      databaseService.Update(_table, data, new Dictionary<string, string>
                                             {
                                               {CleanerItemsCacheTableColumn.RuleCategory.ToString(), category},
                                               {CleanerItemsCacheTableColumn.RuleSubcategory.ToString(), subcategory}
                                             });
    }

    /// <summary>
    /// Updates every row of the category, whatever its subcategory.
    /// </summary>
    public static void UpdateEntry(IDatabaseService databaseService, string category, Dictionary<string, string> data)
    {
      databaseService.Update(_table, data, new Dictionary<string, string>
                                             {
                                               {CleanerItemsCacheTableColumn.RuleCategory.ToString(), category}
                                             });
    }

    /// <summary>
    /// Emptying the table makes the next GetAllCategories call rebuild it.
    /// </summary>
    public static void InvalidateAllEntries(IDatabaseService databaseService)
    {
      databaseService.Clear(_table);
    }

    public static DatabaseBackendExecuteResultItem GetEntry(IDatabaseService databaseService, string category, string subcategory)
    {
      var result = databaseService.Select(_table, new Dictionary<string, string>
                                                    {
                                                      {CleanerItemsCacheTableColumn.RuleCategory.ToString(), category},
                                                      {CleanerItemsCacheTableColumn.RuleSubcategory.ToString(), subcategory}
                                                    });

      // The first matching row, or null when there is none.
      return !result.Any() ? null : result.First();
    }

    #endregion
  }
}
