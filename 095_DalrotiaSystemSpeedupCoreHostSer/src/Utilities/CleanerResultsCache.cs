/*
 * Keeps one summary row per category and subcategory in the "CleanerItemsCache" table for a single
 * backend, holding total and user-checked item counts and sizes taken from that backend's scan
 * results table. One of the Init overloads must run first to set the backend name, table and
 * services; Rebuild returns early while the table name is blank. Rebuild walks distinct categories
 * and then subcategories, totals each pair through GetScanResultsStatistics, and replaces all of
 * the backend's cache rows in one delete and bulk insert. GetAllEntries and GetCategories trigger
 * a rebuild when no rows exist, and GetEntry recomputes rows whose checked figures are negative.
 * The _rebuildCount field blocks nested rebuilds and turns the invalidate methods into no-ops
 * while a rebuild is in progress on this instance.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Host.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public class CleanerResultsCache
    {
        /// <summary>
        /// Written into the "Backend" column of every cache row and used as the "Backend" filter in
        /// every query, so each instance touches only its own backend's rows.
        /// </summary>
        private string _scannerName = "";
        private string _resultsTableName = "";
        private IDatabaseService _databaseService = null;
        private ISettingsServiceHost _settingsService = null;
        /// <summary>
        /// Rebuild raises this counter and lowers it again in its finally block, so it is nonzero
        /// only while a rebuild on this instance is in progress. Rebuild returns early while it is
        /// nonzero, and InvalidateEntry and InvalidateAllEntries do nothing.
        /// </summary>
        private int _rebuildCount = 0;

        /// <summary>
        /// The where dictionary is changed in place: "UserChecked" = "1" is added after the totals are
        /// read, so callers must expect that key afterwards. Passing a dictionary that already has
        /// "UserChecked" throws on the Add.
        /// </summary>
        private void GetScanResultsStatistics(Dictionary<string, string> where, out long tCount, out long tSize, out long cCount, out long cSize)
        {
            // The totals are taken with only the caller's filters. Example: 10 matching rows, 4 of
            // them with UserChecked = 1, give tCount 10 and cCount 4, and the sizes split the same
            // way.
            tCount = _databaseService.SelectCount(_resultsTableName, where);
            tSize = _databaseService.SelectSum(_resultsTableName, "FileSize", where);
            where.Add("UserChecked", "1");
            cCount = _databaseService.SelectCount(_resultsTableName, where);
            cSize = _databaseService.SelectSum(_resultsTableName, "FileSize", where);
        }

        /// <summary>
        /// No argument is checked here. A blank table name makes Rebuild return early, and a null
        /// service fails only at its first use.
        /// </summary>
        public void Init(string scannerName, string resultsTableName, IDatabaseService databaseService, ISettingsServiceHost settingsService)
        {
            _scannerName = scannerName;
            _resultsTableName = resultsTableName;
            _databaseService = databaseService;
            _settingsService = settingsService;
        }

        public void Init(ScannerService scanner)
        {
            Init(scanner.Name, scanner.ScanResultsTableName, scanner.DatabaseService, scanner.SettingsService);
        }

        public void Init(RepairService repair)
        {
            Init(repair.Name, repair.ScanResultsTableName, repair.DatabaseService, repair.SettingsService);
        }

        public void Init(CleanerItemsServiceBase items)
        {
            // For items services, the categories table is used as the source table for the
            // statistics.
            Init(items.Name, items.CategoriesTableName, items.DatabaseService, items.SettingsService);
        }

        public void Rebuild()
        {
            // Do not run if already running (prevent recursion) or not initialized properly
            if (_rebuildCount > 0 || string.IsNullOrWhiteSpace(_resultsTableName))
            {
                return;
            }
            // The increment comes before the try so that the finally block always balances it,
            // even when a query throws.
            _rebuildCount++;

            try
            {
                List<Dictionary<string, string>> entries = new List<Dictionary<string, string>>();

                // Categories are limited to rows whose Backend column matches this instance's
                // name.
                DatabaseBackendExecuteResults categories = _databaseService.SelectDistinct(_resultsTableName, "RuleCategory", new Dictionary<string, string> { { "Backend", _scannerName } });
                if (categories != null)
                {
                    foreach (var category in categories)
                    {
                        // Each subcategory query is narrowed to the current category, so the same
                        // subcategory name under two categories produces two separate cache rows.
                        DatabaseBackendExecuteResults subcategories = _databaseService.SelectDistinct(_resultsTableName, "RuleSubcategory", new Dictionary<string, string> { { "Backend", _scannerName }, { "RuleCategory", category["RuleCategory"] } }
                            );

                        foreach (var subcategory in subcategories)
                        {
                            var entryDetector = new Dictionary<string, string>
                        {
                            { "Backend", _scannerName },
                            { "RuleCategory", category["RuleCategory"] },
                            { "RuleSubcategory", subcategory["RuleSubcategory"] }
                        };
                            // The setting is compared as a number. When it is 1, an age filter is
                            // added to the filter dictionary. With the default of 30, its value is
                            // "?<DATE('now','-30 days')".
                            if (ServiceHelper.ReadSetting(_settingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1)
                            {
                                entryDetector.Add("ModifiedTime", "?<DATE('now','-" + ServiceHelper.ReadSetting(_settingsService, "Scanner", "SkipCreatedWithin", "30") + " days')");
                            }

                            long tCount, tSize, cCount, cSize;
                            GetScanResultsStatistics(entryDetector, out tCount, out tSize, out cCount, out cSize);
                            // UserChecked is removed so the Warning and RuleChecked queries below
                            // see every matching row, not only checked ones. The age filter stays
                            // in place.
                            entryDetector.Remove("UserChecked");

                            // A subcategory with no matching rows gets no cache row at all, for
                            // example when the age filter excludes all of its rows.
                            if (tCount > 0)
                            {
                                DatabaseBackendExecuteResults warningResults = _databaseService.SelectDistinct(_resultsTableName, "Warning", entryDetector);
                                // When rows carry different warnings, only the first distinct
                                // value returned is kept.
                                string warning = warningResults.Any() ? warningResults.First()["Warning"] : string.Empty;

                                DatabaseBackendExecuteResults defaultCheckedResults = _databaseService.SelectDistinct(_resultsTableName, "RuleChecked", entryDetector);
                                // A single "0" among the distinct RuleChecked values makes the
                                // whole subcategory "0". Example: {"1","0"} gives "0", and {"1"}
                                // gives "1". UpdateEntries filters on this column to leave such
                                // rows out.
                                string defaultChecked = defaultCheckedResults.Any(item => item["RuleChecked"] == "0") ? "0" : "1";

                                // The checked-state key is the category and subcategory joined
                                // with no separator, so "Browser" and "Cookies" give
                                // "BrowserCookies".
                                bool categoryChecked = CleanerCheckedStore.IsCategoryChecked(category["RuleCategory"] + subcategory["RuleSubcategory"], _databaseService);

                                // The tables the scan writes (101) have no SafeRule column: the cache rows carry none.

                                entries.Add(new Dictionary<string, string>
                            {
                                { "Backend", _scannerName },
                                { "RuleCategory", category["RuleCategory"] },
                                { "RuleSubcategory", subcategory["RuleSubcategory"] },
                                { "Checked", Database.TableHelper.FromBool( categoryChecked) },
                                { "TotalItems", tCount.ToString() },
                                { "TotalSize", tSize.ToString() },
                                { "CheckedItems", cCount.ToString() },
                                { "CheckedSize", cSize.ToString() },
                                { "DefaultChecked", defaultChecked },
                                { "Warning", warning }
                            });
                            }
                        }
                    }
                }

                // This runs even when entries is empty, which leaves the backend with no cache
                // rows. The next GetAllEntries call then finds nothing and rebuilds again.
                _databaseService.Delete("CleanerItemsCache", new Dictionary<string, string> { { "Backend", _scannerName } });
                _databaseService.BulkInsert("CleanerItemsCache", entries);
            }
            finally
            {
                _rebuildCount--;
            }
        }

        // CheckedItems and CheckedSize can become negative!
        // When that happens there a problem with the cleaner results cache: 
        //		CleanerResultsCache.Rebuild() or RepairCache.Rebuild() is not invoked when ScanResults are updated
        //
        // Fixing this bug is too hard (at the moment), so this temporary fix checks if the values are negative and if they are re-calculates them

        public DatabaseBackendExecuteResultItem ValidateEntry(DatabaseBackendExecuteResultItem entry)
        {
            // Rows with non-negative checked figures are returned unchanged, with no database
            // access.
            if (TableHelper.ToLong(entry["CheckedItems"]) < 0 || TableHelper.ToLong(entry["CheckedSize"]) < 0)
            {
                // Filters by backend, category and subcategory, the same way Rebuild does, so the
                // recomputed figures match what a full rebuild would produce for this row.
                Dictionary<string, string> entryDetector = new Dictionary<string, string>
                {
                    { "Backend", _scannerName },
                    { "RuleCategory", entry["RuleCategory"] },
                    { "RuleSubcategory", entry["RuleSubcategory"] }
                };
                if (ServiceHelper.ReadSetting(_settingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1)
                {
                    entryDetector.Add("ModifiedTime", "?<DATE('now','-" + ServiceHelper.ReadSetting(_settingsService, "Scanner", "SkipCreatedWithin", "30") + " days')");
                }
                long tCount, tSize, cCount, cSize;
                GetScanResultsStatistics(entryDetector, out tCount, out tSize, out cCount, out cSize);
                // The age filter and the "UserChecked" key added by GetScanResultsStatistics are
                // cache-table filters that do not exist as conditions there, so they are removed
                // before the update.
                if (entryDetector.ContainsKey("ModifiedTime")) {
                    entryDetector.Remove("ModifiedTime");
                }
                entryDetector.Remove("UserChecked");

                // Only the four count and size columns are rewritten. Checked, DefaultChecked and
                // Warning in the stored row keep their values.
                this._databaseService.Update("CleanerItemsCache", new Dictionary<string, string>()
                {
                    { "TotalItems", tCount.ToString() },
                    { "TotalSize", tSize.ToString() },
                    { "CheckedItems", cCount.ToString() },
                    { "CheckedSize", cSize.ToString() }
                }, entryDetector);

                // The passed entry is changed in place as well as returned, so the caller sees the
                // new figures without querying again.
                entry["TotalItems"] = tCount.ToString();
                entry["TotalSize"] = tSize.ToString();
                entry["CheckedItems"] = cCount.ToString();
                entry["CheckedSize"] = cSize.ToString();
            }
            return entry;
        }

        /// <summary>
        /// A cleaner with no cache rows triggers a full rebuild and one retry. Extra where keys
        /// must not include "Backend", or the Add throws.
        /// </summary>
        public DatabaseBackendExecuteResults GetAllEntries(Dictionary<string, string> where = null)
        {
            // "Backend" is always the first filter, and the caller's filters are added after it.
            Dictionary<string, string> whereData = new Dictionary<string, string> { { "Backend", _scannerName } };
            if (where != null)
            {
                foreach (KeyValuePair<string, string> whereClause in where)
                {
                    whereData.Add(whereClause.Key, whereClause.Value);
                }
            }
            DatabaseBackendExecuteResults results = _databaseService.Select("CleanerItemsCache", whereData);
            // This check is made after the caller's filters are applied. A filter that simply
            // matches nothing therefore also causes a full rebuild, and the second select's result
            // is returned even if it is still empty.
            if (!results.Any())
            {
                Rebuild();
                results = _databaseService.Select("CleanerItemsCache", whereData);
            }
            return results;
        }

        public DatabaseBackendExecuteResults GetCategories()
        {
            GetAllEntries(); // rebuilds this cleaner's rows when it has none (after a new scan)
            // Built from the cache table only, so each category is listed once, however many
            // subcategories it has.
            return _databaseService.SelectDistinct("CleanerItemsCache", "RuleCategory", new Dictionary<string, string>() { { "Backend", _scannerName } });
        }

        public DatabaseBackendExecuteResults GetSubcategories(string category)
        {
            // Rows are returned as stored, with no rebuild and no ValidateEntry pass.
            return _databaseService.Select("CleanerItemsCache", new Dictionary<string, string>() { { "Backend", _scannerName }, { "RuleCategory", category } });
        }

        public DatabaseBackendExecuteResults GetEntry(string category, string subcategory)
        {
            var entryDetector = new Dictionary<string, string>
            {
                { "Backend", _scannerName },
                { "RuleCategory", category },
                { "RuleSubcategory", subcategory }
            };
            // More than one row can match only if duplicates exist. Each one is checked.
            DatabaseBackendExecuteResults results = _databaseService.Select("CleanerItemsCache", entryDetector);

            for (int i = 0; i < results.Count; i++)
            {
                // The list slot is replaced with the validated row, which ValidateEntry may have
                // recomputed and written back to the database.
                results[i] = ValidateEntry(results[i]);
            }

            return results;
        }

        public void UpdateEntries(Dictionary<string, string> data, bool includeExpertCategories, Dictionary<string, string> where = null)
        {
            Dictionary<string, string> whereData = new Dictionary<string, string> { { "Backend", _scannerName } };
            if (where != null)
            {
                foreach (KeyValuePair<string, string> whereClause in where)
                {
                    whereData.Add(whereClause.Key, whereClause.Value);
                }
            }
            // Without expert categories, only rows whose DefaultChecked is true, as TableHelper
            // encodes it, are updated. Subcategories that Rebuild marked "0" are left as they are.
            if (!includeExpertCategories)
            {
                whereData.Add("DefaultChecked", TableHelper.FromBool(true));
            }
            // The keys of data name the columns to set, and whereData picks the rows.
            _databaseService.Update("CleanerItemsCache", data, whereData);
        }

        public void UpdateEntry(string category, string subcategory, Dictionary<string, string> data)
        {
            _databaseService.Update("CleanerItemsCache", data, new Dictionary<string, string>()
            {
                { "Backend", _scannerName },
                { "RuleCategory", category },
                { "RuleSubcategory", subcategory },
            });
        }

        public void InvalidateEntry(string category, string subcategory)
        {
            // While a rebuild is running, the delete is skipped because Rebuild deletes and
            // reinserts all of this backend's rows itself.
            if (_rebuildCount == 0)
            {
                _databaseService.Delete("CleanerItemsCache", new Dictionary<string, string>()
                {
                    { "Backend", _scannerName },
                    { "RuleCategory", category },
                    { "RuleSubcategory", subcategory },
                });
            }
        }

        public void InvalidateAllEntries()
        {
            if (_rebuildCount == 0)
            {
                // Removes every cache row for this backend. The next GetAllEntries or
                // GetCategories call then rebuilds them.
                _databaseService.Delete("CleanerItemsCache", new Dictionary<string, string>()
                {
                    { "Backend", _scannerName },
                });
            }
        }
    }
}
