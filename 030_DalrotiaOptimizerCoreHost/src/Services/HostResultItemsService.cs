/*
 * Serves the cleaner's scan results from the database and the boot store, and records which items
 * the user has checked. Each query operation starts one low-priority background thread that writes
 * its output to a private field. A matching Get method reports Busy while that thread runs. Once
 * Done, it hands over the stored result and clears it, so each result can be collected once. Check
 * and uncheck requests for categories or item sets are queued on per-key SelectionDispatcher
 * objects, whose callbacks update the item tables, each table's CleanerCheckedStore and the
 * per-subcategory totals kept by ResultItemsCache. Item-level edits outside the boot store mark
 * those totals with -1, and later summaries rebuild or validate them.
 */
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Common.Native;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes.ESC;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class HostResultItemsService : HostBaseService, IResultItemsServiceHost
    {
        /// <summary>
        /// Pairs one item table in the database with its content kind and its own
        /// CleanerCheckedStore; the store is initialised from the Container setter and afterwards
        /// receives the selection changes this service makes to that table's rows.
        /// </summary>
        private class ScannerTables
        {
            /// <summary>
            /// Used directly in Select, Update, BulkDelete and hand-built SQL, and several methods
            /// compare it against these literal names to choose column mappings, so renaming an
            /// entry here alone changes which branch runs.
            /// </summary>
            public string TableName;
            /// <summary>
            /// Matched by its integer value against args.ItemContent in DoSetItemChecked and
            /// SetItemsChecked to find the table that holds an item.
            /// </summary>
            public CleanerItemContent Type;
            /// <summary>
            /// Readonly and created with the entry, so each table keeps one store for the service's
            /// lifetime; Init is called on it each time Container is assigned a non-null value.
            /// </summary>
            public readonly CleanerCheckedStore CheckedStore = new CleanerCheckedStore();
        }

        #region Constants

        /// <summary>
        /// Every query and export thread started in this class uses this priority, so these
        /// database reads are scheduled behind normal-priority threads.
        /// </summary>
        private const ThreadPriority QUERY_THREAD_PRIORITY = ThreadPriority.Lowest;

        #endregion

        #region Private Members

        /// <summary>
        /// Fixed list of the three item tables in file, registry, database order; loops visit them
        /// in this order, which matters in DoSetSubcategoryChecked where only the first table with
        /// rows is updated. Boot items have no entry here because they come from the boot store.
        /// </summary>
        private readonly List<ScannerTables> _tables = new List<ScannerTables>
        {
            new ScannerTables
            {
                // These exact strings are also written as literals in QuerySubcategoryItems,
                // DoSetSubcategoryItemsChecked and ExcludeItemFromResult, which compare against or
                // reuse them.
                TableName = "CleanerFileItems",
                Type = CleanerItemContent.File
            },
            new ScannerTables
            {
                TableName = "CleanerRegistryItems",
                Type = CleanerItemContent.Registry
            },
            new ScannerTables
            {
                TableName = "CleanerDatabaseItems",
                Type = CleanerItemContent.Database
            },
        };

        /// <summary>
        /// Dispatchers are created lazily by GetItemsSelectionDispatcher and
        /// GetCategorySelectionDispatcher, keyed by a prefix plus category and subcategory; entries
        /// are never removed, and GetStatusSetCategoryItemsChecked checks all of them.
        /// </summary>
        private readonly Dictionary<string, SelectionDispatcher> _selectionDispatchers =
            new Dictionary<string, SelectionDispatcher>();

        /// <summary>
        /// Thread handles are kept so QueryIsBusy can tell whether a run is in progress; a new run
        /// of the same kind is refused with AlreadyRunning while the previous thread is alive.
        /// </summary>
        private Thread _queryCategoriesThread;
        /// <summary>
        /// Written by the QueryCategories thread and cleared by GetQueryCategories after it is
        /// handed out; null means there is nothing new to collect.
        /// </summary>
        private List<ResultCategory> _queryCategoriesResults;
        /// <summary>
        /// Shared by QuerySubcategoryItems and, through it, ExportCategoryItems, which starts a
        /// subcategory query from its own thread and then polls it.
        /// </summary>
        private Thread _querySubcategoryItemsThread;
        private Thread _queryBackendSummaryThread;
        /// <summary>
        /// The four item lists are filled by the subcategory query thread, one per item source;
        /// GetItemTypeQuerySubcategoryItems inspects them without clearing, and
        /// GetQuerySubcategoryItemsByType hands one over and sets it to null.
        /// </summary>
        private List<FileResultItem> _querySubcategoryFileItemsResults;
        private List<RegistryResultItem> _querySubcategoryRegistryItemsResults;
        private List<DatabaseResultItem> _querySubcategoryDatabaseResults;
        private List<StartupResultItem> _querySubcategoryStartupResults;
        /// <summary>
        /// Built by the QueryBackendSummary thread and cleared by GetBackendSummary once that
        /// thread is done.
        /// </summary>
        private List<BackendSummary> _queryBackendSummaryResults;
        /// <summary>
        /// The export thread's completion is the only signal GetStatusExportCategoryItems gives,
        /// since a failed write is only logged.
        /// </summary>
        private Thread _categoryExportListThread;
        /// <summary>
        /// Backing field for Container, so the setter can run the store initialisation when the
        /// container is injected.
        /// </summary>
        private IUnityContainer _container;
        #endregion

        #region Dependency Injection

        /// <summary>
        /// Holds the startup items; BootStoreLocation.Local is the only location this class passes
        /// to it.
        /// </summary>
        [Dependency]
        public IBootStoreServiceHost BootStore { get; set; }

        /// <summary>
        /// Passed to ResultItemsCache on every cache call as well as used for the three item
        /// tables.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }
        
        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }
        
        [Dependency]
        public IStatisticsServiceHost StatisticsService { get; set; }

        /// <summary>
        /// Setting a non-null container initialises each table's CheckedStore with the current
        /// DatabaseService and LicenseService, so those two properties need their values before
        /// Container is injected; assigning null only stores it.
        /// </summary>
        [Dependency]
        public IUnityContainer Container {
            get { return _container; }
            set
            {
                _container = value;
                if (_container != null)
                {
                    foreach (ScannerTables scannerTable in _tables)
                    {
                        scannerTable.CheckedStore.Init(scannerTable.Type, DatabaseService, LicenseService);
                    }
                }
            }
        }
        
        /// <summary>
        /// Used only to write the export file, so that write goes through this injected backend.
        /// </summary>
        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }
        
        /// <summary>
        /// Supplies the unoptimized startup item count used to add the boot cache entry again after
        /// exclusions.
        /// </summary>
        [Dependency]
        public IBootScanServiceHost BootScan { get; set; }
        #endregion

        #region Query Categories
        /// <summary>
        /// Starts a background read of every cache entry and groups the entries into categories.
        /// Returns Success when the thread is started or AlreadyRunning while a previous run is
        /// alive, never the result itself, which callers fetch by polling GetQueryCategories.
        /// </summary>
        public DefaultResponse QueryCategories(QueryCategoriesArgs args)
        {
            DefaultResponse defaultResponse = new DefaultResponse();

            if (!QueryIsBusy(_queryCategoriesThread))
            {
                Log.Info(LogModule.Persistence, 
                    MethodBase.GetCurrentMethod().Name + " -> Execute");
                // The lambda captures args, so the caller's object is read later on the worker
                // thread rather than at the time of this call.
                _queryCategoriesThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QUERY_THREAD_PRIORITY, () =>
                {
                    DatabaseBackendExecuteResults results = ResultItemsCache.GetAllCategories(DatabaseService, null);
                    // On a failed read the field keeps its previous value, so GetQueryCategories
                    // then reports Done and hands out whatever it held, which is null if the last
                    // result was already collected.
                    if (results == null)
                    {
                        Log.Error(LogModule.Persistence,
                            "error while executing sql query: " + MethodBase.GetCurrentMethod().Name);
                        return;
                    }

                    _queryCategoriesResults = new List<ResultCategory>();
                    for (int i = 0; i < results.Count; i++)
                    {
                        // Boot items are listed only in Clean mode; in every other mode the boot
                        // category row is skipped before it is validated.
                        if (args.Mode != MasterScannerMode.Clean &&
                            results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()]
                                .Equals("STR_CAT_BOOT_ITEMS"))
                        {
                            continue;
                        }
                        // The row returned by ValidateEntry replaces the cached one, so every
                        // field read below comes from the validated entry rather than the raw
                        // query row.
                        results[i] = ResultItemsCache.ValidateEntry(DatabaseService, results[i]);
                        ResultSubcategory subcategory = new ResultSubcategory
                        {
                            Caption = results[i][CleanerItemsCacheTableColumn.RuleSubcategory.ToString()],
                            ItemsCount = results[i][CleanerItemsCacheTableColumn.TotalItems.ToString()].ToLong(),
                            Category = results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()],
                            Subcategory = results[i][CleanerItemsCacheTableColumn.RuleSubcategory.ToString()],
                            Checked = results[i][CleanerItemsCacheTableColumn.Checked.ToString()].ToBool(),
                            DefaultChecked = results[i][CleanerItemsCacheTableColumn.DefaultChecked.ToString()].ToBool(),
                            ItemsChecked = results[i][CleanerItemsCacheTableColumn.CheckedItems.ToString()].ToLong(),
                            ItemsCheckedSize = results[i][CleanerItemsCacheTableColumn.CheckedSize.ToString()].ToLong(),
                            ItemsSize = results[i][CleanerItemsCacheTableColumn.TotalSize.ToString()].ToLong(),
                            Warning = results[i][CleanerItemsCacheTableColumn.Warning.ToString()]
                        };
                        // Categories are grouped by name with a linear search, so output order
                        // follows first appearance; e.g. rows A/x, B/y, A/z give category A with x
                        // and z, then B with y.
                        int categoryIndex = _queryCategoriesResults.FindIndex(item => item.CategoryName == results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()]);
                        if (categoryIndex >= 0)
                        {
                            _queryCategoriesResults[categoryIndex].Subcategories.Add(subcategory);
                        }
                        else
                        {
                            _queryCategoriesResults.Add(new ResultCategory
                            {
                                CategoryName = results[i][CleanerItemsCacheTableColumn.RuleCategory.ToString()],
                                Subcategories = new List<ResultSubcategory>()
                            });
                            _queryCategoriesResults.Last().Subcategories.Add(subcategory);
                        }
                    }

                });
                // Success only means the worker thread was started, before any data has been read.
                defaultResponse.Response = EResponse.Success;
            }
            else
            {
                Log.Info(LogModule.Persistence,
                    MethodBase.GetCurrentMethod().Name + " -> Busy");
                defaultResponse.Response = EResponse.AlreadyRunning;
            }

            return defaultResponse;
        }

        /// <summary>
        /// Polls the categories query: Busy leaves Categories null, while Done hands the list over
        /// once and clears it, so a second Done poll returns null Categories.
        /// </summary>
        public QueryCategoriesResponse GetQueryCategories()
        {
            QueryCategoriesResponse response = new QueryCategoriesResponse
            {
                Response = QueryIsBusy(_queryCategoriesThread) ? EResponse.Busy : EResponse.Done,
                Categories = null,
            };
            Log.Spam(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " > " + response.Response);

            if (response.Response != EResponse.Busy && _queryCategoriesResults != null)
            {
                response.Categories = _queryCategoriesResults;
                _queryCategoriesResults = null;
            }

            return response;
        }
        #endregion

        #region Query Subcategory Items
        /// <summary>
        /// Loads all items of one category and subcategory on a background thread; both names must
        /// be non-blank, otherwise InvalidParameter is returned and no thread starts.
        /// </summary>
        public DefaultResponse QuerySubcategoryItems(CategoryArgs args)
        {
            DefaultResponse defaultResponse = new DefaultResponse();

            if (string.IsNullOrWhiteSpace(args.Category) ||
                string.IsNullOrWhiteSpace(args.Subcategory))
            {
                defaultResponse.Response = EResponse.InvalidParameter;
                Log.Error(LogModule.Persistence, MethodBase.GetCurrentMethod().Name + " - Passed arguments are invalid");
                return defaultResponse;
            }

            if (!QueryIsBusy(_querySubcategoryItemsThread))
            {
                Log.Info(LogModule.Persistence,
                    MethodBase.GetCurrentMethod().Name + " -> Execute");
                _querySubcategoryItemsThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QUERY_THREAD_PRIORITY, () =>
                {
                    // The boot category is recognised only when both names equal the boot key; its
                    // items come from the boot store, and this branch returns before any table is
                    // queried.
                    if (args.Category.Equals("STR_CAT_BOOT_ITEMS") && args.Subcategory.Equals("STR_CAT_BOOT_ITEMS"))
                    {
                        // Only the startup list is replaced in this branch; the file, registry and
                        // database lists keep whatever they held.
                        _querySubcategoryStartupResults = new List<StartupResultItem>();
                        BootStoreGetItemsResponse response = BootStore.GetItems(new BootStoreGetClearItemsArgs
                        {
                            Location = BootStoreLocation.Local
                        });
                        // A null id list ends the run with an empty startup list, which callers
                        // see as Done with no startup items.
                        if (response.ItemIds == null)
                        {
                            return;
                        }

                        foreach (long itemId in response.ItemIds)
                        {

                            BootStoreItemResponse itemResponse = BootStore.GetItem(new BootStoreGetDeleteArgs
                            {
                                Location = BootStoreLocation.Local,
                                ItemId = itemId
                            });

                            // Items rejected by CleanerCommonUtils.IsSafeBootItem are left out of
                            // the list.
                            if (!CleanerCommonUtils.IsSafeBootItem(itemResponse.Item))
                            {
                                continue;
                            }

                            // Without the OptimizerUsage license feature only items accepted by
                            // IsFreeBootItem are listed; with the feature, every item that passed
                            // the previous check is included.
                            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.OptimizerUsage, Container) &&
                                !CleanerCommonUtils.IsFreeBootItem(itemResponse.Item))
                            {
                                continue;
                            }

                            // Checked and DefaultChecked both come from the item's current
                            // IsChecked, Caption and Name both from Title, and Warning is always
                            // empty.
                            _querySubcategoryStartupResults.Add(new StartupResultItem()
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

                        return;
                    }

                    // One filter is reused for all three tables, each selected by its RuleCategory
                    // and RuleSubcategory columns.
                    Dictionary<string, string> filter = new Dictionary<string, string>
                    {
                        {"RuleCategory", args.Category},
                        {"RuleSubcategory", args.Subcategory}
                    };

                    foreach (ScannerTables table in _tables)
                    {
                        DatabaseBackendExecuteResults results = DatabaseService.Select(table.TableName, filter);
                        // A failed read skips only this table; the other tables are still queried,
                        // and this table's list keeps its previous content.
                        if (results == null)
                        {
                            Log.Error(LogModule.Persistence,
                                "error while executing sql query: " + MethodBase.GetCurrentMethod().Name);
                            continue;
                        }

                        // A table's list is replaced even when its query returns no rows, so an
                        // empty list then means the subcategory has none of that kind.
                        if (table.TableName == "CleanerFileItems")
                        {
                            _querySubcategoryFileItemsResults = new List<FileResultItem>();
                            foreach (DatabaseBackendExecuteResultItem result in results)
                            {
                                // For files Caption is the file name, while registry rows use
                                // EntryKey and database rows the Database column as their caption.
                                _querySubcategoryFileItemsResults.Add(new FileResultItem
                                {
                                    Size = result[CleanerFileItemsColumn.FileSize.ToString()].ToLong(),
                                    Caption = result[CleanerFileItemsColumn.FileName.ToString()],
                                    Warning = result[CleanerFileItemsColumn.Warning.ToString()],
                                    Checked = result[CleanerFileItemsColumn.UserChecked.ToString()].ToBool(),
                                    DefaultChecked = result[CleanerFileItemsColumn.RuleChecked.ToString()].ToBool(),
                                    FileName =
                                        result[CleanerFileItemsColumn.FileName.ToString()],
                                    Id = result[CleanerFileItemsColumn.Id.ToString()].ToLong(),
                                    Path = result[CleanerFileItemsColumn.Path.ToString()]
                                });
                            }
                        }
                        else if (table.TableName == "CleanerRegistryItems")
                        {
                            _querySubcategoryRegistryItemsResults = new List<RegistryResultItem>();
                            foreach (DatabaseBackendExecuteResultItem result in results)
                            {
                                _querySubcategoryRegistryItemsResults.Add(new RegistryResultItem
                                {
                                    Caption = result[CleanerRegistryItemsColumn.EntryKey.ToString()],
                                    Warning = result[CleanerRegistryItemsColumn.Warning.ToString()],
                                    Checked = result[CleanerRegistryItemsColumn.UserChecked.ToString()].ToBool(),
                                    DefaultChecked = result[CleanerRegistryItemsColumn.RuleChecked.ToString()].ToBool(),
                                    Key = result[CleanerRegistryItemsColumn.EntryKey.ToString()],
                                    Id = result[CleanerRegistryItemsColumn.Id.ToString()].ToLong(),
                                    Item = result[CleanerRegistryItemsColumn.Item.ToString()]
                                });
                            }
                        }
                        else if (table.TableName == "CleanerDatabaseItems")
                        {
                            _querySubcategoryDatabaseResults = new List<DatabaseResultItem>();
                            foreach (DatabaseBackendExecuteResultItem result in results)
                            {
                                _querySubcategoryDatabaseResults.Add(new DatabaseResultItem
                                {
                                    Caption = result[CleanerDatabaseItemsColumn.Database.ToString()],
                                    Warning = result[CleanerDatabaseItemsColumn.Warning.ToString()],
                                    Checked = result[CleanerDatabaseItemsColumn.UserChecked.ToString()].ToBool(),
                                    DefaultChecked = result[CleanerDatabaseItemsColumn.RuleChecked.ToString()].ToBool(),
                                    Database = result[CleanerDatabaseItemsColumn.Database.ToString()],
                                    Id = result[CleanerDatabaseItemsColumn.Id.ToString()].ToLong(),
                                    Value = result[CleanerDatabaseItemsColumn.Value.ToString()],
                                    Size =
                                        result[CleanerDatabaseItemsColumn.FileSize.ToString()]
                                            .ToLong()
                                });
                            }
                        }
                    }
                });
                defaultResponse.Response = EResponse.Success;
            }
            else 
            {
                Log.Info(LogModule.Persistence, MethodBase.GetCurrentMethod().Name + " -> Busy");
                defaultResponse.Response = EResponse.AlreadyRunning;
            }

            return defaultResponse;
        }

        /// <summary>
        /// Starts a background aggregation of cache totals per backend. Success is set before the
        /// busy check and replaced with AlreadyRunning only when a previous run is still alive.
        /// </summary>
        public DefaultResponse QueryBackendSummary()
        {
            Log.Info(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " -> Execute");
            DefaultResponse defaultResponse = new DefaultResponse
            {
                Response = EResponse.Success
            };

            if (QueryIsBusy(_queryBackendSummaryThread))
            {
                Log.Info(LogModule.Persistence,
                   MethodBase.GetCurrentMethod().Name + " -> Busy");
                defaultResponse.Response = EResponse.AlreadyRunning;
                return defaultResponse;
            }
            _queryBackendSummaryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                QUERY_THREAD_PRIORITY,
                () =>
                {
                    // First pass: totals of checked cache entries, one row per Backend; the
                    // Checked and SelectedFileSize values of each summary come only from these
                    // rows.
                    string query = "SELECT SUM(TotalItems) as TotalItems, SUM(CheckedItems) as CheckedItems, SUM(CheckedSize) as CheckedSize, SUM(TotalSize) as TotalSize, Backend\r\n                             From CleanerItemsCache\r\n                             WHERE Checked == 1\r\n                             GROUP BY Backend";
                    DatabaseBackendExecuteResults results = DatabaseService.CustomSelect(query, new List<string>());
                    // Any entry with CheckedItems -1 was marked stale by an item-level edit, so
                    // the cache is rebuilt and the checked totals are read again before they are
                    // used.
                    if (DatabaseService.CustomSelect("SELECT CheckedItems FROM CleanerItemsCache WHERE CheckedItems == -1", new List<string>()).Any())
                    {
                        ResultItemsCache.Rebuild(DatabaseService, true);
                        results = DatabaseService.CustomSelect(query, new List<string>());
                    }
                    _queryBackendSummaryResults = new List<BackendSummary>();
                    foreach (DatabaseBackendExecuteResultItem result in results)
                    {
                        _queryBackendSummaryResults.Add(new BackendSummary
                        {
                            Checked = result[CleanerItemsCacheTableColumn.CheckedItems.ToString()].ToLong(),
                            Count = result[CleanerItemsCacheTableColumn.TotalItems.ToString()].ToLong(),
                            SelectedFileSize = result[CleanerItemsCacheTableColumn.CheckedSize.ToString()].ToLong(),
                            TotalFileSize = result[CleanerItemsCacheTableColumn.TotalSize.ToString()].ToLong(),
                            Backend = result[CleanerItemsCacheTableColumn.Backend.ToString()]
                        });
                    }

                    // Second pass: unchecked entries add only their item counts and total sizes.
                    // Example: a backend with checked row TotalItems 10, CheckedItems 4 and
                    // unchecked row TotalItems 5 ends with Count 15 and Checked 4.
                    query = "SELECT SUM(TotalItems) as TotalItems, SUM(CheckedItems) as CheckedItems, SUM(CheckedSize) as CheckedSize, SUM(TotalSize) as TotalSize, Backend\r\n                             From CleanerItemsCache\r\n                             WHERE Checked == 0\r\n                             GROUP BY Backend";
                    results = DatabaseService.CustomSelect(query, new List<string>());
                    foreach (DatabaseBackendExecuteResultItem result in results)
                    {
                        bool foundBackend = false;
                        foreach (BackendSummary summary in _queryBackendSummaryResults)
                        {

                            // There is no break after a match, so every summary carrying this
                            // backend name receives the addition.
                            if (summary.Backend == result[CleanerItemsCacheTableColumn.Backend.ToString()])
                            {
                                summary.TotalFileSize += result[CleanerItemsCacheTableColumn.TotalSize.ToString()].ToLong();
                                summary.Count += result[CleanerItemsCacheTableColumn.TotalItems.ToString()].ToLong();
                                foundBackend = true;
                            }
                        }

                        // A backend with only unchecked entries still appears, with a checked
                        // count and selected size of zero.
                        if (!foundBackend)
                        {
                            _queryBackendSummaryResults.Add(new BackendSummary
                            {
                                Checked = 0,
                                Count = result[CleanerItemsCacheTableColumn.TotalItems.ToString()].ToLong(),
                                SelectedFileSize = 0,
                                TotalFileSize = result[CleanerItemsCacheTableColumn.TotalSize.ToString()].ToLong(),
                                Backend = result[CleanerItemsCacheTableColumn.Backend.ToString()]
                            });
                        }
                    }
                });
            return defaultResponse;
        }

        /// <summary>
        /// Reports which kinds of items the last subcategory query produced without consuming the
        /// lists; while Busy, ItemType is left unset.
        /// </summary>
        public StatusQueryItemsResponse GetItemTypeQuerySubcategoryItems()
        {
            StatusQueryItemsResponse response = new StatusQueryItemsResponse
            {
                Response = QueryIsBusy(_querySubcategoryItemsThread) ? EResponse.Busy : EResponse.Done
            };

            Log.Spam(LogModule.Persistence, MethodBase.GetCurrentMethod().Name + " > " + response.Response);

            if (response.Response != EResponse.Busy)
            {
                List<ResultItemType> itemTypes = new List<ResultItemType>();
                if (_querySubcategoryFileItemsResults != null && _querySubcategoryFileItemsResults.Any())
                {
                    itemTypes.Add(ResultItemType.File);
                }
                if (_querySubcategoryRegistryItemsResults != null && _querySubcategoryRegistryItemsResults.Any())
                {
                    itemTypes.Add(ResultItemType.Registry);
                }
                if (_querySubcategoryDatabaseResults != null && _querySubcategoryDatabaseResults.Any())
                {
                    itemTypes.Add(ResultItemType.Database);
                }
                if (_querySubcategoryStartupResults != null && _querySubcategoryStartupResults.Any())
                {
                    itemTypes.Add(ResultItemType.Startup);
                }
                // No non-empty list falls back to File and logs an error, one gives that kind, and
                // two or more give Multiple; e.g. only registry rows gives Registry.
                switch (itemTypes.Count)
                {
                    case 0:
                        Log.Error(LogModule.Persistence,
                            "Result item type is undefined, used File type");
                        response.ItemType = ResultItemType.File;
                        break;
                    case 1:
                        response.ItemType = itemTypes[0];
                        break;
                    default:
                        response.ItemType = ResultItemType.Multiple;
                        break;
                }
            }

            return response;
        }

        /// <summary>
        /// The field is copied into the response before the status is checked, so a Busy response
        /// carries whatever the field holds at that moment; the field is cleared only on Done.
        /// </summary>
        public CleanerBackendSummary GetBackendSummary()
        {
            CleanerBackendSummary response = new CleanerBackendSummary
            {
                Response = QueryIsBusy(_queryBackendSummaryThread) ? EResponse.Busy : EResponse.Done,
                BackendSummaries = _queryBackendSummaryResults
            };
            //clear the last results, if query is done
            if (response.Response == EResponse.Done)
            {
                _queryBackendSummaryResults = null;
            }

            Log.Spam(LogModule.Persistence, MethodBase.GetCurrentMethod().Name + " > " + response.Response);
            return response;
        }

        /// <summary>
        /// Hands out one item list by type. Items is never null; it is empty while Busy, when the
        /// list was already collected, or when T is none of the four result item types.
        /// </summary>
        public QuerySubcategoryItemsResponseByType<T> GetQuerySubcategoryItemsByType<T>() where T: class
        {
            QuerySubcategoryItemsResponseByType<T> response = new QuerySubcategoryItemsResponseByType<T>();
            response.Response = QueryIsBusy(_querySubcategoryItemsThread) ? EResponse.Busy : EResponse.Done;
            response.Items = new List<T>(0);
            // A null type while Busy makes every branch below fail, so no list is handed out or
            // cleared while the query is still running.
            Type type = response.Response == EResponse.Busy ? null : typeof (T);
            if (type == typeof(FileResultItem) && _querySubcategoryFileItemsResults != null)
            {
                // After copying, the field is nulled, so each list is returned once and a second
                // call for the same type gets an empty list.
                response.Items.AddRange(_querySubcategoryFileItemsResults.Cast<T>());
                _querySubcategoryFileItemsResults = null;
            }
            else if (type == typeof(RegistryResultItem) && _querySubcategoryRegistryItemsResults != null)
            {
                response.Items.AddRange(_querySubcategoryRegistryItemsResults.Cast<T>());
                _querySubcategoryRegistryItemsResults = null;
            }
            else if (type == typeof(DatabaseResultItem) && _querySubcategoryDatabaseResults != null)
            {
                response.Items.AddRange(_querySubcategoryDatabaseResults.Cast<T>());
                _querySubcategoryDatabaseResults = null;
            }
            else if (type == typeof(StartupResultItem) && _querySubcategoryStartupResults != null)
            {
                response.Items.AddRange(_querySubcategoryStartupResults.Cast<T>());
                _querySubcategoryStartupResults = null;
            }
            Log.Spam(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " " + typeof (T).Name + " > " + response.Response);
            return response;
        }

        #endregion

        #region Category Export Item List
        /// <summary>
        /// Writes the items of one subcategory to a text file on a background thread; all three
        /// arguments must be non-blank. Success only means the export thread started.
        /// </summary>
        public DefaultResponse ExportCategoryItems(ExportCategoryItemsArgs args)
        {
            DefaultResponse defaultResponse = new DefaultResponse();

            if (string.IsNullOrWhiteSpace(args.Category) || 
                string.IsNullOrWhiteSpace(args.Subcategory) || 
                string.IsNullOrWhiteSpace(args.ExportFileName))
            {
                defaultResponse.Response = EResponse.InvalidParameter;
                Log.Error(LogModule.Persistence, MethodBase.GetCurrentMethod().Name + " - Passed arguments are invalid");
                return defaultResponse;
            }

            if (!QueryIsBusy(_categoryExportListThread))
            {
                Log.Info(LogModule.Persistence,
                    MethodBase.GetCurrentMethod().Name + " -> Execute");
                _categoryExportListThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QUERY_THREAD_PRIORITY, () =>
                {
                    CategoryArgs categoryArgs = new CategoryArgs
                    {
                        Category = args.Category,
                        Subcategory = args.Subcategory
                    };
                    // The export drives a normal subcategory query from its own thread and shares
                    // its state, so it stops when a query is already running and afterwards leaves
                    // the list it collected cleared for other callers.
                    if (QuerySubcategoryItems(categoryArgs).Response != EResponse.Success)
                    {
                        Log.Error(LogModule.Persistence, 
                            MethodBase.GetCurrentMethod().Name + " - Could not get items from db");
                        return;
                    }

                    StatusQueryItemsResponse statusQueryItemsResponse = GetItemTypeQuerySubcategoryItems();
                    // Polls every 10 ms against a budget of 10000, so it gives up after about 1000
                    // polls, roughly ten seconds; the last status is used afterwards whether or
                    // not it reached Done.
                    for (int waitTimout = 10000;
                        statusQueryItemsResponse.Response != EResponse.Done && waitTimout > 0;
                        waitTimout -= 10)
                    {
                        Thread.Sleep(10);
                        statusQueryItemsResponse = GetItemTypeQuerySubcategoryItems();
                    }

                    IEnumerable<ResultItem> results = null;
                    // Multiple has no case here, so results stays null and the export stops with
                    // an error; a subcategory that mixes item kinds is not exported.
                    switch (statusQueryItemsResponse.ItemType)
                    {
                        case ResultItemType.File:
                            results = GetQuerySubcategoryItemsByType<FileResultItem>().Items;
                            break;
                        case ResultItemType.Registry:
                            results = GetQuerySubcategoryItemsByType<RegistryResultItem>().Items;
                            break;
                        case ResultItemType.Database:
                            results = GetQuerySubcategoryItemsByType<DatabaseResultItem>().Items;
                            break;
                        case ResultItemType.Startup:
                            results = GetQuerySubcategoryItemsByType<StartupResultItem>().Items;
                            break;
                    }

                    if (results == null)
                    {
                        Log.Error(LogModule.Persistence,
                            MethodBase.GetCurrentMethod().Name + " - Could not get items from db");
                        return;
                    }

                    StringBuilder exportResult = new StringBuilder();
                    foreach (ResultItem result in results)
                    {
                        if (result is FileResultItem)
                        {
                            // Each line is prefixed with [X] for checked or [ ] for unchecked;
                            // e.g. a checked file with Path C:\Temp and FileName a.log is written
                            // as [X] C:\Temp\a.log.
                            exportResult.AppendLine("[" + (result.Checked ? "X" : " ") + "] " + Path.Combine(((FileResultItem)result).Path, ((FileResultItem)result).FileName));
                        }
                        else if (result is RegistryResultItem)
                        {
                            // Registry lines are key and item separated by a space, database lines
                            // the database and value, and startup lines the name followed by the
                            // publisher in parentheses.
                            exportResult.AppendLine("[" + (result.Checked ? "X" : " ") + "] " + String.Format("{0} {1}", ((RegistryResultItem)result).Key, ((RegistryResultItem)result).Item));
                        }
                        else if (result is DatabaseResultItem)
                        {
                            exportResult.AppendLine("[" + (result.Checked ? "X" : " ") + "] " + ((DatabaseResultItem)result).Database + " " + ((DatabaseResultItem)result).Value);
                        }
                        else if (result is StartupResultItem)
                        {
                            exportResult.AppendLine("[" + (result.Checked ? "X" : " ") + "] " + ((StartupResultItem)result).Name + " (" + ((StartupResultItem)result).Publisher + ")");
                        }
                    }

                    // Write failures are logged and not rethrown, so the export status still turns
                    // Done.
                    try
                    {
                        FileSystemBackend.WriteAllText(args.ExportFileName, exportResult.ToString());
                    }
                    catch (Exception e)
                    {
                        Log.Error(LogModule.Persistence, MethodBase.GetCurrentMethod().Name + " - Could not write export list to drive: " + e.Message);
                    }
                });
                defaultResponse.Response = EResponse.Success;
            }
            else 
            {
                Log.Info(LogModule.Persistence, "QuerySubcategoryExportList <" + GetType().Name + "> -> Busy");
                defaultResponse.Response = EResponse.AlreadyRunning;
            }

            return defaultResponse;
        }

        /// <summary>
        /// Reports only Busy or Done for the export thread; it does not say whether the file was
        /// written.
        /// </summary>
        public DefaultResponse GetStatusExportCategoryItems()
        {
            return new DefaultResponse
            {
                Response = QueryIsBusy(_categoryExportListThread) ? EResponse.Busy : EResponse.Done
            };
        }
        #endregion

        #region Set Category Items Checked
        /// <summary>
        /// Returns the dispatcher for item-level selections in one subcategory, creating it on
        /// first use with DoSetSubcategoryItemsChecked for bulk changes and DoSetItemChecked for
        /// single items.
        /// </summary>
        private SelectionDispatcher GetItemsSelectionDispatcher(CategoryArgs args)
        {

            // The prefix keeps item dispatchers apart from category dispatchers for the same
            // names, so the two kinds of request are queued separately.
            string dispatcherKey = "ITEMS" + args.Category + args.Subcategory;
            if (!_selectionDispatchers.ContainsKey(dispatcherKey))
            {
                _selectionDispatchers.Add(dispatcherKey, new SelectionDispatcher());
                _selectionDispatchers[dispatcherKey].ChangeSeveralItems = DoSetSubcategoryItemsChecked;
                _selectionDispatchers[dispatcherKey].ChangeSingleItem = DoSetItemChecked;
            }
            return _selectionDispatchers[dispatcherKey];
        }

        /// <summary>
        /// Category and subcategory toggles share this lookup; the handler is fixed when the
        /// dispatcher is created, so a null or empty Subcategory runs DoSetCategoryChecked and any
        /// other value runs DoSetSubcategoryChecked.
        /// </summary>
        private SelectionDispatcher GetCategorySelectionDispatcher(CategoryArgs args)
        {
            string dispatcherKey = "CATEGORY" + args.Category + args.Subcategory;
            if (!_selectionDispatchers.ContainsKey(dispatcherKey))
            {
                _selectionDispatchers.Add(dispatcherKey, new SelectionDispatcher());
                // Set only on category dispatchers; item dispatchers keep their default.
                _selectionDispatchers[dispatcherKey].WaitLastSelectAllEnd = true;
                if (string.IsNullOrEmpty(args.Subcategory))
                {
                    _selectionDispatchers[dispatcherKey].ChangeSeveralItems = DoSetCategoryChecked;
                }
                else
                {
                    _selectionDispatchers[dispatcherKey].ChangeSeveralItems = DoSetSubcategoryChecked;                    
                }
                
            }
            return _selectionDispatchers[dispatcherKey];
        }

        /// <summary>
        /// Queues a whole-category toggle and returns Success at once; the work runs later in the
        /// dispatcher, and GetStatusSetCategoryItemsChecked shows when it has finished.
        /// </summary>
        public DefaultResponse SetCategoryChecked(SetCategoryCheckedArgs args)
        {
            Log.Info(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " " + args.Category + "=" + args.Value);

            SelectionDispatcher dispatcher = GetCategorySelectionDispatcher(args);
            dispatcher.Add(new Selection { SelectionType = SelectionType.AllItems, Value = args.Value, Args = args});
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// Dispatcher callback for a whole category. For non-boot categories each table is asked
        /// for one row per subcategory and the store flag for that category and subcategory is set;
        /// afterwards the category's cache entry receives the new Checked value.
        /// </summary>
        private void DoSetCategoryChecked(object arguments, ref bool terminated)
        {
            SetCategoryCheckedArgs args = arguments as SetCategoryCheckedArgs;

            if (!args.Category.Equals("STR_CAT_BOOT_ITEMS"))
            {

                foreach (ScannerTables table in _tables)
                {
                    // The category goes in as parameter @0 while the table name comes from
                    // _tables; GROUP BY RuleSubcategory yields one row per subcategory.
                    DatabaseBackendExecuteResults rules = DatabaseService.CustomSelect($"SELECT * FROM {table.TableName} WHERE RuleCategory = @0 GROUP BY RuleSubcategory", new List<string> { args.Category });

                    if (rules.Any())
                    {
                        foreach (DatabaseBackendExecuteResultItem rule in rules)
                        {
                            // Store keys are the category and subcategory names joined with no
                            // separator, e.g. category C and subcategory S give CS;
                            // DoSetSubcategoryChecked builds keys the same way.
                            table.CheckedStore.SetCategory(args.Category + rule[CleanerFileItemsColumn.RuleSubcategory.ToString()], args.Value);
                        }
                    }
                }
            }

            // This also runs for the boot category, so its cache flag follows the request even
            // though no store is touched.
            ResultItemsCache.UpdateEntry(DatabaseService,
                args.Category,
                new Dictionary<string, string>
                {
                    {CleanerItemsCacheTableColumn.Checked.ToString(), args.Value.FromBool()}
                });
        }

        /// <summary>
        /// Same queueing as SetCategoryChecked, but a non-empty Subcategory makes the dispatcher
        /// run DoSetSubcategoryChecked.
        /// </summary>
        public DefaultResponse SetSubcategoryChecked(SetCategoryCheckedArgs args)
        {
            Log.Info(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " " + args.Category + ":" + args.Subcategory + "=" + args.Value);

            SelectionDispatcher dispatcher = GetCategorySelectionDispatcher(args);
            dispatcher.Add(new Selection { SelectionType = SelectionType.AllItems, Value = args.Value, Args = args});
            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// Dispatcher callback for one subcategory. It skips the stores for the boot key; otherwise
        /// it finds the first table with rows for the pair and sets that table's store. It then
        /// sets Checked on the subcategory's cache entry.
        /// </summary>
        private void DoSetSubcategoryChecked(object arguments, ref bool terminated)
        {
            SetCategoryCheckedArgs args = arguments as SetCategoryCheckedArgs;

            if (!args.Category.Equals("STR_CAT_BOOT_ITEMS") &&
                !args.Subcategory.Equals("STR_CAT_BOOT_ITEMS"))
            {
                Dictionary<string, string> filter = new Dictionary<string, string>
                {
                    {CleanerFileItemsColumn.RuleCategory.ToString(), args.Category},
                    {CleanerFileItemsColumn.RuleSubcategory.ToString(), args.Subcategory}
                };
                // A subcategory with no rows in any table changes no store, but its cache entry is
                // still updated below.
                foreach (ScannerTables table in _tables)
                {
                    DatabaseBackendExecuteResults results = DatabaseService.Select(table.TableName, filter);
                    if (results.Any())
                    {
                        table.CheckedStore.SetCategory(args.Category + args.Subcategory, args.Value);
                        break;
                    }
                }
            }

            ResultItemsCache.UpdateEntry(DatabaseService,
                args.Category,
                args.Subcategory,
                new Dictionary<string, string>
                {
                    {CleanerItemsCacheTableColumn.Checked.ToString(), args.Value.FromBool()}
                });
        }

        /// <summary>
        /// Queues a check or uncheck of all items in a subcategory, optionally limited to items
        /// whose text columns contain args.Contains, and returns Success before any row changes.
        /// </summary>
        public DefaultResponse SetAllSubcategoryItemsChecked(SetCategoryItemsCheckedArgs args)
        {
            Log.Info(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " " + args.Category + ":" + args.Subcategory + "=" + args.Value);

            SelectionDispatcher dispatcher = GetItemsSelectionDispatcher(args);
            dispatcher.Add(new Selection {SelectionType = SelectionType.AllItems, Value = args.Value, Contains = args.Contains, Args = args});

            return new DefaultResponse
            {
                Response = EResponse.Success,
            };
        }

        private void DoSetSubcategoryItemsChecked(object arguments, ref bool terminated)
        {
            SetCategoryItemsCheckedArgs args = arguments as SetCategoryItemsCheckedArgs;
            // The "!TotalSize" and "!TotalItems" values are passed to UpdateEntry instead of plain
            // numbers, so checking all items without a search text copies each cached total into
            // its checked column, and unchecking writes zero. With a search text the entry is
            // marked stale with -1.
            ResultItemsCache.UpdateEntry(DatabaseService,
                args.Category,
                args.Subcategory,
                new Dictionary<string, string>
                        {
                            {
                                CleanerItemsCacheTableColumn.CheckedSize.ToString(),
                                !string.IsNullOrEmpty(args.Contains) ? "-1" : args.Value ? "!TotalSize" : "0"
                            },
                            {
                                CleanerItemsCacheTableColumn.CheckedItems.ToString(),
                                !string.IsNullOrEmpty(args.Contains) ? "-1" : args.Value ? "!TotalItems" : "0"
                            }
                        });

            // For the boot key, each item accepted by IsSafeBootItem gets the new IsChecked and is
            // written back to the boot store; other boot items keep their state.
            if (args.Category.Equals("STR_CAT_BOOT_ITEMS") &&
                args.Subcategory.Equals("STR_CAT_BOOT_ITEMS"))
            {
                BootStoreGetItemsResponse response = BootStore.GetItems(new BootStoreGetClearItemsArgs
                {
                    Location = BootStoreLocation.Local
                });
                if (response.ItemIds == null)
                {
                    return;
                }

                foreach (long itemId in response.ItemIds)
                {
                    // terminated is checked before each item, so a cancelled run stops between
                    // items and leaves earlier items already changed.
                    if (terminated)
                    {
                        break;
                    }


                    BootStoreItemResponse itemResponse = BootStore.GetItem(new BootStoreGetDeleteArgs
                    {
                        Location = BootStoreLocation.Local,
                        ItemId = itemId
                    });

                    if (CleanerCommonUtils.IsSafeBootItem(itemResponse.Item))
                    {
                        itemResponse.Item.IsChecked = args.Value;
                        BootStore.UpdateItem(new BootStoreAddUpdateArgs
                        {
                            Location = BootStoreLocation.Local,
                            Item = itemResponse.Item
                        });
                    }
                }
                return;
            }

            Dictionary<string, string> filter = new Dictionary<string, string>
                {
                    {CleanerFileItemsColumn.RuleCategory.ToString(), args.Category},
                    {CleanerFileItemsColumn.RuleSubcategory.ToString(), args.Subcategory}
                };

            foreach (ScannerTables table in _tables)
            {
                DatabaseBackendExecuteResults results;

                // Without a search text all rows of the subcategory are selected; with one, a LIKE
                // query over the table's two text columns is built.
                if (string.IsNullOrEmpty(args.Contains))
                {
                    results = DatabaseService.Select(table.TableName, filter);
                }
                else
                {
                    // Only the table name is concatenated into the query; category, subcategory
                    // and the two patterns go in as parameters @0 to @3.
                    string findQuery = "SELECT * FROM " + table.TableName +
                                       " WHERE RuleCategory = @0 AND RuleSubcategory = @1";
                    if (table.TableName == "CleanerFileItems")
                    {
                        findQuery += " AND (FileName Like @2";
                        findQuery += " OR Path Like @3)";
                    }
                    if (table.TableName == "CleanerRegistryItems")
                    {
                        findQuery += " AND (Key Like @2";
                        findQuery += " OR Item Like @3)";
                    }
                    if (table.TableName == "CleanerDatabaseItems")
                    {
                        findQuery += " AND (Database Like @2";
                        findQuery += " OR Value Like @3)";
                    }
                    // The search text is wrapped in % on both sides for a substring match; e.g.
                    // Contains tmp gives %tmp%, which matches a FileName a.tmp or any Path
                    // containing tmp.
                    string pattern = "%" + args.Contains + "%";
                    results = DatabaseService.CustomSelect(findQuery, new List<string> { args.Category, args.Subcategory, pattern, pattern });
                }

                if (results.Any())
                {
                    foreach (DatabaseBackendExecuteResultItem result in results)
                    {
                        // Termination returns from the whole callback, so remaining tables are not
                        // visited and SetAllItems below is not called for this table.
                        if (terminated)
                        {
                            return;
                        }

                        // Only rows whose UserChecked differs from the request are written, one
                        // Update per row by Id, so rows already in the wanted state cost no write.
                        if (!result[CleanerFileItemsColumn.UserChecked.ToString()].ToBool().Equals(args.Value))
                        {
                            DatabaseService.Update(table.TableName, new Dictionary<string, string>{
                                {
                                    CleanerFileItemsColumn.UserChecked.ToString(),
                                    args.Value.FromBool()
                                }}, new Dictionary<string, string>
                                {
                                    {
                                        CleanerFileItemsColumn.Id.ToString(),
                                        result[CleanerFileItemsColumn.Id.ToString()]
                                    }
                                });
                        }

                    }
                    // The store receives every selected row, changed or not, so it reflects the
                    // request for the whole filtered set.
                    table.CheckedStore.SetAllItems(results, args.Value);


                }
            }
        }

        /// <summary>
        /// Busy while any dispatcher, item or category, for any subcategory is busy, so one pending
        /// change keeps the status Busy for every caller.
        /// </summary>
        public DefaultResponse GetStatusSetCategoryItemsChecked()
        {
            return new DefaultResponse
            {
                Response = _selectionDispatchers.Any(item => item.Value.IsBusy()) ? EResponse.Busy : EResponse.Done,
            };
        }
        #endregion

        #region Set Item Checked

        /// <summary>
        /// Queues a single-item toggle on the item dispatcher picked by the args' category and
        /// subcategory, the same dispatcher used by bulk item changes in that subcategory.
        /// </summary>
        public DefaultResponse SetItemChecked(SetItemCheckedArgs args)
        {
            Log.Info(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " " + args.Id + "=" + args.Value);
            SelectionDispatcher dispatcher = GetItemsSelectionDispatcher(args);
            dispatcher.Add(new Selection { SelectionType = SelectionType.SingleItem, Value = args.Value, Args = args });

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }

        /// <summary>
        /// Single-item callback: startup items go through the boot store and adjust the boot cache
        /// count directly, while other items are updated in their table and mark the subcategory's
        /// cache totals stale. Failures are only logged.
        /// </summary>
        private void DoSetItemChecked(object arguments)
        {
            SetItemCheckedArgs args = arguments as SetItemCheckedArgs;
            Dictionary<string, string> categoryItems;
            bool result = false;

            // ItemContent is an int compared against CleanerItemContent values; Startup has no
            // entry in _tables, so it is handled in this separate branch.
            if (args.ItemContent == (int) CleanerItemContent.Startup)
            {
                BootStoreItemResponse bootStoreItemResponse = BootStore.GetItem(new BootStoreGetDeleteArgs
                {
                    Location = BootStoreLocation.Local,
                    ItemId = args.Id
                });
                if (bootStoreItemResponse != null && bootStoreItemResponse.Response == EResponse.Success)
                {
                    bootStoreItemResponse.Item.IsChecked = args.Value;
                    result = BootStore.UpdateItem(new BootStoreAddUpdateArgs
                    {
                        Location = BootStoreLocation.Local,
                        Item = bootStoreItemResponse.Item
                    }).Response == EResponse.Success;
                }
                if (result)
                {
                    categoryItems = ResultItemsCache.GetEntry(DatabaseService, "STR_CAT_BOOT_ITEMS",
                        "STR_CAT_BOOT_ITEMS");
                    // The checked count moves by one per call, e.g. a cached 3 becomes 4 on check
                    // or 2 on uncheck, and CheckedSize is written as 0 for boot items.
                    long checkedCount = categoryItems["CheckedItems"].ToLong();
                    checkedCount += args.Value ? 1 : -1;
                    ResultItemsCache.UpdateEntry(DatabaseService, "STR_CAT_BOOT_ITEMS",
                        "STR_CAT_BOOT_ITEMS", new Dictionary<string, string>
                        {
                            {"CheckedSize", "0"},
                            {"CheckedItems", checkedCount.ToString()}
                        });
                }
            }
            else
            {
                ScannerTables table =
                    _tables.FirstOrDefault(item => (int) item.Type == args.ItemContent);
                // An ItemContent that matches no table leaves result false, which is logged below.
                if (table != null)
                {
                    DatabaseBackendExecuteResults results = DatabaseService.Select(table.TableName,
                        new Dictionary<string, string> {{"Id", args.Id.ToString()}});
                    if (results.Any())
                    {
                        // The store is keyed by the row's EntryKey column and is updated before
                        // the database write is attempted.
                        table.CheckedStore.SetItem(results[0]["EntryKey"], args.Value);

                        result = DatabaseService.Update(table.TableName, new Dictionary<string, string>
                        {
                            {
                                CleanerFileItemsColumn.UserChecked.ToString(),
                                args.Value.FromBool()
                            }
                        }, new Dictionary<string, string> {{"Id", args.Id.ToString()}});

                        if (result)
                        {
                            // -1 marks the subcategory's checked totals as needing recomputation
                            // instead of adjusting them here; QueryBackendSummary rebuilds the
                            // cache when it finds such an entry.
                            ResultItemsCache.UpdateEntry(DatabaseService,
                                results[0]["RuleCategory"],
                                results[0]["RuleSubcategory"],
                                new Dictionary<string, string>
                                {
                                    {CleanerItemsCacheTableColumn.CheckedSize.ToString(), "-1"},
                                    {CleanerItemsCacheTableColumn.CheckedItems.ToString(), "-1"}
                                });                            
                        }
                    }
                }
            }
            if (!result)
            {
                Log.Error(LogModule.Persistence,
                    MethodBase.GetCurrentMethod().Name + " - Cound not un-/check item");
            }
        }

        /// <summary>
        /// Synchronously sets UserChecked on every row of one table whose PropertyName column
        /// equals PropertyValue, without a dispatcher, and reports how many rows changed and their
        /// total size. Startup items are refused with Failed.
        /// </summary>
        public SetItemsCheckedResponse SetItemsChecked(SetItemsCheckedArgs args)
        {
            Log.Info(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " < " + GetType().Name + "> " + args.PropertyName + "=" +
                args.PropertyValue);

            if (args.ItemContent == (int) CleanerItemContent.Startup)
            {
                return new SetItemsCheckedResponse
                {
                    Response = EResponse.Failed
                };
            }

            // The table is chosen by ItemContent; startup content was already rejected above
            // because it has no table.
            ScannerTables table =
                _tables.FirstOrDefault(item => (int) item.Type == args.ItemContent);

            DatabaseBackendExecuteResults results = DatabaseService.Select(table.TableName,
                new Dictionary<string, string>
                {
                    {args.PropertyName, args.PropertyValue}
                });
            int countResults = 0;
            long sizeResults = 0;
            if (results.Any())
            {
                // Rows already in the requested state are not counted; e.g. three matches, two of
                // them unchecked with sizes 100 and 50, checked now, give ChangedCount 2 and
                // ChangedSize 150.
                foreach (DatabaseBackendExecuteResultItem result in results)
                {
                    if (result[
                        CleanerFileItemsColumn.UserChecked.ToString()]
                        .ToBool() != args.IsChecked)
                    {
                        countResults++;
                        // Rows without a FileSize column add to the count but not to the size.
                        if (result.ContainsKey("FileSize"))
                        {
                            sizeResults += result["FileSize"].ToLong();
                        }
                        table.CheckedStore.SetItem(result["EntryKey"], args.IsChecked);
                    }
                }
            }


            // One Update with the same property filter writes all matching rows, including those
            // already in the wanted state.
            bool success = DatabaseService.Update(table.TableName, new Dictionary<string, string>
            {
                {CleanerFileItemsColumn.UserChecked.ToString(), args.IsChecked.FromBool()}
            }, new Dictionary<string, string>
            {
                {args.PropertyName, args.PropertyValue}
            });
            if (success)
            {
                // The cache entry named by the first selected row is marked stale with -1, as in
                // DoSetItemChecked.
                ResultItemsCache.UpdateEntry(DatabaseService,
                results[0]["RuleCategory"],
                results[0]["RuleSubcategory"],
                new Dictionary<string, string>
                {
                    {CleanerItemsCacheTableColumn.CheckedSize.ToString(), "-1"},
                    {CleanerItemsCacheTableColumn.CheckedItems.ToString(), "-1"}
                });
                return new SetItemsCheckedResponse
                {
                    Response = EResponse.Success,
                    ChangedCount = countResults,
                    ChangedSize = sizeResults
                };
            }
            return new SetItemsCheckedResponse
            {
                Response = EResponse.Failed
            };

        }
        #endregion

        #region Reset Category Items Checked
        /// <summary>
        /// Restores default category selection in each table's store, then rebuilds the whole
        /// cache; item rows' UserChecked values are not written here.
        /// </summary>
        public DefaultResponse ResetAllCategoriesChecked()
        {
            Log.Info(LogModule.Persistence, "ResetAllCategoryChecked <" + GetType().Name + ">");
            foreach (ScannerTables table in _tables)
            {
                table.CheckedStore.SetDefaultCategories(false);
            }

            ResultItemsCache.Rebuild(DatabaseService, false);

            return new DefaultResponse
            {
                Response = EResponse.Success,
            };
        }

        /// <summary>
        /// Restores each item's UserChecked to its rule default for one subcategory and then
        /// rebuilds the cache; returns Failed when no write succeeded, including when no table has
        /// matching rows.
        /// </summary>
        public DefaultResponse ResetAllSubcategoryItemsChecked(CategoryArgs args) 
        {
            Log.Info(LogModule.Persistence, MethodBase.GetCurrentMethod().Name + " " + args.Category + ":" + args.Subcategory);
            bool success = false;
            foreach (ScannerTables table in _tables)
            {
                Dictionary<string, string> filters = new Dictionary<string, string>
                {
                    {CleanerFileItemsColumn.RuleCategory.ToString(), args.Category},
                    {"RuleSubCategory", args.Subcategory}
                };
                DatabaseBackendExecuteResults results = DatabaseService.Select(table.TableName, filters);
                if (results.Any())
                {
                    // !RuleChecked uses the same ! form as !TotalSize in
                    // DoSetSubcategoryItemsChecked, naming the RuleChecked column as the source of
                    // each row's new value.
                    success = (success ||
                        DatabaseService.Update(table.TableName,
                            new Dictionary<string, string>
                            {
                                {CleanerFileItemsColumn.UserChecked.ToString(), "!RuleChecked"}
                            },
                            new Dictionary<string, string>
                            {
                                {CleanerFileItemsColumn.RuleCategory.ToString(), args.Category},
                                {CleanerFileItemsColumn.RuleSubcategory.ToString(), args.Subcategory}
                            }));
                }
            }

            // The cache is rebuilt only after a successful write, so its totals follow the
            // restored defaults.
            if (success)
            {
                ResultItemsCache.Rebuild(DatabaseService, false);
            }
            else
            {
                Log.Error(LogModule.Persistence,
                MethodBase.GetCurrentMethod().Name + " - Cound not reset items");                
            }

            return new DefaultResponse
            {
                Response = success ? EResponse.Success : EResponse.Failed,
            };            
        }

        /// <summary>
        /// Sums checked item counts and sizes over all cache entries whose Checked flag is 1,
        /// validating each entry first; any exception yields Failed with no totals.
        /// </summary>
        public GetSelectedInfoResponse GetSelectedInfo()
        {
            long itemsCount = 0;
            long itemsSize = 0;
            try
            {
                DatabaseBackendExecuteResults categories = ResultItemsCache.GetAllCategories(DatabaseService, null);

                // ValidateEntry is called separately for the count and for the size, so each
                // checked entry is validated twice per call.
                itemsCount =
                    categories.Where(category => category[CleanerItemsCacheTableColumn.Checked.ToString()] == "1")
                        .Sum(category =>
                            ResultItemsCache.ValidateEntry(DatabaseService, category)[
                                CleanerItemsCacheTableColumn.CheckedItems.ToString()].ToLong());
                itemsSize =
                    categories.Where(category => category[CleanerItemsCacheTableColumn.Checked.ToString()] == "1")
                        .Sum(
                            category =>
                                ResultItemsCache.ValidateEntry(DatabaseService, category)[
                                    CleanerItemsCacheTableColumn.CheckedSize.ToString()].ToLong());
                Log.Info(LogModule.Persistence,
                    $"Selected items info: items = {itemsCount}, size ={itemsSize}");
            }
            catch (Exception e)
            {
                Log.Info(LogModule.Persistence,
                    "Not statistics about checked items found: " + e.Message);
                return new GetSelectedInfoResponse
                {
                    Response = EResponse.Failed
                };
            }

            return new GetSelectedInfoResponse
            {
                ItemsCount = itemsCount,
                ItemsSize = itemsSize
            };
        }

        #endregion
        #region Private Helpers
        /// <summary>
        /// A thread that was never started counts as idle; otherwise
        /// CleanerCommonUtils.ThreadIsBusy decides.
        /// </summary>
        private bool QueryIsBusy(Thread queryThread)
        {
            if (queryThread == null)
            {
                return false;
            }
            bool busy = CleanerCommonUtils.ThreadIsBusy(ref queryThread);

            return busy;
        }


        #endregion

        /// <summary>
        /// Add the item to exclude from cleanup to the exclude database table
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public DefaultResponse ExcludeItemFromResult(ExcludeArgs args)
        {
            // Handles each exclusion type in turn; an unknown type returns Failed straight away,
            // leaving earlier types already removed and the cache not rebuilt.
            foreach (KeyValuePair<ExclusionType, List<long>> excludedItem in args.ItemsToExclude)
            {
                string tableName;
                switch (excludedItem.Key)
                {
                    // Boot items are removed from the boot store inside a begin/end update pair,
                    // and this case then moves on to the next exclusion type.
                    case ExclusionType.StartupItemGuid:
                        try
                        {
                            BootStore.BeginUpdate(new BootStoreBeginEndUpdateArgs
                            {
                                Location = BootStoreLocation.Local
                            });
                            foreach (long id in excludedItem.Value)
                            {
                                BootStore.DeleteItem(new BootStoreGetDeleteArgs
                                {
                                    ItemId = id,
                                    Location = BootStoreLocation.Local
                                });
                            }
                        }
                        finally
                        {
                            // EndUpdate sits in finally so it is paired with BeginUpdate even when
                            // a delete throws.
                            BootStore.EndUpdate(new BootStoreBeginEndUpdateArgs
                            {
                                Location = BootStoreLocation.Local
                            });
                        }

                        continue;

                    case ExclusionType.FileName:
                        tableName = "CleanerFileItems";
                        break;
                    case ExclusionType.RegistryEntryKey:
                        tableName = "CleanerRegistryItems";
                        break;
                    // Both database exclusion types delete from the same table by Id.
                    case ExclusionType.DatabaseKey:
                    case ExclusionType.DatabaseValue:
                        tableName = "CleanerDatabaseItems";
                        break;
                    default:
                        return new DefaultResponse
                        {
                            Response = EResponse.Failed
                        };
                }

                // One filter dictionary per id, so each item is deleted by its Id column whatever
                // the exclusion type.
                List<Dictionary<string, string>> deleteItems =
                    excludedItem.Value.Select(item => new Dictionary<string, string>
                    {
                        {CleanerFileItemsColumn.Id.ToString(), item.ToString()}
                    }).ToList();

                // A failed bulk delete returns Failed at once, without rebuilding the cache.
                if (!DatabaseService.BulkDelete(tableName, deleteItems))
                {
                    Log.Error(LogModule.Persistence,
                        "error while executing sql query: " + MethodBase.GetCurrentMethod().Name);
                    return new DefaultResponse
                    {
                        Response = EResponse.Failed
                    };
                }
            }

            // Once all deletions are done the cache is rebuilt, and the boot entry is then added
            // again using BootScan's UnoptimizedSafeItemsCount.
            ResultItemsCache.Rebuild(DatabaseService, false);
            var bootScanStatus = BootScan.GetStatus();
            ResultItemsCache.AddCustomEntry(DatabaseService, "STR_CAT_BOOT_ITEMS", "STR_CAT_BOOT_ITEMS",
                true, bootScanStatus.UnoptimizedSafeItemsCount, 0, "Startup", -1);

            return new DefaultResponse
            {
                Response = EResponse.Success
            };
        }
    }
}
