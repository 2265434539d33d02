/*
 * Serves cleaner scan results from a results database and the boot store. It covers category
 * trees, the items of one subcategory, per-backend count and size summaries, a text export of one
 * subcategory, and changes to which items and categories are checked. Each Query or Export call
 * starts one lowest-priority background thread through TaskFactory and returns at once; a matching
 * Get or GetStatus call polls that thread and hands out the stored result once it is no longer
 * busy. Check changes are queued on SelectionDispatcher instances keyed by category and
 * subcategory, whose handlers write UserChecked flags, the per-table CleanerCheckedStore and the
 * counters in the CleanerItemsCache table that the summaries read. Boot items have no result table
 * and go through BootStore in a separate branch of many methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Unity fills the [Dependency] properties below. Worker threads write the result fields, and
    /// the poll methods read them on the caller's thread. Most poll methods hand a field out only
    /// after QueryIsBusy reports its worker finished, then set it back to null.
    /// </summary>
    public class HostResultItemsService : HostBaseService, IResultItemsServiceHost
    {
        #region ScannerTables Inner Class

        /// <summary>
        /// Binds one result table to its content type and to a checked-state store of its own; the
        /// store is initialised once, from the Container setter.
        /// </summary>
        private class ScannerTables
        {
            /// <summary>
            /// Name of the table that is queried and updated for this content type; several methods
            /// compare it against literal names to pick the column mapping.
            /// </summary>
            public string TableName;
            /// <summary>
            /// One store per table for the lifetime of the service; the check handlers record
            /// category, select-all and single-item changes in it alongside the table rows.
            /// </summary>
            public readonly CleanerCheckedStore CheckedStore = new CleanerCheckedStore();
            /// <summary>
            /// Compared, after a cast, with the ItemContent of single-item and property-based
            /// requests to pick the table those requests work on.
            /// </summary>
            public CleanerItemContent Type;
        }

        #endregion

        #region Members

        /// <summary>
        /// Every background job in this class (category, subcategory and summary queries and the
        /// export) is started at this priority.
        /// </summary>
        private const ThreadPriority QUERY_THREAD_PRIORITY = ThreadPriority.Lowest;

        /// <summary>
        /// Null until QueryCategories first runs. QueryIsBusy on it decides both whether a new
        /// category query may start and whether GetQueryCategories answers Pending.
        /// </summary>
        private Thread _queryCategoriesThread;
        /// <summary>
        /// Filled by the category worker and passed to the caller by GetQueryCategories, which sets
        /// it back to null so each result is delivered once.
        /// </summary>
        private List<ResultCategory> _queryCategoriesResults;

        /// <summary>
        /// Guards QuerySubcategoryItems, which the export worker also calls, so ordinary callers
        /// and exports share this thread and the four lists below.
        /// </summary>
        private Thread _querySubcategoryItemsThread;

        /// <summary>
        /// Tracks the QueryBackendSummary worker; GetBackendSummary reports Pending while
        /// QueryIsBusy is true for it.
        /// </summary>
        private Thread _queryBackendSummaryThread;
        /// <summary>
        /// One list per result type. A worker run replaces only the lists of the tables or boot
        /// store it actually queried, and GetQuerySubcategoryItemsByType nulls each list it hands
        /// out.
        /// </summary>
        private List<FileResultItem> _querySubcategoryFileItemsResults;
        private List<RegistryResultItem> _querySubcategoryRegistryItemsResults;
        private List<DatabaseResultItem> _querySubcategoryDatabaseResults;
        private List<StartupResultItem> _querySubcategoryStartupResults;
        /// <summary>
        /// Built in two passes by the summary worker: checked cache rows first, then unchecked rows
        /// merged in by Backend name.
        /// </summary>
        private List<BackendSummary> _queryBackendSummaryResults;

        /// <summary>
        /// Order matters: DoSetSubcategoryChecked stops at the first table holding rows for a
        /// subcategory, and lookups by content type take the first match. No entry exists for
        /// startup items, which are reached through BootStore instead.
        /// </summary>
        private readonly List<ScannerTables> _tables = new List<ScannerTables>
        {
            new ScannerTables
            {
                // These table names reappear as literals in the query, filter and exclusion code,
                // so a rename must change every matching comparison as well.
                TableName = "CleanerFileItems",
                Type = CleanerItemContent.FileItem
            },
            new ScannerTables
            {
                TableName = "CleanerRegistryItems",
                Type = CleanerItemContent.RegistryItem
            },
            new ScannerTables
            {
                TableName = "CleanerDatabaseItems",
                Type = CleanerItemContent.DbItem
            }
        };

        /// <summary>
        /// One dispatcher per key from GetItemsSelectionDispatcher or
        /// GetCategorySelectionDispatcher. Entries are created on first use and not removed here,
        /// and GetStatusSetCategoryItemsChecked scans all of them.
        /// </summary>
        private readonly Dictionary<string, SelectionDispatcher> _selectionDispatchers =
            new Dictionary<string, SelectionDispatcher>();

        #endregion

        #region Host Services

        /// <summary>
        /// Boot items have no result table; listing, reading, updating and deleting them all go
        /// through this store at its default location.
        /// </summary>
        [Dependency]
        public IBootStoreServiceHost BootStore { get; set; }

        /// <summary>
        /// Every table read and write goes through this service, and the ResultItemsCache helpers
        /// take it as their first argument.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Handed to each CleanerCheckedStore during Init and not read directly anywhere else in
        /// this class.
        /// </summary>
        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        [Dependency]
        public IStatisticsServiceHost StatisticsService { get; set; }

        /// <summary>
        /// Backing field; the boot subcategory query passes it to ServiceHelper.IsFeatureEnabled
        /// for the StartupItems licence check.
        /// </summary>
        private IUnityContainer _container;
        [Dependency]
        public IUnityContainer Container
        {
            // Setting the container also initialises every table's store, reading DatabaseService
            // and LicenseService at that moment. Whatever those two properties hold when this
            // setter runs is what the stores receive, null included.
            set
            {
                _container = value;

                //After container injection - let tables know about it. This should only called one time at services-setup
                if (_container != null)
                {
                    foreach (var table in _tables)
                    {
                        // Each store gets its own table's content type together with the shared
                        // database and licence services.
                        table.CheckedStore.Init(table.Type, DatabaseService, LicenseService);
                    }
                }
            }
            get { return _container; }
        }

        /// <summary>
        /// Used only by the export worker to write the finished text file.
        /// </summary>
        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        /// <summary>
        /// Read once per exclusion run, after the cache rebuild, to refresh the boot category
        /// count.
        /// </summary>
        [Dependency]
        public IBootScanServiceHost BootScan { get; set; }

        #endregion

        #region Results By Category/Subcategory

        /// <summary>
        /// Starts a background read of the whole category cache. Returns Success once the thread is
        /// started, or Busy if the previous category query is still running; GetQueryCategories
        /// then hands out the built tree.
        /// </summary>
        public DefaultResponse QueryCategories(QueryCategoriesArgs args)
        {
            var response = new DefaultResponse();

            //Thread start Query
            if (!QueryIsBusy(_queryCategoriesThread))
            {
                Log.Info(LogModule.ResultItemsService,
                    MethodBase.GetCurrentMethod().Name + " -> Execute");
                _queryCategoriesThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QUERY_THREAD_PRIORITY, () =>
                {
                    // Each row is a map from column name to string and is treated below as one
                    // subcategory of its RuleCategory; null signals a failed query.
                    var results = ResultItemsCache.GetAllCategories(DatabaseService);
                    // On failure the result field is left as it was, so GetQueryCategories reports
                    // Finished and hands out whatever the field still holds, normally null.
                    if (results == null)
                    {
                        Log.Error(LogModule.ResultItemsService, "error while executing sql query: " + MethodBase.GetCurrentMethod().Name);
                        return;
                    }
                    // A new list per successful run; rows are appended to it in place while the
                    // loop below runs.
                    _queryCategoriesResults = new List<ResultCategory>();


                    for (var i = 0; i < results.Count; i++)
                    {

                        // Outside scan mode the boot category is dropped entirely. Example: a mode
                        // other than Scan with RuleCategory "STR_CAT_BOOT_ITEMS" fails this test,
                        // while any other category passes.
                        if(args.Mode == MasterScannerMode.MasterScannerModeScan||
                            !results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()].Equals("STR_CAT_BOOT_ITEMS"))
                        {

                            // In scan mode the boot category is kept only when it has items:
                            // "STR_CAT_BOOT_ITEMS" with TotalItems "0" fails here, with TotalItems
                            // "3" it passes, and every other category passes in either mode.
                            if (args.Mode != MasterScannerMode.MasterScannerModeScan ||
                                !(results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()].Equals("STR_CAT_BOOT_ITEMS") &&
                                results[i][CleanerItemsCacheTableColumn.TotalItems.ToString()].Equals("0")))
                            {
                                // The validated row replaces the original in the list, so every
                                // field below is read from the validated entry; this runs once per
                                // kept row.
                                results[i] = ResultItemsCache.ValidateEntry(DatabaseService, results[i]);

                                // Counts and sizes go through TableHelper.ToLong and flags through
                                // ToBool because every cache value arrives as a string. Caption
                                // and Subcategory both take the RuleSubcategory column.
                                ResultSubcategory subcategory = new ResultSubcategory
                                                                {
                                                                    Caption = results[i][CleanerItemsCacheTableColumn.RuleSubcategory.ToString()],
                                                                    ItemsCount = TableHelper.ToLong(results[i][CleanerItemsCacheTableColumn.TotalItems.ToString()]),
                                                                    Category = results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()],
                                                                    Subcategory = results[i][CleanerItemsCacheTableColumn.RuleSubcategory.ToString()],
                                                                    Checked = TableHelper.ToBool(results[i][CleanerItemsCacheTableColumn.Checked.ToString()]),
                                                                    DefaultChecked = TableHelper.ToBool(results[i][CleanerItemsCacheTableColumn.DefaultChecked.ToString()]),
                                                                    ItemsChecked = TableHelper.ToLong(results[i][CleanerItemsCacheTableColumn.CheckedItems.ToString()]),
                                                                    ItemsCheckedSize = TableHelper.ToLong(results[i][CleanerItemsCacheTableColumn.CheckedSize.ToString()]),
                                                                    ItemsSize = TableHelper.ToLong(results[i][CleanerItemsCacheTableColumn.TotalSize.ToString()]),
                                                                    Warning = results[i][CleanerItemsCacheTableColumn.Warning.ToString()],
                                                                    Backend = results[i][CleanerItemsCacheTableColumn.Backend.ToString()]
                                                                };

                                // A linear search by name, so categories keep the order of their
                                // first row and subcategories keep row order. Example: rows
                                // (A,s1), (B,s2), (A,s3) give A with [s1, s3], then B with [s2].
                                int categoryIndex = _queryCategoriesResults.FindIndex(item => item.CategoryName == results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()]);
                                if (categoryIndex >= 0)
                                {
                                    //exists
                                    _queryCategoriesResults[categoryIndex].Subcategories.Add(subcategory);
                                }
                                else
                                {
                                    //new
                                    _queryCategoriesResults.Add(new ResultCategory
                                    {
                                        CategoryName = results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()],
                                        Subcategories = new List<ResultSubcategory>()
                                    }
                                    );
                                    // The category just added is the last element, so the
                                    // subcategory goes into it.
                                    _queryCategoriesResults.Last().Subcategories.Add(subcategory);
                                }
                            }
                        }
                    }
                    
                    return;
                });
                // Success only means the thread was started; the outcome of the query is visible
                // only through GetQueryCategories.
                response.Response = EResponse.Success;
            }
            else
            {
                Log.Info(LogModule.ResultItemsService,
                    MethodBase.GetCurrentMethod().Name + " -> Busy");
                // A call made while the worker runs is not queued; the caller has to retry.
                response.Response = EResponse.Busy;
            }

            return response;
        }

        /// <summary>
        /// Poll counterpart of QueryCategories: Pending while the worker is busy, otherwise
        /// Finished.
        /// </summary>
        public QueryCategoriesResponse GetQueryCategories()
        {
            // Also Finished when no query was ever started, because QueryIsBusy treats a null
            // thread as idle.
            var response = new QueryCategoriesResponse
            {
                Response = QueryIsBusy(_queryCategoriesThread) ? EResponse.Pending : EResponse.Finished,
                Categories = null
            };
            Log.Spam(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " > " + response.Response);
            if (response.Response != EResponse.Pending)
            {
                // The list is handed out once and the field cleared, so another poll after
                // Finished returns Finished with null Categories.
                if (_queryCategoriesResults != null)
                {
                    response.Categories = _queryCategoriesResults;
                    _queryCategoriesResults = null;
                }
            }

            return response;
        }

        /// <summary>
        /// Starts loading the items of one category and subcategory pair into the per-type lists.
        /// Both names must be non-blank; otherwise InvalidArgument is returned and no thread is
        /// started.
        /// </summary>
        public DefaultResponse QuerySubcategoryItems(CategoryArgs args)
        {
            var response = new DefaultResponse();
            if (string.IsNullOrWhiteSpace(args.Category) || string.IsNullOrWhiteSpace(args.Subcategory))
            {
                response.Response = EResponse.InvalidArgument;
                Log.Error(LogModule.ResultItemsService, MethodBase.GetCurrentMethod().Name + " - Passed arguments are invalid");
                return response;
            }
            // The export worker reaches this method too, so only one subcategory load, from
            // whichever caller, runs at a time.
            if (!QueryIsBusy(_querySubcategoryItemsThread))
            {
                Log.Info(LogModule.ResultItemsService,
                    MethodBase.GetCurrentMethod().Name + " -> Execute");
                _querySubcategoryItemsThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QUERY_THREAD_PRIORITY, () =>
                {
                    //Workaround for "special cases" (boot item category)
                    if (args.Category.Equals("STR_CAT_BOOT_ITEMS") && args.Subcategory.Equals("STR_CAT_BOOT_ITEMS"))
                    {
                        // Boot path: taken only when both names equal "STR_CAT_BOOT_ITEMS". It
                        // replaces only the startup list and leaves the three table lists as they
                        // were.
                        _querySubcategoryStartupResults = new List<StartupResultItem>();
                        BootStoreGetItemsResponse itemIdsResponse = BootStore.GetItems(
                            new BootStoreGetClearItemsArgs
                            {
                                Location = BootStoreLocation.DefaultStore
                            });

                        // A null id list leaves the startup list empty rather than null, which the
                        // type poll treats as no startup items.
                        if (itemIdsResponse.ItemIds != null)
                        {
                            foreach (long id in itemIdsResponse.ItemIds)
                            {
                                // Each id costs one more BootStore call to fetch the full item.
                                BootStoreItemResponse itemResponse = BootStore.GetItem(new BootStoreGetDeleteArgs
                                {
                                    Location = BootStoreLocation.DefaultStore,
                                    ItemId = id
                                });

                                // An item is listed only if it passes IsSafeBootItem and either
                                // the StartupItems licence feature is enabled or the item counts
                                // as free; items failing the safety test never appear.
                                if (CleanerCommonUtils.IsSafeBootItem(itemResponse.Item) &&
                                (ServiceHelper.IsFeatureEnabled(LicenseFeature.StartupItems, Container) ||
                                CleanerCommonUtils.IsFreeBootItem(itemResponse.Item)))
                                {
                                    // Checked and DefaultChecked both come from the stored
                                    // IsChecked flag, so a boot item's default always equals its
                                    // current state; Warning is always empty.
                                    _querySubcategoryStartupResults.Add(new StartupResultItem
                                                                        {
                                                                            Caption = itemResponse.Item.Title,
                                                                            Warning = string.Empty,
                                                                            Checked = itemResponse.Item.IsChecked,
                                                                            DefaultChecked = itemResponse.Item.IsChecked,
                                                                            Id = itemResponse.Item.Id,
                                                                            Name = itemResponse.Item.Title,
                                                                            Publisher = itemResponse.Item.Publisher,
                                                                            CurrentStatus = itemResponse.Item.OriginalState,
                                                                            NewStatus = itemResponse.Item.OptimizedState
                                                                        });

                                }
                            }
                        }
                        return;
                    }
                    //The regular case (all other categories):
                    Dictionary<string, string> args1 = new Dictionary<string, string>
                                                      {
                                                          {"RuleCategory", args.Category},
                                                          {"RuleSubcategory", args.Subcategory}
                                                      };

                    // Each table is queried with the same two column filters. A table whose select
                    // returns null is skipped, which leaves its list from an earlier run in place.
                    foreach (ScannerTables table in _tables)
                    {
                        DatabaseBackendExecuteResults results = DatabaseService.Select(table.TableName, args1);
                        if (results == null)
                        {
                            Log.Error(LogModule.ResultItemsService, "error while executing sql query: " + MethodBase.GetCurrentMethod().Name);
                            continue;
                        }

                        #region File items
                        // The table name decides the column mapping. Each branch replaces its list
                        // even when no rows matched, so an empty list rather than null marks
                        // "queried but empty".
                        if (table.TableName == "CleanerFileItems")
                        {
                            _querySubcategoryFileItemsResults = new List<FileResultItem>();

                            foreach (DatabaseBackendExecuteResultItem item in results)
                            {
                                // Caption and FileName both come from FileName. Checked reads
                                // UserChecked and DefaultChecked reads RuleChecked, the same
                                // pairing used for the other two tables.
                                _querySubcategoryFileItemsResults.Add(new FileResultItem
                                {
                                    Caption = item[CleanerFileItemsColumn.FileName.ToString()],
                                    Warning = item[CleanerFileItemsColumn.Warning.ToString()],
                                    Checked = TableHelper.ToBool(item[CleanerFileItemsColumn.UserChecked.ToString()]),
                                    DefaultChecked = TableHelper.ToBool(item[CleanerFileItemsColumn.RuleChecked.ToString()]),
                                    FileName = item[CleanerFileItemsColumn.FileName.ToString()],
                                    Id = TableHelper.ToLong(item[CleanerFileItemsColumn.Id.ToString()]),
                                    Path = item[CleanerFileItemsColumn.Path.ToString()],
                                    Size = TableHelper.ToLong(item[CleanerFileItemsColumn.FileSize.ToString()]),
                                    ItemsCount = TableHelper.ToLong(item[CleanerFileItemsColumn.ItemsCount.ToString()])
                                });
                            }
                            continue;
                        }
                        #endregion

                        #region Registry items
                        if (table.TableName == "CleanerRegistryItems")
                        {
                            _querySubcategoryRegistryItemsResults = new List<RegistryResultItem>();

                            foreach (var item in results)
                            {
                                // Registry rows take their caption from Key and carry no size.
                                _querySubcategoryRegistryItemsResults.Add(new RegistryResultItem
                                {
                                    Caption = item[CleanerRegistryItemsColumn.Key.ToString()],
                                    Warning = item[CleanerRegistryItemsColumn.Warning.ToString()],
                                    Checked = TableHelper.ToBool(item[CleanerRegistryItemsColumn.UserChecked.ToString()]),
                                    DefaultChecked = TableHelper.ToBool(item[CleanerRegistryItemsColumn.RuleChecked.ToString()]),
                                    Key = item[CleanerRegistryItemsColumn.Key.ToString()],
                                    Id = TableHelper.ToLong(item[CleanerRegistryItemsColumn.Id.ToString()]),
                                    Item = item[CleanerRegistryItemsColumn.Item.ToString()]
                                });
                            }
                            continue;
                        }
                        #endregion

                        #region DB items
                        if (table.TableName == "CleanerDatabaseItems")
                        {
                            _querySubcategoryDatabaseResults = new List<DatabaseResultItem>();
                            foreach (var item in results)
                            {
                                // Caption comes from the Database column; Size is read from a
                                // column named FileSize in the database-items layout.
                                _querySubcategoryDatabaseResults.Add(new DatabaseResultItem
                                {
                                    Caption = item[CleanerDatabaseItemsColumn.Database.ToString()],
                                    Warning = item[CleanerDatabaseItemsColumn.Warning.ToString()],
                                    Checked = TableHelper.ToBool(item[CleanerDatabaseItemsColumn.UserChecked.ToString()]),
                                    DefaultChecked = TableHelper.ToBool(item[CleanerDatabaseItemsColumn.RuleChecked.ToString()]),
                                    Database = item[CleanerDatabaseItemsColumn.Database.ToString()],
                                    Id = TableHelper.ToLong(item[CleanerDatabaseItemsColumn.Id.ToString()]),
                                    Value = item[CleanerDatabaseItemsColumn.Value.ToString()],
                                    Size = TableHelper.ToLong(item[CleanerDatabaseItemsColumn.FileSize.ToString()])
                                });
                            }
                            continue;
                        }
                        #endregion
                    }

                    return;
                });
                // As with categories, Success only reports that the worker was started.
                response.Response = EResponse.Success;

            }
            else
            {
                Log.Info(LogModule.ResultItemsService,
                    MethodBase.GetCurrentMethod().Name + " -> Busy");
                response.Response = EResponse.Busy;
            }

            return response;
        }
        #endregion

        #region Backend Summaries
        /// <summary>
        /// Starts a background job that sums cache counters per backend, or answers Busy while a
        /// previous summary job runs. When CategoryAsExtraSummary is set, rows of that category are
        /// reported under the category name instead of their backend.
        /// </summary>
        public DefaultResponse QueryBackendSummary(BackendSummaryArgs args)
        {
            Log.Info(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " -> Execute");
            // Success is preset here and is overwritten only by Busy below.
            DefaultResponse response = new DefaultResponse { Response = EResponse.Success };
            if (QueryIsBusy(_queryBackendSummaryThread))
            {
                Log.Info(LogModule.ResultItemsService,
                    MethodBase.GetCurrentMethod().Name + " -> Busy");
                response.Response = EResponse.Busy;
                return response;
            }




            _queryBackendSummaryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QUERY_THREAD_PRIORITY, () =>
            {
                //select checked
                string sql =
                 @"SELECT SUM(TotalItems) as TotalItems, SUM(CheckedItems) as CheckedItems, SUM(CheckedSize) as CheckedSize, SUM(TotalSize) as TotalSize, Backend, RuleCategory
                             From CleanerItemsCache
                             WHERE Checked == 1
                             GROUP BY Backend";
                // Checked rows are grouped by Backend and their four counters summed. RuleCategory
                // is selected without aggregation, and the relabelling below compares against
                // whatever single value each grouped row carries.
                DatabaseBackendExecuteResults itemsResults = DatabaseService.CustomSelect(sql,
                    new List<string>());


                // "-1" means stale counters, as written by the item-selection paths. One stale
                // row forces a full cache rebuild and a re-query before anything is summed; the
                // sums would hide it, so the cache itself is asked.
                if (DatabaseService.CustomSelect("SELECT CheckedItems FROM CleanerItemsCache WHERE CheckedItems == -1", new List<string>()).Any())
                {
                    ResultItemsCache.Rebuild(DatabaseService, true);
                    itemsResults = DatabaseService.CustomSelect(sql, new List<string>());

                }



                // A new list per run. The checked pass fills it first, so each backend from that
                // pass takes Checked and SelectedFileSize from the checked sums.
                _queryBackendSummaryResults = new List<BackendSummary>();
                foreach (var entry in itemsResults)
                {
                    // Relabelling edits the row itself, so the Backend written into the summary
                    // becomes the category name. Example: with CategoryAsExtraSummary "C" and a
                    // row whose RuleCategory is "C", Backend becomes "C".
                    if (!string.IsNullOrEmpty(args.CategoryAsExtraSummary))
                    {
                        if (entry[CleanerItemsCacheTableColumn.RuleCategory.ToString()].Equals(args.CategoryAsExtraSummary))
                        {
                            entry[CleanerItemsCacheTableColumn.Backend.ToString()] = args.CategoryAsExtraSummary;
                        }
                    }
                    // Count and TotalFileSize start from the checked rows' totals and grow in the
                    // second pass; the checked values are final here.
                    _queryBackendSummaryResults.Add(new BackendSummary
                    {
                        Checked = TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.CheckedItems.ToString()]),
                        Count = TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.TotalItems.ToString()]),
                        SelectedFileSize = TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.CheckedSize.ToString()]),
                        TotalFileSize = TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.TotalSize.ToString()]),
                        Backend = entry[CleanerItemsCacheTableColumn.Backend.ToString()]
                    });
                }

                //call it again but with checked='0'
                sql =
                 @"SELECT SUM(TotalItems) as TotalItems, SUM(CheckedItems) as CheckedItems, SUM(CheckedSize) as CheckedSize, SUM(TotalSize) as TotalSize, Backend, RuleCategory
                             From CleanerItemsCache
                             WHERE Checked == 0
                             GROUP BY Backend";
                // Second query: the same sums over unchecked rows, reusing the sql variable.
                itemsResults = DatabaseService.CustomSelect(sql,
                    new List<string>());


                // Unchecked rows get the same relabelling, so a category moved to its own label in
                // the first pass lands on that label here too.
                foreach (var entry in itemsResults)
                {
                    if (!string.IsNullOrEmpty(args.CategoryAsExtraSummary))
                    {
                        if (entry[CleanerItemsCacheTableColumn.RuleCategory.ToString()].Equals(args.CategoryAsExtraSummary))
                        {
                            entry[CleanerItemsCacheTableColumn.Backend.ToString()] = args.CategoryAsExtraSummary;
                        }
                    }
                    // Only totals are merged for unchecked rows. Example: backend "B" with checked
                    // TotalItems 10 and CheckedItems 4, plus unchecked TotalItems 5, ends with
                    // Count 15 and Checked 4.
                    bool entryBackendIsAlreadyKnown = false;
                    // The loop does not stop at the first match, so every summary already carrying
                    // this Backend name gets the totals added.
                    foreach (var entry2 in _queryBackendSummaryResults)
                    {
                        if (entry2.Backend == entry[CleanerItemsCacheTableColumn.Backend.ToString()])
                        {
                            entry2.TotalFileSize += TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.TotalSize.ToString()]);
                            entry2.Count += TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.TotalItems.ToString()]);
                            entryBackendIsAlreadyKnown = true;
                        }
                    }
                    // A backend seen only among unchecked rows still gets a summary, with zero
                    // checked items and zero selected size.
                    if (!entryBackendIsAlreadyKnown)
                    {
                        _queryBackendSummaryResults.Add(new BackendSummary
                        {
                            Checked = 0,
                            Count = TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.TotalItems.ToString()]),
                            SelectedFileSize = 0,
                            TotalFileSize = TableHelper.ToLong(entry[CleanerItemsCacheTableColumn.TotalSize.ToString()]),
                            Backend = entry[CleanerItemsCacheTableColumn.Backend.ToString()]
                        });
                    }
                }

            return;
            });


            // Like the other queries, this only says the job was started; GetBackendSummary
            // returns the results.
            return response;
        }

        #endregion


        /// <summary>
        /// Reports which result type the last subcategory load produced, without handing out any
        /// items. While the worker runs, only Pending is set.
        /// </summary>
        public StatusQueryItemsResponse GetItemTypeQuerySubcategoryItems()
        {
            StatusQueryItemsResponse response = new StatusQueryItemsResponse
            {
                Response = QueryIsBusy(_querySubcategoryItemsThread) ? EResponse.Pending : EResponse.Finished
            };
            Log.Spam(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " > " + response.Response);

            if (response.Response != EResponse.Pending)
            {
                // Collects each type whose list is non-null and non-empty. Example: 3 file items
                // and 2 registry items give two types and so MixedResult; only startup items give
                // StartupResult.
                List<ResultItemType> itemTypesWithItems = new List<ResultItemType>();

                if (_querySubcategoryFileItemsResults != null && _querySubcategoryFileItemsResults.Any())
                {
                    itemTypesWithItems.Add(ResultItemType.FileResult);
                }

                if (_querySubcategoryRegistryItemsResults != null && _querySubcategoryRegistryItemsResults.Any())
                {
                    itemTypesWithItems.Add(ResultItemType.RegistryResult);
                }

                if (_querySubcategoryDatabaseResults != null && _querySubcategoryDatabaseResults.Any())
                {
                    itemTypesWithItems.Add(ResultItemType.DatabaseResult);
                }

                if (_querySubcategoryStartupResults != null && _querySubcategoryStartupResults.Any())
                {
                    itemTypesWithItems.Add(ResultItemType.StartupResult);
                }

                switch (itemTypesWithItems.Count)
                {
                    // With nothing found, File is reported so the caller still has a definite
                    // type; requesting file items then yields an empty list.
                    case 0:
                        Log.Warning(LogModule.ResultItemsService, "No subcategory data present, using File ItemType as default");
                        response.ItemType = ResultItemType.FileResult;
                        break;
                    case 1:
                        response.ItemType = itemTypesWithItems[0];
                        break;
                    default:
                        // Two or more non-empty lists map to MixedResult, which
                        // GetQuerySubcategoryItemsByType answers by merging every list into one.
                        response.ItemType = ResultItemType.MixedResult;
                        break;
                }
            }

            return response;
        }

        /// <summary>
        /// Poll for the summary job. The field is passed out on every call but cleared only once
        /// the job is Finished, so the call after a Finished answer returns null summaries.
        /// </summary>
        public CleanerBackendSummary GetBackendSummary()
        {
            CleanerBackendSummary response = new CleanerBackendSummary
            {
                Response = QueryIsBusy(_queryBackendSummaryThread) ? EResponse.Pending : EResponse.Finished,
                BackendSummaries = _queryBackendSummaryResults
            };

            // Clearing only on Finished keeps the list available until the call that sees
            // completion.
            if (response.Response == EResponse.Finished)
            {
                _queryBackendSummaryResults = null;
            }

            Log.Spam(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " > " + response.Response);

            return response;
        }

        /// <summary>
        /// Hands out and clears the list for T once the query has finished; while it runs, the
        /// answer is Pending with no items. MixedResultItem merges every non-null list into
        /// one, with Size -1 for types that have no size and OriginalType recording the source. An
        /// unknown T yields an empty list. Any exception becomes Finished with no items, so callers
        /// cannot tell an error from an empty result.
        /// </summary>
        public QuerySubcategoryItemsResponseByType<T> GetQuerySubcategoryItemsByType<T>() where T : class
        {
            try
            {
                QuerySubcategoryItemsResponseByType<T> response = new QuerySubcategoryItemsResponseByType<T>
                {
                    Response = QueryIsBusy(_querySubcategoryItemsThread) ? EResponse.Pending : EResponse.Finished,
                    Items = new List<T>(0)
                };

                // A null type matches none of the branches below, which keeps the Pending answer
                // empty without touching any list.
                Type itemType = response.Response == EResponse.Pending ? null : typeof(T);
                if (itemType == typeof(FileResultItem) && _querySubcategoryFileItemsResults != null)
                {
                    // Cast<T> succeeds because T is the list's element type in this branch; the
                    // list is then nulled so it is delivered only once.
                    response.Items.AddRange(_querySubcategoryFileItemsResults.Cast<T>());
                    _querySubcategoryFileItemsResults = null;
                }
                else if (itemType == typeof(RegistryResultItem) && _querySubcategoryRegistryItemsResults != null)
                {
                    response.Items.AddRange(_querySubcategoryRegistryItemsResults.Cast<T>());
                    _querySubcategoryRegistryItemsResults = null;
                }
                else if (itemType == typeof(DatabaseResultItem) && _querySubcategoryDatabaseResults != null)
                {
                    response.Items.AddRange(_querySubcategoryDatabaseResults.Cast<T>());
                    _querySubcategoryDatabaseResults = null;
                }
                else if (itemType == typeof(StartupResultItem) && _querySubcategoryStartupResults != null)
                {
                    response.Items.AddRange(_querySubcategoryStartupResults.Cast<T>());
                    _querySubcategoryStartupResults = null;
                }
                else if (itemType == typeof(MixedResultItem))
                {
                    // The mixed branch consumes all four lists, so a later request for any single
                    // type returns nothing until the next load.
                    List<MixedResultItem> items = new List<MixedResultItem>();
                    if (_querySubcategoryFileItemsResults != null)
                    {
                        // File items keep Path, Size and ItemsCount; Name takes FileName.
                        items.AddRange(_querySubcategoryFileItemsResults.Select(i => new MixedResultItem
                        {
                            Caption = i.Caption,
                            Checked = i.Checked,
                            DefaultChecked = i.DefaultChecked,
                            Id = i.Id,
                            Name = i.FileName,
                            Path = i.Path,
                            Size = i.Size,
                            ItemsCount = i.ItemsCount,
                            Warning = i.Warning,
                            OriginalType = typeof(FileResultItem)
                        }));
                        _querySubcategoryFileItemsResults = null;
                    }

                    if (_querySubcategoryRegistryItemsResults != null)
                    {
                        // Registry items map Item to Name and Key to Path.
                        items.AddRange(_querySubcategoryRegistryItemsResults.Select(i => new MixedResultItem
                        {
                            Caption = i.Caption,
                            Checked = i.Checked,
                            DefaultChecked = i.DefaultChecked,
                            Id = i.Id,
                            Name = i.Item,
                            Path = i.Key,
                            Size = -1,
                            Warning = i.Warning,
                            OriginalType = typeof(RegistryResultItem)
                        }));
                        _querySubcategoryRegistryItemsResults = null;
                    }

                    if (_querySubcategoryDatabaseResults != null)
                    {
                        // Database items map Value to Name and Database to Path, and Size is
                        // written as -1 here as well.
                        items.AddRange(_querySubcategoryDatabaseResults.Select(i => new MixedResultItem
                        {
                            Caption = i.Caption,
                            Checked = i.Checked,
                            DefaultChecked = i.DefaultChecked,
                            Id = i.Id,
                            Name = i.Value,
                            Path = i.Database,
                            Size = -1,
                            Warning = i.Warning,
                            OriginalType = typeof(DatabaseResultItem)
                        }));
                        _querySubcategoryDatabaseResults = null;
                    }

                    if (_querySubcategoryStartupResults != null)
                    {
                        // Startup items have no path, so Path is null; the export prints only Name
                        // for them.
                        items.AddRange(_querySubcategoryStartupResults.Select(i => new MixedResultItem
                        {
                            Caption = i.Caption,
                            Checked = i.Checked,
                            DefaultChecked = i.DefaultChecked,
                            Id = i.Id,
                            Name = i.Name,
                            Path = null,
                            Size = -1,
                            Warning = i.Warning,
                            OriginalType = typeof(StartupResultItem)
                        }));
                        _querySubcategoryStartupResults = null;
                    }

                    // All merged items are cast to T at once; T is MixedResultItem in this branch.
                    response.Items.AddRange(items.Cast<T>());
                }

                Log.Spam(LogModule.ResultItemsService,
                         MethodBase.GetCurrentMethod().Name + " " + typeof(T).Name + " > " + response.Response);

                return response;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.ResultItemsService, string.Format("Unknown error in {0}-{1}: {2}", MethodBase.GetCurrentMethod().Name, typeof(T).Name, ex.Message));
                return new QuerySubcategoryItemsResponseByType<T>
                       {
                           Response = EResponse.Finished,
                           Items = new List<T>(0)
                       };
            }
        }

        #region Export of items in subcategory
        private Thread _categoryExportListThread;

        /// <summary>
        /// Writes a checkbox-style text list of one subcategory's items to ExportFileName in a
        /// background job. Category, Subcategory and ExportFileName must be non-blank, Busy is
        /// answered while a previous export runs, and GetStatusExportCategoryItems reports when it
        /// ends.
        /// </summary>
        public DefaultResponse ExportCategoryItems(ExportCategoryItemsArgs args)
        {
            var response = new DefaultResponse();
            if (string.IsNullOrWhiteSpace(args.Category) || string.IsNullOrWhiteSpace(args.Subcategory)|| string.IsNullOrWhiteSpace(args.ExportFileName))
            {
                response.Response = EResponse.InvalidArgument;
                Log.Error(LogModule.ResultItemsService, MethodBase.GetCurrentMethod().Name + " - Passed arguments are invalid");
                return response;
            }
            if (!QueryIsBusy(_categoryExportListThread))
            {
                Log.Info(LogModule.ResultItemsService,
                    MethodBase.GetCurrentMethod().Name + " -> Execute");
                _categoryExportListThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QUERY_THREAD_PRIORITY, () =>
                {
                    var categoryArgs = new CategoryArgs
                    {
                        Category = args.Category,
                        Subcategory = args.Subcategory
                    };
                    // Runs the subcategory query through its public entry, sharing its thread and
                    // lists with ordinary callers. If that query is already busy, the export logs
                    // an error and ends without writing anything.
                    if (QuerySubcategoryItems(categoryArgs).Response != EResponse.Success)
                    {
                        Log.Error(LogModule.ResultItemsService, MethodBase.GetCurrentMethod().Name + " - Could not get items from db");
                        return;
                    }

                    //wait another 10s for completion
                    int timeout = 10000;
                    // Polls every 10 ms while taking 10 off 10000, so at most 1000 polls, about
                    // ten seconds plus the time of each call; the loop stops as soon as Finished
                    // is seen.
                    StatusQueryItemsResponse statusQuerySubcategoryItems = GetItemTypeQuerySubcategoryItems();
                    while (statusQuerySubcategoryItems.Response != EResponse.Finished && timeout > 0)
                    {
                        Thread.Sleep(10);
                        timeout -=10;
                        statusQuerySubcategoryItems = GetItemTypeQuerySubcategoryItems();
                    }

                    IEnumerable<ResultItem> resultItems = null;
                    // The detected type decides which getter runs. That getter consumes the lists,
                    // so another caller polling the same load afterwards gets nothing.
                    switch (statusQuerySubcategoryItems.ItemType)
                    {
                        case ResultItemType.FileResult :
                            resultItems = GetQuerySubcategoryItemsByType<FileResultItem>().Items;
                            break;
                        case ResultItemType.RegistryResult :
                            resultItems = GetQuerySubcategoryItemsByType<RegistryResultItem>().Items;
                            break;
                        case ResultItemType.DatabaseResult :
                            resultItems = GetQuerySubcategoryItemsByType<DatabaseResultItem>().Items;
                            break;
                        case ResultItemType.StartupResult :
                            resultItems = GetQuerySubcategoryItemsByType<StartupResultItem>().Items;
                            break;
                        case ResultItemType.MixedResult :
                            resultItems = GetQuerySubcategoryItemsByType<MixedResultItem>().Items;
                            break;
                    }

                    // Null only when the item type matched none of the five cases; an empty item
                    // list still produces an empty file.
                    if (resultItems == null)
                    {
                        Log.Error(LogModule.ResultItemsService, MethodBase.GetCurrentMethod().Name + " - Could not get items from db");
                        return;
                    }
                    // Each item becomes one line, starting "[X] " when checked and "[ ] " when
                    // not.
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in resultItems)
                    {
                        FileResultItem fileResultItem = item as FileResultItem;
                        if (fileResultItem != null)
                        {
                            // File lines join Path and FileName with Path.Combine. Example: Path
                            // "C:\Temp" and FileName "a.log", checked, give "[X] C:\Temp\a.log".
                            sb.AppendLine("[" + (item.Checked ? "X" : " ") + "] " + Path.Combine(fileResultItem.Path, fileResultItem.FileName));
                        }
                        else
                        {
                            RegistryResultItem registryResultItem = item as RegistryResultItem;
                            if (registryResultItem != null)
                            {
                                // Registry lines print the key, a space, then the item.
                                sb.AppendLine("[" + (item.Checked ? "X" : " ") + "] " + string.Format("{0} {1}", registryResultItem.Key, registryResultItem.Item));
                            }
                            else
                            {
                                DatabaseResultItem databaseResultItem = item as DatabaseResultItem;
                                if (databaseResultItem != null)
                                {
                                    // Database lines print the database, a space, then the value.
                                    sb.AppendLine("[" + (item.Checked ? "X" : " ") + "] " + databaseResultItem.Database + " " + databaseResultItem.Value);
                                }
                                else
                                {
                                    StartupResultItem startupResultItem = item as StartupResultItem;
                                    if (startupResultItem != null)
                                    {
                                        // Startup lines print the name followed by the publisher
                                        // in parentheses, for example "[ ] Updater (Publisher)".
                                        sb.AppendLine("[" + (item.Checked ? "X" : " ") + "] " + startupResultItem.Name + " (" + startupResultItem.Publisher + ")");
                                    }
                                    else
                                    {
                                        MixedResultItem mixedResultItem = item as MixedResultItem;
                                        if (mixedResultItem != null)
                                        {
                                            // Mixed items default to "Path Name", which fits
                                            // registry and database entries; files use
                                            // Path.Combine, and startup items print Name alone
                                            // because their Path is null.
                                            var name = string.Format("{0} {1}", mixedResultItem.Path, mixedResultItem.Name);
                                            if (mixedResultItem.OriginalType == typeof(FileResultItem))
                                            {
                                                name = Path.Combine(mixedResultItem.Path, mixedResultItem.Name);
                                            }
                                            else if (mixedResultItem.OriginalType == typeof(StartupResultItem))
                                            {
                                                name = mixedResultItem.Name;
                                            }
                                            sb.AppendLine("[" + (item.Checked ? "X" : " ") + "] " + name);

                                        }
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        // A write failure is only logged. The worker still ends normally, so the
                        // status poll reports Finished either way.
                        FileSystemBackend.WriteAllText(args.ExportFileName, sb.ToString());
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.ResultItemsService, MethodBase.GetCurrentMethod().Name + " - Could not write export list to drive: " + ex.Message);
                    }

                    return;
                });
                response.Response = EResponse.Success;

            }
            else
            {
                Log.Info(LogModule.ResultItemsService,
                    "QuerySubcategoryExportList <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
            }

            return response;
        }

        /// <summary>
        /// Reports only whether the export thread is running; it cannot tell a written file from an
        /// export that logged an error.
        /// </summary>
        public DefaultResponse GetStatusExportCategoryItems()
        {
            return new DefaultResponse { Response = QueryIsBusy(_categoryExportListThread) ? EResponse.Pending : EResponse.Finished };
        }
        #endregion
        
        #region Modifying of checked values

        /// <summary>
        /// Returns the dispatcher for item-level changes in one subcategory, creating it on first
        /// use with the select-all handler and the single-item handler.
        /// </summary>
        private SelectionDispatcher GetItemsSelectionDispatcher(CategoryArgs args)
        {
            // The key is "ITEMS" plus category plus subcategory; for example, category "Web" and
            // subcategory "Cache" give "ITEMSWebCache". Separate keys give each subcategory its
            // own queue.
            var res = "ITEMS" + args.Category + args.Subcategory;
            if(!_selectionDispatchers.ContainsKey(res))
            {
                _selectionDispatchers.Add(res, new SelectionDispatcher());
                _selectionDispatchers[res].ChangeSeveralItems = DoSetSubcategoryItemsChecked;
                _selectionDispatchers[res].ChangeSingleItem = DoSetItemChecked;
            }

            return _selectionDispatchers[res];
        }

        /// <summary>
        /// Returns the dispatcher for category or subcategory flags; the "CATEGORY" prefix keeps it
        /// apart from the item dispatcher of the same pair.
        /// </summary>
        private SelectionDispatcher GetCategorySelectionDispatcher(CategoryArgs args)
        {
            var res = "CATEGORY" + args.Category + args.Subcategory;
            if (!_selectionDispatchers.ContainsKey(res))
            {
                _selectionDispatchers.Add(res, new SelectionDispatcher());
                // Set only on category dispatchers; its effect depends on SelectionDispatcher.
                _selectionDispatchers[res].WaitLastSelectAllEnd = true;
                // The handler is fixed when the dispatcher is created and depends only on whether
                // Subcategory is empty, not on which public method queued the selection.
                if (string.IsNullOrEmpty(args.Subcategory))
                {
                    _selectionDispatchers[res].ChangeSeveralItems = DoSetCategoryChecked;
                }
                else
                {
                    _selectionDispatchers[res].ChangeSeveralItems = DoSetSubcategoryChecked;

                }
            }

            return _selectionDispatchers[res];
        }

        #region Category & Subcategory
        /// <summary>
        /// Queues a whole-category flag change and returns Success at once. The write happens later
        /// in the dispatcher's handler, and GetStatusSetCategoryItemsChecked shows when all queues
        /// are drained.
        /// </summary>
        public DefaultResponse SetCategoryChecked(SetCategoryCheckedArgs args)
        {
            Log.Info(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " " + args.Category+"="+args.Value, false);

            //To avoid that many DispatchCalls (very high load), we'll make a cyclic thread

            GetCategorySelectionDispatcher(args).Add(new Selection()
            {
                SelectionType = SelectionType.AllItems,
                Value = args.Value,
                Args = args
            });

            return new DefaultResponse { Response = EResponse.Success };
        }
        /// <summary>
        /// Same queueing as SetCategoryChecked; a non-empty Subcategory routes the change to
        /// DoSetSubcategoryChecked.
        /// </summary>
        public DefaultResponse SetSubcategoryChecked(SetCategoryCheckedArgs args)
        {
            Log.Info(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " " + args.Category + ":" + args.Subcategory + "=" + args.Value, false);

            //To avoid that many DispatchCalls (very high load), we'll make a cyclic thread
            
            GetCategorySelectionDispatcher(args).Add(new Selection()
            {
                SelectionType = SelectionType.AllItems,
                Value = args.Value,
                Args = args
            });

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Category handler: records the flag in each table's store for every subcategory found
        /// there, then sets Checked on the category's cache entry. The terminated flag is not
        /// consulted.
        /// </summary>
        private void DoSetCategoryChecked(object arguments, ref bool terminated)
        {
            SetCategoryCheckedArgs args = arguments as SetCategoryCheckedArgs;

            //Get subcategory pairs of cat and select true for each of them..
            //Workaround for "special cases" (boot item category)
            if (!args.Category.Equals("STR_CAT_BOOT_ITEMS"))
            {

                // For the boot category the store loop is skipped and only the cache entry below
                // changes.
                foreach (var table in _tables)
                {

                    // Grouping by RuleSubcategory gives one row per distinct subcategory of this
                    // category in the table.
                    DatabaseBackendExecuteResults results = DatabaseService.CustomSelect(
                        string.Format("SELECT * FROM {0} WHERE RuleCategory = @0 GROUP BY RuleSubcategory", table.TableName),
                        new List<string> { args.Category });

                    if (results.Any())
                    {
                        foreach (var entry in results)
                        {
                            // Store keys are category and subcategory concatenated. Example:
                            // category "Web" with subcategories "Cache" and "Cookies" sets
                            // "WebCache" and "WebCookies".
                            table.CheckedStore.SetCategory(args.Category + entry["RuleSubcategory"], args.Value);
                        }
                    }

                }
            }


            // The category-only overload of UpdateEntry is applied once, after all tables are
            // processed.
            ResultItemsCache.UpdateEntry(DatabaseService, args.Category, new Dictionary<string, string>
            {
                {
                    "Checked", TableHelper.FromBool(args.Value)
                }
            });
        }

        /// <summary>
        /// Runs on a category dispatcher. A normal subcategory stores its flag in the first table
        /// that holds rows for it, and the loop stops there. A boot subcategory has no table rows,
        /// so its flag is upserted straight into CleanerUnchecked, with EntryKey as the match key.
        /// </summary>
        private void DoSetSubcategoryChecked(object arguments, ref bool terminated)
        {
            SetCategoryCheckedArgs args = arguments as SetCategoryCheckedArgs;
            //Workaround for "special cases" (boot item category)
            if (!args.Category.Equals("STR_CAT_BOOT_ITEMS") &&
                !args.Subcategory.Equals("STR_CAT_BOOT_ITEMS"))
            {

                // The table branch needs both names to differ from "STR_CAT_BOOT_ITEMS"; if either
                // one matches it, the boot branch below runs.
                foreach (ScannerTables table in _tables)
                {
                    DatabaseBackendExecuteResults results = DatabaseService.Select(table.TableName, new Dictionary<string, string>
                                                              {
                                                                  {"RuleCategory", args.Category},
                                                                  {"RuleSubcategory", args.Subcategory}
                                                              });
                    if (results.Any())
                    {
                        // With the table order file, registry, database, a subcategory present in
                        // two tables records its flag only in the earlier one.
                        table.CheckedStore.SetCategory(args.Category + args.Subcategory, args.Value);
                        break;
                    }
                }

            }
            else
            {
                //boot item special case
                string setting = args.Category + args.Subcategory;
                // The first list holds the row to write, the second the key columns used to find
                // an existing row.
                DatabaseService.BulkUpdateInsert("CleanerUnchecked", new List<Dictionary<string, string>>
                {
                      new Dictionary<string, string>
                    {
                        {
                            // ContentType is written as the fixed value "3", and Source as the
                            // store's SourceUser constant.
                            CleanerUncheckedTableColumn.ContentType.ToString(),
                            "3"
                        },
                        {
                            CleanerUncheckedTableColumn.EntryKey.ToString(),
                            setting
                        },                        
                        {
                            CleanerUncheckedTableColumn.Source.ToString(),
                            CleanerCheckedStore.SourceUser
                        },
                        {
                            CleanerUncheckedTableColumn.Checked.ToString(),
                            TableHelper.FromBool(args.Value)
                        }
                    }
                },
                new List<Dictionary<string, string>>
                {
                    new Dictionary<string, string>
                    {
                        {
                            CleanerUncheckedTableColumn.EntryKey.ToString(),
                            setting
                        }
                    }
                });
            }

            // The subcategory's cache entry is updated in both branches, after the store or
            // CleanerUnchecked write.
            ResultItemsCache.UpdateEntry(DatabaseService, args.Category, args.Subcategory, new Dictionary<string, string>
            {
                {
                    "Checked", TableHelper.FromBool(args.Value)
                }
            });
        }
        #endregion

        #region ItemsList
        /// <summary>
        /// Queues a select-all or deselect-all for one subcategory's items, optionally narrowed by
        /// the Contains text, and returns Success before any row changes.
        /// </summary>
        public DefaultResponse SetAllSubcategoryItemsChecked(SetCategoryItemsCheckedArgs args)
        {
            Log.Info(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " " + args.Category + ":" + args.Subcategory + "=" + args.Value, false);

            //To avoid that many DispatchCalls (very high load), we'll make a cyclic thread
            var dispatcher = GetItemsSelectionDispatcher(args);
            dispatcher.Add(new Selection()
                           {
                               SelectionType = SelectionType.AllItems,
                               Value = args.Value,
                               Contains = args.Contains,
                               Args = args
                           });            

            return new DefaultResponse {Response = EResponse.Success};
        }

        /// <summary>
        /// Select-all handler for item dispatchers; both the boot path and the table path run after
        /// the cache update below.
        /// </summary>
        private void DoSetSubcategoryItemsChecked(object arguments, ref bool terminated)
        {
            SetCategoryItemsCheckedArgs args = arguments as SetCategoryItemsCheckedArgs;
            // The cache counters are set before any item is changed. "?TotalSize" and
            // "?TotalItems" are written as strings; this handler relies on UpdateEntry treating
            // them as references to those columns, so selecting all copies the totals and
            // deselecting writes 0. A filtered select-all marks the counters stale with -1.
            ResultItemsCache.UpdateEntry(DatabaseService, args.Category, args.Subcategory, new Dictionary<string, string>
            {
                {
                    "CheckedSize", !string.IsNullOrEmpty(args.Contains) ? "-1" : args.Value ? "?TotalSize" : "0"
                },
                {
                    "CheckedItems", !string.IsNullOrEmpty(args.Contains) ? "-1" : args.Value ? "?TotalItems" : "0"
                }
            });
            //Workaround for "special cases" (boot item category)
            if (args.Category.Equals("STR_CAT_BOOT_ITEMS") &&
                args.Subcategory.Equals("STR_CAT_BOOT_ITEMS"))
            {
                // Boot path: every boot item passing IsSafeBootItem gets the new flag and is
                // written back. This path does not consult the terminated flag.
                BootStoreGetItemsResponse itemIdsResponse = BootStore.GetItems(
                    new BootStoreGetClearItemsArgs
                    {
                        Location = BootStoreLocation.DefaultStore
                    });
                if (itemIdsResponse.ItemIds != null)
                {
                    foreach (long id in itemIdsResponse.ItemIds)
                    {
                        BootStoreItemResponse itemResponse = BootStore.GetItem(new BootStoreGetDeleteArgs
                        {
                            Location = BootStoreLocation.DefaultStore,
                            ItemId = id
                        });

                        if (CleanerCommonUtils.IsSafeBootItem(itemResponse.Item))
                        {
                            itemResponse.Item.IsChecked = args.Value;
                            BootStore.UpdateItem(new BootStoreAddUpdateArgs
                            {
                                Location = BootStoreLocation.DefaultStore,
                                Item = itemResponse.Item
                            });
                        }
                    }
                }
                return;
            }

            //The regular case (all other categories):
            Dictionary<string, string> args1 = new Dictionary<string, string>()
                                                {
                                                    {"RuleCategory", args.Category},
                                                    {"RuleSubcategory", args.Subcategory}
                                                };

            foreach (ScannerTables table in _tables)
            {
                DatabaseBackendExecuteResults results;
                // Without a filter, a plain select on category and subcategory is used; with one,
                // a hand-built query adds a LIKE test on two columns.
                if (string.IsNullOrEmpty(args.Contains))
                {
                    results = DatabaseService.Select(table.TableName, args1);
                }
                else
                {
                    // Category, subcategory and the two patterns are bound as parameters @0 to @3,
                    // in that order.
                    string customSQL = "SELECT * FROM " + table.TableName + " WHERE RuleCategory = @0 AND RuleSubcategory = @1";
                    // Each table tests its own pair of text columns: FileName or Path, Key or
                    // Item, and Database or Value.
                    if (table.TableName == "CleanerFileItems")
                    {
                        customSQL += " AND (FileName Like @2";
                        customSQL += " OR Path Like @3)";
                    }
                    if (table.TableName == "CleanerRegistryItems")
                    {
                        customSQL += " AND (Key Like @2";
                        customSQL += " OR Item Like @3)";
                    }
                    if (table.TableName == "CleanerDatabaseItems")
                    {
                        customSQL += " AND (Database Like @2";
                        customSQL += " OR Value Like @3)";
                    }
                    // Wrapping the text in % on both sides matches it anywhere in the column.
                    // Example: Contains "tmp" gives "%tmp%", which matches "C:\tmp\x" and "a.tmp".
                    string pattern = "%" + args.Contains + "%";
                    results = DatabaseService.CustomSelect(customSQL, new List<string> { args.Category,args.Subcategory, pattern, pattern });

                }
                if (results.Any())
                {

                    foreach (var dictResult in results)
                    {
                        // Checked before each row. A termination request stops the handler
                        // mid-table, leaving earlier rows updated and skipping the store update
                        // for this and every later table.
                        if (terminated)
                        {
                            return;
                        }
                        // One update per row, keyed by its Id.
                        DatabaseService.Update(table.TableName,
                            new Dictionary<string, string>
                                {
                                    {"UserChecked", TableHelper.FromBool(args.Value)}
                                },
                            new Dictionary<string, string>
                                {
                                    {"Id", dictResult["Id"]}
                                });
                    }
                    // The store receives the whole matched result set once that table's rows are
                    // written.
                    table.CheckedStore.SetAllItems(results, args.Value);
                }
            }


        }
        /// <summary>
        /// Pending while any dispatcher, for any category, subcategory or item queue, is busy.
        /// </summary>
        public DefaultResponse GetStatusSetCategoryItemsChecked()
        {
            return new DefaultResponse
                       {
                           Response = _selectionDispatchers.Any(item => item.Value.IsBusy()) ? EResponse.Pending : EResponse.Finished
                       };
        }

        /// <summary>
        /// Queues a single-item change on the item dispatcher of the item's category and
        /// subcategory, so it is ordered with select-all changes for that subcategory.
        /// </summary>
        public DefaultResponse SetItemChecked(SetItemCheckedArgs args)
        {
            Log.Info(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " " + args.Id + "=" + args.Value, false);

            GetItemsSelectionDispatcher(args).Add(new Selection()
                                       {
                                           SelectionType = SelectionType.SingleItem,
                                           Value = args.Value,
                                           Args = args
                                       });
            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Single-item handler; it takes no terminated flag, and every failure falls through to the
        /// error log at the end.
        /// </summary>
        private void DoSetItemChecked(object arguments)
        {
            SetItemCheckedArgs args = arguments as SetItemCheckedArgs;
            
            bool ok = false;
            //Workaround for "special cases" (boot item category)
            if (args.ItemContent == (int)CleanerItemContent.StartupItem)
            {
                // Boot path: the item is read by Id from the default store, its flag changed, and
                // the item written back.
                BootStoreItemResponse currentItem = BootStore.GetItem(
                    new BootStoreGetDeleteArgs
                        {
                            Location = BootStoreLocation.DefaultStore,
                            ItemId = args.Id
                        });
                if (currentItem != null && currentItem.Response == EResponse.Success)
                {
                    currentItem.Item.IsChecked = args.Value;
                    ok = (BootStore.UpdateItem(new BootStoreAddUpdateArgs
                                                                  {
                                                                      Location = BootStoreLocation.DefaultStore,
                                                                      Item = currentItem.Item
                                                                  }).Response == EResponse.Success);
                }
                if (ok)
                {
                    // After a successful write the boot category's CheckedItems counter moves by
                    // one. Example: 5 becomes 6 with Value true, or 4 with false; CheckedSize is
                    // written as 0.
                    long checkedItems =
                        TableHelper.ToLong(
                            ResultItemsCache.GetEntry(DatabaseService, "STR_CAT_BOOT_ITEMS", "STR_CAT_BOOT_ITEMS")[
                                CleanerItemsCacheTableColumn.CheckedItems.ToString()]);
                    checkedItems += args.Value ? 1 : -1;
                    ResultItemsCache.UpdateEntry(DatabaseService, "STR_CAT_BOOT_ITEMS", "STR_CAT_BOOT_ITEMS", new Dictionary<string, string>
                    {
                        {
                            "CheckedSize", "0"
                        },
                        {
                            "CheckedItems",
                             checkedItems.ToString()
                        }
                    });
                    return;
                }
            }
            else
            {
                //The regular case:
                ScannerTables table = _tables.FirstOrDefault(item => item.Type == (CleanerItemContent)args.ItemContent);
                DatabaseBackendExecuteResults results = null;
                // An ItemContent matching no table entry leaves table null and ends at the error
                // log.
                if (table != null)
                {
                    results = DatabaseService.Select(table.TableName, new Dictionary<string, string>
                                                              {
                                                                  {"Id", args.Id.ToString()}
                                                              });

                    if (results.Any())
                    {
                        // The store is told first, keyed by the row's EntryKey, and the row's
                        // UserChecked is written next.
                        table.CheckedStore.SetItem(results[0]["EntryKey"], args.Value);
                        ok = DatabaseService.Update(table.TableName,
                                                    new Dictionary<string, string>
                                                        {
                                                            {"UserChecked", TableHelper.FromBool(args.Value)}
                                                        },
                                                    new Dictionary<string, string>
                                                        {
                                                            {"Id", args.Id.ToString()}
                                                        });
                    }

                    if (ok)
                    {
                        // The counters are set to -1 rather than adjusted, so the next summary run
                        // rebuilds the cache.
                        ResultItemsCache.UpdateEntry(DatabaseService, results[0]["RuleCategory"], results[0]["RuleSubcategory"], new Dictionary<string, string>
                        {
                            {
                                "CheckedSize", "-1" //recalculate
                            },
                            {
                                "CheckedItems", "-1"
                            }
                        });
                        return;
                    }
                }
            }
            Log.Error(LogModule.ResultItemsService,
                      MethodBase.GetCurrentMethod().Name + " - Could not un-/check item");

        }

        /// <summary>
        /// Synchronous bulk change: every row in the content type's table whose PropertyName column
        /// equals PropertyValue gets the new UserChecked value. Startup items are refused with
        /// Failed.
        /// </summary>
        public SetItemsCheckedResponse SetItemsChecked(SetItemsCheckedArgs args)
        {
            Log.Info(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " < " + GetType().Name + "> " + args.PropertyName + "=" + args.PropertyValue, false);

            SetItemsCheckedResponse response = new SetItemsCheckedResponse();
            //Workaround for "special cases" (boot item category)
            if (args.ItemContent == (int)CleanerItemContent.StartupItem)
            {
                response.Response = EResponse.Failed;
                return response;
            }

            //The regular case:
            ScannerTables table = _tables.FirstOrDefault(item => item.Type == (CleanerItemContent)args.ItemContent);
            // The caller's column name is the filter key here and the match key of the later
            // Update.
            DatabaseBackendExecuteResults results = DatabaseService.Select(table.TableName, new Dictionary<string, string>
                                                          {
                                                              {args.PropertyName, args.PropertyValue}
                                                          });
            int changedCount = 0;
            long changedSize = 0;
            if (results.Any())
            {
                foreach (var entry in results)
                {
                    // Only rows whose flag actually changes are counted and sent to the store.
                    // Example: three matched rows, two flipping with FileSize 100 and 50, give
                    // ChangedCount 2 and ChangedSize 150.
                    if (TableHelper.ToBool(entry["UserChecked"]) != args.IsChecked)
                    {
                        changedCount++;
                        // Rows without a FileSize column add nothing to the size.
                        if (entry.ContainsKey("FileSize"))
                        {
                            changedSize += TableHelper.ToLong(entry["FileSize"]);
                        }
                        table.CheckedStore.SetItem(entry["EntryKey"], args.IsChecked);
                    }
                }
                // One update covers every matched row, including those already in the requested
                // state.
                if (DatabaseService.Update(table.TableName,
                                            new Dictionary<string, string>
                                                    {
                                                        {"UserChecked", TableHelper.FromBool(args.IsChecked)}
                                                    },
                                            new Dictionary<string, string>
                                                    {
                                                        {args.PropertyName, args.PropertyValue}
                                                    }))
                {
                    // Only the first matched row's category and subcategory are marked for
                    // recalculation.
                    ResultItemsCache.UpdateEntry(DatabaseService, results[0]["RuleCategory"], results[0]["RuleSubcategory"],
                        new Dictionary<string, string>
                        {
                            {
                                "CheckedSize", "-1"
                            },
                            {
                                "CheckedItems","-1"
                            }
                        });
                    response.Response = EResponse.Success;
                    response.ChangedCount = changedCount;
                    response.ChangedSize = changedSize;
                    return response;
                }
            }
            // Reached when no rows matched or the update returned false.
            response.Response = EResponse.Failed;
            return response;
        }

        #endregion

        #region General Functions

        #region Reset the results!
        /// <summary>
        /// Resets every store's category defaults with false as the argument, then rebuilds the
        /// whole cache; always answers Success.
        /// </summary>
        public DefaultResponse ResetAllCategoriesChecked()
        {
            Log.Info(LogModule.ResultItemsService,
                "ResetAllCategoryChecked <" + GetType().Name + ">");

            foreach (ScannerTables table in _tables)
            {
                table.CheckedStore.SetDefaultCategories(false);
            }
            ResultItemsCache.Rebuild(DatabaseService);

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Returns one subcategory's items to their rule defaults in each table holding rows for
        /// it, then rebuilds the cache if any update succeeded.
        /// </summary>
        public DefaultResponse ResetAllSubcategoryItemsChecked(CategoryArgs args)
        {
            Log.Info(LogModule.ResultItemsService,
                MethodBase.GetCurrentMethod().Name + " " + args.Category + ":" + args.Subcategory);

            bool res = false;
            foreach (ScannerTables table in _tables)
            {
                Dictionary<string, string> args1 = new Dictionary<string, string>()
                                                       {
                                                           {"RuleCategory", args.Category},
                                                           {"RuleSubCategory", args.Subcategory}
                                                       };

                if (DatabaseService.Select(table.TableName, args1).Any())
                {
                    // "?RuleChecked" uses the same "?" column form as the cache totals, taking
                    // each row's RuleChecked value. res stays true once any table's update returns
                    // true.
                    res = DatabaseService.Update(table.TableName,
                        new Dictionary<string, string>
                            {
                                {"UserChecked", "?RuleChecked"}
                            },
                        new Dictionary<string, string>
                            {
                                {"RuleCategory", args.Category},
                                {"RuleSubcategory", args.Subcategory}
                            }) || res;
                }
            }
            // When no update succeeded, the cache is left untouched and Failed is returned.
            if (res)
            {
                ResultItemsCache.Rebuild(DatabaseService);
            }
            else
            {
                Log.Error(LogModule.ResultItemsService,
                    MethodBase.GetCurrentMethod().Name + " - Cound not reset items");
            }

            return new DefaultResponse { Response = res ? EResponse.Success : EResponse.Failed };
        }
        #endregion

        /// <summary>
        /// Totals the current selection. Only cache rows with Checked "1" count, and each goes
        /// through ValidateEntry before its CheckedItems or CheckedSize is read.
        /// </summary>
        public GetSelectedInfoResponse GetSelectedInfo()
        {
            long itemsCount = 0;
            long itemsSize = 0;
            try
            {
                DatabaseBackendExecuteResults results = ResultItemsCache.GetAllCategories(DatabaseService);
                // Example: rows (Checked "1", CheckedItems 4), (Checked "0", CheckedItems 9) and
                // (Checked "1", CheckedItems 2) give 6. ValidateEntry runs once per checked row in
                // each of the two sums.
                itemsCount = results.Where(category => category[CleanerItemsCacheTableColumn.Checked.ToString()] == "1")
                    .Sum(category => TableHelper.ToLong(ResultItemsCache.ValidateEntry(DatabaseService, category)[CleanerItemsCacheTableColumn.CheckedItems.ToString()]));

                itemsSize = results.Where(category => category[CleanerItemsCacheTableColumn.Checked.ToString()] == "1")
                    .Sum(category => TableHelper.ToLong(ResultItemsCache.ValidateEntry(DatabaseService, category)[CleanerItemsCacheTableColumn.CheckedSize.ToString()]));

                Log.Info(LogModule.ResultItemsService,
                    string.Format("Selected items info: items = {0}, size ={1}", itemsCount, itemsSize));

            }
            catch (Exception ex)
            {
                //Something went wrong - no statistics about selected stuff available..
                Log.Info(LogModule.ResultItemsService,
                    "Not statistics about checked items found: " + ex.Message);

                // Any exception, including a null results list reaching Where, ends in Failed.
                return new GetSelectedInfoResponse
                {
                    Response = EResponse.Failed
                };
            }

            var response = new GetSelectedInfoResponse
            {
                ItemsCount = itemsCount,
                ItemsSize = itemsSize
            };

            return response;
        }

        /// <summary>
        /// A null thread means the query was never started and counts as idle. The field's value is
        /// copied into the parameter, so the ref call can only change that copy, not the field.
        /// </summary>
        private bool QueryIsBusy(Thread queryThread)
        {
            if (queryThread == null)
            {
                return false;
            }
            return CleanerCommonUtils.ThreadIsBusy(ref queryThread);
        }

        #endregion

        #region Manually exclude items
        /// <summary>
        /// Removes items from the results by type; boot entries are removed from the BootStore. A
        /// failed delete returns Failed with earlier deletions kept.
        /// </summary>
        public DefaultResponse ExcludeItemFromResult(ExcludeArgs args)
        {
            // Each entry pairs an exclusion type with the ids to remove. Entries run in order, and
            // the first failure returns at once, skipping the cache rebuild.
            foreach (var pair in args.ItemsToExclude)
            {
                switch (pair.Key)
                {
                    case ExclusionType.Boot:
                        //There is no table, BootStore is used
                        try
                        {
                            // BeginUpdate and EndUpdate bracket the deletions; EndUpdate sits in
                            // finally so it runs even if DeleteItem throws, and the delete
                            // responses are not checked.
                            BootStore.BeginUpdate(new BootStoreBeginEndUpdateArgs
                            {
                                Location = BootStoreLocation.DefaultStore
                            });

                            foreach (var i in pair.Value)
                            {
                                BootStore.DeleteItem(new BootStoreGetDeleteArgs
                                {
                                    ItemId = i,
                                    Location = BootStoreLocation.DefaultStore
                                });
                            }


                        }
                        finally
                        {
                            BootStore.EndUpdate(new BootStoreBeginEndUpdateArgs
                            {
                                Location = BootStoreLocation.DefaultStore
                            });
                        }
                        break;
                    case ExclusionType.File:
                        string tableName = "CleanerFileItems";
                        // Each id becomes a one-column row under the Id column name, which
                        // BulkDelete matches on.
                        List<Dictionary<string, string>> items = pair.Value.Select(item => new Dictionary<string, string>
                                                                                {
                                                                                    {CleanerFileItemsColumn.Id.ToString(),item.ToString()}
                                                                                }).ToList();

                        if (!DatabaseService.BulkDelete(tableName, items))
                        {
                            Log.Error(LogModule.ResultItemsService, "error while executing sql query: " + MethodBase.GetCurrentMethod().Name);
                            return new DefaultResponse { Response = EResponse.Failed };
                        }
                        

                        break;
                    case ExclusionType.Registry:
                        // Registry rows are deleted the same way, using the Id column name from
                        // the file-items column enum.
                        tableName = "CleanerRegistryItems";
                        items = pair.Value.Select(item => new Dictionary<string, string>
                                                                                {
                                                                                    {CleanerFileItemsColumn.Id.ToString(),item.ToString()}
                                                                                }).ToList();

                        if (!DatabaseService.BulkDelete(tableName, items))
                        {
                            Log.Error(LogModule.ResultItemsService, "error while executing sql query: " + MethodBase.GetCurrentMethod().Name);
                            return new DefaultResponse { Response = EResponse.Failed };
                        }



                        break;
                    // Database and Startup exclusions share this branch and both delete by Id from
                    // CleanerDatabaseItems.
                    case ExclusionType.Database:
                    case ExclusionType.Startup:
                        tableName = "CleanerDatabaseItems";
                        items = pair.Value.Select(item => new Dictionary<string, string>
                                                                                {
                                                                                    {CleanerFileItemsColumn.Id.ToString(),item.ToString()}
                                                                                }).ToList();

                        if (!DatabaseService.BulkDelete(tableName, items))
                        {
                            Log.Error(LogModule.ResultItemsService, "error while executing sql query: " + MethodBase.GetCurrentMethod().Name);
                            return new DefaultResponse { Response = EResponse.Failed };
                        }
                        break;
                    // Any other exclusion type answers Failed, and deletions from earlier entries
                    // remain.
                    default:
                        return new DefaultResponse { Response = EResponse.Failed };
                }

            }
            // After all deletions the cache is rebuilt. The boot category entry is then set from
            // the boot scan's count of unoptimized safe items, with -1 passed as the second value.
            ResultItemsCache.Rebuild(DatabaseService);
            BootScanGetStatusResponse status = BootScan.GetStatus();
            ResultItemsCache.UpdateBootItemsCategory(DatabaseService, status.UnoptimizedSafeItemsCount, -1);
            return new DefaultResponse { Response = EResponse.Success };
        }
        #endregion
#endregion
    }
}
