/*
 * Serves one cleaner scanner's scan results from the database to a polling client: category lists,
 * a subcategory's items, counts, pages, summaries and export lists, plus changes to which
 * categories and items are checked. Long queries run on lowest-priority background threads started
 * by the Query methods. Each kind keeps at most one thread, answers Busy while that thread runs,
 * and leaves its result in a field that the matching Get method hands over once and then clears.
 * Checked-state changes are written to the results tables, recorded in the checked store and
 * mirrored into the results cache, after which statistics are refreshed. Most row selections are
 * limited to this scanner by matching the Backend column to Name, and SubcategoryTable picks the
 * table a subcategory lives in.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	/// <summary>
	/// Derived classes supply Name, the results table or tables, and OnQuerySubcategoryItem, which
	/// turns one database row into the item data the client sees.
	/// </summary>
	public abstract class CleanerItemsServiceBase : HostBaseService, ICleanerItemsServiceHost, ICleanerItemsServiceBase
	{
		#region Properties

		/// <summary>
		/// Value of the Backend column that marks this scanner's rows; it is added to the where
		/// conditions of most selects and updates, so rows of other scanners sharing a table stay
		/// untouched.
		/// </summary>
		public string Name = "";
		/// <summary>
		/// Single results table used when ScanResultsTableNames is null, and the fallback for
		/// SubcategoryTable when no table holds rows for the requested subcategory.
		/// </summary>
		public string ScanResultsTableName  = "";
        // The privacy scan writes its file, registry and database rows each in its own table (the worker's PrivacyScanner):
        // the category list reads them as one, a subcategory's page lists and checks the table that holds its rows.
        public string[] ScanResultsTableNames;
        /// <summary>
        /// Table last chosen by SubcategoryTable; it stays null until a subcategory call has run,
        /// and until then ItemsTable falls back to ScanResultsTableName.
        /// </summary>
        private string _subcategoryTable;
        /// <summary>
        /// Every table this scanner writes to, so bulk updates can loop over it whether one table
        /// or several are configured.
        /// </summary>
        private string[] Tables => ScanResultsTableNames ?? new[] { ScanResultsTableName };
        /// <summary>
        /// Table used by the per-item setters, which get only an Id or a property value and so
        /// cannot resolve a subcategory themselves; they rely on a subcategory call having set
        /// _subcategoryTable first.
        /// </summary>
        private string ItemsTable => _subcategoryTable ?? ScanResultsTableName;

        /// <summary>
        /// With one table this is just its name; with several it is a parenthesised UNION ALL
        /// subquery over the columns the category list needs. For tables A and CleanerRegistryItems
        /// it yields "(SELECT Backend, ..., FileSize FROM A UNION ALL SELECT Backend, ..., 0 AS
        /// FileSize FROM CleanerRegistryItems)", so the registry table contributes a constant 0 as
        /// its FileSize and both halves keep the same column list.
        /// </summary>
        internal string CategoriesTableName => ScanResultsTableNames == null ? ScanResultsTableName : "(" + string.Join(" UNION ALL ", ScanResultsTableNames.Select(table =>
            "SELECT Backend, RuleCategory, RuleSubcategory, RuleChecked, UserChecked, Warning, ModifiedTime, " + (table == "CleanerRegistryItems" ? "0 AS " : "") + "FileSize FROM " + table)) + ")";

        /// <summary>
        /// Returns the first table, in Tables order, that has at least one row for this Backend,
        /// category and subcategory, or ScanResultsTableName when none has. It also stores the
        /// choice in _subcategoryTable, so every call changes which table ItemsTable points to; the
        /// last call from any thread wins.
        /// </summary>
        private string SubcategoryTable(string category, string subcategory)
        {
            var where = new Dictionary<string, string> { { "Backend", Name }, { "RuleCategory", category }, { "RuleSubcategory", subcategory } };
            return _subcategoryTable = Tables.FirstOrDefault(table => DatabaseService.SelectCount(table, where) > 0) ?? ScanResultsTableName;
        }

        /// <summary>
        /// Every log line in this class goes to the system cleaner module.
        /// </summary>
        protected const LogModule LogModules = LogModule.SystemCleaner;

        [Dependency]
		public IDatabaseService DatabaseService { get; set; }

        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }

        /// <summary>
        /// Assigning the container is what sets up the results cache and checked store, so this
        /// setter carries the start-up order.
        /// </summary>
        private IUnityContainer _container;

        [Dependency]
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                // A null container skips set-up. Init reads DatabaseService, LicenseService and
                // ScanResultsTableName as they are at this moment, so those must already be
                // assigned when Container is set.
                if (_container != null)
                {
                    _resultsCache.Init(this);
                    // The store's content kind is Registry only when the single-table name is
                    // exactly CleanerRegistryItems; any other name, including the empty default,
                    // selects File.
                    _checkedStore.Init(ScanResultsTableName == "CleanerRegistryItems" ? CleanerItemContent.Registry : CleanerItemContent.File, DatabaseService, LicenseService);
                }
            }
        }
        #endregion

        #region Iterator

        /// <summary>
        /// Holds the last finished count; -1 means no count is ready, either because the count
        /// thread is still running or because the result was already collected.
        /// </summary>
        private int _querySubcategoryCount = -1;
        private const ThreadPriority QueryThreadPriority = ThreadPriority.Lowest;
        /// <summary>
        /// Lines collected by the export thread; GetSubcategoryExportList swaps in a new empty list
        /// each time it hands a batch over.
        /// </summary>
        private List<string> _querySubcategoryExportList = new List<string>();

        private readonly CleanerResultsCache _resultsCache = new CleanerResultsCache();
        private readonly CleanerCheckedStore _checkedStore = new CleanerCheckedStore();
        /// <summary>
        /// Export handshake: the export thread sets _exportEventData when a batch is ready, and the
        /// poller sets _exportEventContinue once it has taken the batch. Both are auto-reset, so
        /// each Set releases exactly one wait.
        /// </summary>
        private readonly AutoResetEvent _exportEventData = new AutoResetEvent(false);
        private readonly AutoResetEvent _exportEventContinue = new AutoResetEvent(false);

        private Thread _queryThread;
        private Thread _countQueryThread;
        private Thread _rangeQueryThread;
        private Thread _subcategorySummaryQueryThread;
        private Thread _subcategoryExportListThread;
        private Thread _checkAllSubItemsThread;
        /// <summary>
        /// Result fields written by the worker threads and read by the Get methods; null means
        /// nothing is waiting to be collected.
        /// </summary>
        private List<CleanerItemsCategoryData> _queryCategoryResults;
        private List<CleanerItemsSubcategoryItemData> _querySubcategoryResults;
        private List<CleanerItemsSubcategoryItemData> _querySubcategoryRangeResults;
        private CleanerItemsSubcategoriesSummaryResponse _querySubcategorySummaryResults;

        #endregion

        #region Query

        /// <summary>
        /// Doubles every double quote so the value stays inside the double-quoted LIKE pattern it
        /// is put into, and maps null to an empty string. For example ab"c becomes ab""c. Percent
        /// signs and underscores are left as they are, so in a search they still act as LIKE
        /// wildcards.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value ?? "").Replace("\"", "\"\"");
        }

        /// <summary>
        /// Each busy check passes its thread field by reference to the shared helper and logs the
        /// answer at spam level, since clients call these on every poll.
        /// </summary>
        private bool QueryIsBusy()
        {
            var isBusy = CleanerCommonUtils.ThreadIsBusy(ref _queryThread);

            Log.Spam(LogModules, "QueryIsBusy: <" + GetType().Name + "> " + isBusy);

            return isBusy;
        }

        private bool CountQueryIsBusy()
        {
            var isBusy = CleanerCommonUtils.ThreadIsBusy(ref _countQueryThread);

            Log.Spam(LogModules, "CountQueryIsBusy: <" + GetType().Name + "> " + isBusy);

            return isBusy;
        }

        private bool RangeQueryIsBusy()
        {
           var isBusy = CleanerCommonUtils.ThreadIsBusy(ref _rangeQueryThread);

            Log.Spam(LogModules, "RangeQueryIsBusy: <" + GetType().Name + "> " + isBusy);

            return isBusy;
        }

        private bool SubcategorySummaryQueryIsBusy()
        {
            var isBusy = CleanerCommonUtils.ThreadIsBusy(ref _subcategorySummaryQueryThread);

            Log.Spam(LogModules, "RangeQueryIsBusy: <" + GetType().Name + "> " + isBusy);

            return isBusy;
        }

        private bool SubcategoryExportQueryIsBusy()
        {
            var isBusy = CleanerCommonUtils.ThreadIsBusy(ref _subcategoryExportListThread);

            Log.Spam(LogModules, "RangeQueryIsBusy: <" + GetType().Name + "> " + isBusy);

            return isBusy;
        }

        private bool CheckAllSubItemsThreadIsBusy()
        {
            var isBusy = CleanerCommonUtils.ThreadIsBusy(ref _checkAllSubItemsThread);

            Log.Spam(LogModules, "RangeQueryIsBusy: <" + GetType().Name + "> " + isBusy);

            return isBusy;
        }

        /// <summary>
        /// Starts a background build of the category tree and answers Busy while an earlier query
        /// is running. QueryCategoryResults and QuerySubcategoryItems share _queryThread, so only
        /// one of the two can run at a time, and either Get method reports Running while the
        /// other's query is active.
        /// </summary>
        public DefaultResponse QueryCategoryResults()
        {
            var response = new DefaultResponse();
            if (!QueryIsBusy())
            {
                Log.Info(LogModules, "QueryCategoryResults <" + GetType().Name + "> -> Execute");
                _queryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QueryThreadPriority, () =>
                {
                    // Get categories
                    var categories = _resultsCache.GetCategories();

                    // Assigned before it is filled, so a client that polls only after the thread
                    // has ended sees the complete list; GetQueryCategoriesResult never hands it
                    // out while the thread is still busy.
                    _queryCategoryResults = new List<CleanerItemsCategoryData>(categories.Count);

                    // Iterate categories
                    foreach (var item in categories)
                    {
                        // Get category subcategories
                        var subcategories = _resultsCache.GetSubcategories(item["RuleCategory"]);

                        // Create category result item
                        var categoryResult = new CleanerItemsCategoryData
                        {
                            Caption = item["RuleCategory"],
                            Subcategories = new List<CleanerItemsSubcategoryData>(subcategories.Count)
                        };

                        // Iterate category subcategories
                        foreach (var subcategory in subcategories)
                        {
                            // Validate subcategory
                            var validatedEntry = _resultsCache.ValidateEntry(subcategory);

                            // Create subcategory result item
                            categoryResult.Subcategories.Add(new CleanerItemsSubcategoryData
                            {
                                Checked = TableHelper.ToBool(validatedEntry["Checked"]),
                                Category = validatedEntry["RuleCategory"],
                                ItemsChecked = TableHelper.ToLong(validatedEntry["CheckedItems"]),
                                ItemsCount = TableHelper.ToLong(validatedEntry["TotalItems"]),
                                ItemsSize = TableHelper.ToLong(validatedEntry["TotalSize"]),
                                ItemsCheckedSize = TableHelper.ToLong(validatedEntry["CheckedSize"]),
                                Caption = validatedEntry["RuleSubcategory"],
                                DefaultChecked = TableHelper.ToBool(validatedEntry["DefaultChecked"]),
                                Warning = validatedEntry["Warning"],
                                SafeRule = validatedEntry.ContainsKey("SafeRule") && TableHelper.ToBool(validatedEntry["SafeRule"])
                            });
                        }

                        // A category is added even when it has no subcategories, so it is shown
                        // with an empty list.
                        _queryCategoryResults.Add(categoryResult);
                    }
                });
                // Success here means only that the thread was started; the data itself arrives
                // through GetQueryCategoriesResult.
                response.Response = EResponse.Success;
            }
            else
            {
                Log.Info(LogModules, "QueryCategoryResults <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
            }

            return response;
        }

        /// <summary>
        /// Called once per selected row by the item, range and export queries; the export also
        /// reads the returned Checked, Location and Name.
        /// </summary>
        protected abstract CleanerItemsSubcategoryItemData OnQuerySubcategoryItem(DatabaseBackendExecuteResultItem item);

        /// <summary>
        /// Loads every row of one subcategory on the shared query thread; the client collects the
        /// list with GetQuerySubcategoriesResult.
        /// </summary>
        public DefaultResponse QuerySubcategoryItems(CleanerItemsQuerySubcategoryItemsArgs args)
        {
            var response = new DefaultResponse();
            if (!QueryIsBusy())
            {
                Log.Info(LogModules, "QuerySubcategoryItems <" + GetType().Name + "> -> Execute");

                _queryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QueryThreadPriority, () =>
                {
                    var whereConditions = new Dictionary<string, string>() {{"Backend", Name}, {"RuleCategory", args.Category}, {"RuleSubcategory", args.Subcategory}};

                    // When the skip-recent setting is 1, only rows modified more than N days ago
                    // are kept. With the default N of 30 the condition becomes ?<DATE('now','-30
                    // days'), using the SQLite date function; the same filter is repeated in each
                    // subcategory query below so counts, pages and summaries agree.
                    if (ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1)
                    {
                        whereConditions.Add("ModifiedTime", "?<DATE('now','-" + ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithin", "30") + " days')");
                    }


                    // Resolving the table here also sets the table that later per-item check
                    // changes use.
                    var items = DatabaseService.Select(SubcategoryTable(args.Category, args.Subcategory), whereConditions);

                    _querySubcategoryResults = new List<CleanerItemsSubcategoryItemData>(items.Count);

					foreach (var item in items)
					{
					    _querySubcategoryResults.Add(OnQuerySubcategoryItem(item));
					}
				});
				response.Response = EResponse.Success;
			}
            else
            {
                Log.Info(LogModules, "QuerySubcategoryItems <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
			}

			return response;
        }

        /// <summary>
        /// Counts the rows of a subcategory on its own thread, optionally filtered by a search
        /// column, so a count can run alongside an item or range query.
        /// </summary>
        public DefaultResponse QuerySubcategoriesItemsCount(CleanerItemsQuerySubcategoryItemsCountArgs args)
		{
			var response = new DefaultResponse();
            if (!CountQueryIsBusy())
            {
                Log.Info(LogModules, "QuerySubcategoryItemsCount <" + GetType().Name + "> -> Execute");

                _countQueryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QueryThreadPriority, () =>
				{
					// Set -1 as default count, which means that the count query is still running
					_querySubcategoryCount = -1;
				    var whereConditions = new Dictionary<string, string>();
				    // The search filter is applied only when both the column and the query are
				    // non-empty; otherwise the count covers the whole subcategory. A query of foo
				    // on FileName adds FileName ? LIKE "%foo%".
				    if (args.SearchColumn != "" && args.SearchQuery != "")
				    {
				        whereConditions = new Dictionary<string, string>()
				        {
				            {"Backend", Name},
				            {"RuleCategory", args.Category},
				            {"RuleSubcategory", args.Subcategory},
				            {args.SearchColumn, "? LIKE \"%" + EscapeSqlLiteral(args.SearchQuery) + "%\""}
				        };
				    }
				    else
				    {
				        whereConditions = new Dictionary<string, string>()
				        {
				            {"Backend", Name},
				            {"RuleCategory", args.Category},
				            {"RuleSubcategory", args.Subcategory},
				        };
				    }

				    if (ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1)
				    {
				        whereConditions.Add("ModifiedTime", "?<DATE('now','-" + ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithin", "30") + " days')");
				    }


					var count = DatabaseService.SelectCount(SubcategoryTable(args.Category, args.Subcategory), whereConditions);

					// Written only after the select has finished; until then the field keeps the
					// -1 set at the start of the thread, which the Get method treats as not ready.
					_querySubcategoryCount = (int)count;
				});
				response.Response = EResponse.Success;
			}
            else
            {
                Log.Info(LogModules, "QuerySubcategoryItemsCount <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
			}

			return response;
		}

		/// <summary>
		/// Fetches one sorted page of a subcategory with the same search and age filters as the
		/// count, so a page and its count describe the same rows. StartIndex 100 with Count 50 asks
		/// for the 50 rows that follow the first 100 in sort order.
		/// </summary>
		public DefaultResponse QuerySubcategoriesResultRange(CleanerItemsQuerySubcategoryRangeArgs args)
		{
			var response = new DefaultResponse();
			if (!RangeQueryIsBusy())
            {
				Log.Info(LogModules, "QuerySubcategoriesResultRange <" + GetType().Name + "> -> Execute");

                _rangeQueryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QueryThreadPriority, () =>
				{
				    Dictionary<string, string> whereConditions = null;
				    if (args.SearchColumn != "" && args.SearchQuery != "")
				    {
				        whereConditions = new Dictionary<string, string>()
				        {
				            {"Backend", Name},
				            {"RuleCategory", args.Category},
				            {"RuleSubcategory", args.Subcategory},
				            {args.SearchColumn, "? LIKE \"%" + EscapeSqlLiteral(args.SearchQuery) + "%\""}
				        };
				    }
				    else
				    {
				        whereConditions = new Dictionary<string, string>()
				        {
				            {"Backend", Name},
				            {"RuleCategory", args.Category},
				            {"RuleSubcategory", args.Subcategory}
				        };
				    }

				    if (ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1)
				    {
				        whereConditions.Add("ModifiedTime", "?<DATE('now','-" + ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithin", "30") + " days')");
				    }

				    var categories = DatabaseService.SelectRange(SubcategoryTable(args.Category, args.Subcategory), whereConditions, 
                        args.SortColumn, args.ItemOrder, args.Count, args.StartIndex);

					// Replaces the previous page in one assignment; an uncollected earlier page is
					// discarded.
					_querySubcategoryRangeResults = new List<CleanerItemsSubcategoryItemData>(categories.Count);
					foreach (var item in categories)
					{
					    _querySubcategoryRangeResults.Add(OnQuerySubcategoryItem(item));
					}
				});
				response.Response = EResponse.Success;
			}
            else
            {
                Log.Info(LogModules, "QuerySubcategoriesResultRange <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
			}

			return response;
		}

        #endregion

        #region Query

        /// <summary>
        /// Computes the subcategory totals on a separate thread, mapping the database summary's
        /// achievable and checked counts and sizes onto the response fields.
        /// </summary>
        public DefaultResponse QuerySubcategorySummary(CleanerItemsQuerySubcategoryItemsArgs args)
		{
			var response = new DefaultResponse();
			if (!SubcategorySummaryQueryIsBusy())
			{
				Log.Info(LogModules, "QuerySubcategoryItemsCount <" + GetType().Name + "> -> Execute");

				_subcategorySummaryQueryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QueryThreadPriority, () =>
				{
					// Cleared at the start so a summary left over from an earlier run is never
					// handed out as this run's result.
					_querySubcategorySummaryResults = null;
				    var whereConditions = new Dictionary<string, string>()
				    {
				        {"Backend", Name},
				        {"RuleCategory", args.Category},
				        {"RuleSubcategory", args.Subcategory}
				    };

				    if (ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1)
				    {
				        whereConditions.Add("ModifiedTime", "?<DATE('now','-" + ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithin", "30") + " days')");
				    }

                    var subcategorySummary = DatabaseService.GetSubcategorySummary(SubcategoryTable(args.Category, args.Subcategory), whereConditions);

				    _querySubcategorySummaryResults = new CleanerItemsSubcategoriesSummaryResponse
				    {
				        Count = subcategorySummary.AchievableCount,
				        Checked = subcategorySummary.CheckedCount,
				        TotalFileSize = subcategorySummary.AchievableSize,
				        SelectedFileSize = subcategorySummary.CheckedSize
				    };
				});
				response.Response = EResponse.Success;
			}
			else
			{
                Log.Info(LogModules, "QuerySubcategorySummary <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
			}

			return response;
		}

        /// <summary>
        /// Streams a subcategory's rows as text lines for export. To bound memory, the worker
        /// pauses after each large batch until the client has collected it through
        /// GetSubcategoryExportList.
        /// </summary>
        public DefaultResponse QuerySubcategoryExportList(CleanerItemsQuerySubcategoryExportItemsArgs args)
		{
            var response = new DefaultResponse();
            if (!SubcategoryExportQueryIsBusy())
            {
                Log.Info(LogModules, "QuerySubcategoryItems <" + GetType().Name + "> -> Execute");

                _subcategoryExportListThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QueryThreadPriority, () =>
                {
                    var whereConditions = new Dictionary<string, string>() {{"Backend", Name}, {"RuleCategory", args.Category}, {"RuleSubcategory", args.Subcategory}};

                    if (ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1)
                    {
                        whereConditions.Add("ModifiedTime", "?<DATE('now','-" + ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithin", "30") + " days')");
                    }


                    var items = DatabaseService.Select(SubcategoryTable(args.Category, args.Subcategory), whereConditions);

                    // Both events are reset before the first batch so a signal left over from an
                    // earlier export cannot release the handshake early.
                    _exportEventData.Reset();
                    _exportEventContinue.Reset();

                    var counter = 0;
                    foreach (var item in items)
                    {
                        var resultItem = OnQuerySubcategoryItem(item);

                        // Create file path
                        _querySubcategoryExportList.Add("[" + (resultItem.Checked ? "X" : " ") + "] " + Path.Combine(resultItem.Location, resultItem.Name));

                        // The counter is raised before the test, so a batch is released on the
                        // 40001st line; after the reset each following batch is also 40001 lines
                        // long.
                        if (++counter > 40000)
						{
						    counter = 0;

                            // Signal that one bulk of data is ready
                            _exportEventData.Set();

                            // Stop export process until signal that data was accepted
                            _exportEventContinue.WaitOne();
						}
                    }

                    // Signals the last, partial batch. If no line was added since the last pause,
                    // the poller receives an empty list.
                    _exportEventData.Set();
                });
                response.Response = EResponse.Success;
            }
            else
            {
                Log.Info(LogModules, "QuerySubcategoryExportList <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
            }

            return response;
		}

		/// <summary>
		/// Sets or clears every category of this scanner at once. When checking, this scanner's
		/// rows are also marked checked in every table, limited to rule-checked rows unless expert
		/// categories are included.
		/// </summary>
		public DefaultResponse SetAllCategoryChecked(CleanerItemsQuerySetValuesArgs args)
		{
            Log.Info(LogModules, "SetAllCategoryChecked <" + GetType().Name + "> " + args.Value);

            _checkedStore.SetAllCategories(args.Value, new Dictionary<string, string> { { "Backend", Name } }); // this scanner's categories only

            // Update all currently shown strays if check all
		    if (args.Value)
		    {
                foreach (var entry in _resultsCache.GetAllEntries())
		        {
		            // TotalItems and CheckedItems are compared as strings; any cached entry that
		            // is not fully checked clears the checked store, however many such entries
		            // there are.
		            if (!entry["TotalItems"].Equals(entry["CheckedItems"]))
		            {
                        var whereDict = new Dictionary<string, string> { { "RuleCategory", entry["RuleCategory"] }, { "RuleSubcategory", entry["RuleSubcategory"] } };

                        if (!args.IncludeExpertCategories)
		                    whereDict.Add("DefaultChecked", TableHelper.FromBool(true));

                        // Force reload from db
                        _checkedStore.Clear();
		            }
		        }

		        var whereDict2 = new Dictionary<string, string> { { "Backend", Name } }; // this scanner's rows of the shared results table
                if (!args.IncludeExpertCategories)
                    whereDict2.Add("RuleChecked", TableHelper.FromBool(true));

                // Updates every table in Tables because, with several result tables, a category's
                // rows may sit in any of them.
                foreach (var table in Tables) DatabaseService.Update(table,
                    new Dictionary<string, string> { { "UserChecked", TableHelper.FromBool(true) } }, whereDict2);
            }

            // Update all currently shown categories
            _resultsCache.UpdateEntries(new Dictionary<string, string>
                {
                    {"Checked", TableHelper.FromBool(args.Value)},
                    {"CheckedSize", "-1"}
                }, args.IncludeExpertCategories);

            // Every synchronous setter ends by refreshing statistics from the database and the
            // updated cache.
            CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);

            return new DefaultResponse {Response = EResponse.Success};
        }

		/// <summary>
		/// Changes only the category-level flag: the store key is category and subcategory joined
		/// with no separator, so Browser and Cache give BrowserCache. Item rows in the database are
		/// left as they are.
		/// </summary>
		public DefaultResponse SetSubcategoryChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
		{
            Log.Info(LogModules, "SetSubcategoryChecked <" + GetType().Name + "> " + args.Category + ":" + args.Subcategory + "=" + args.Value);

            _checkedStore.SetCategory(args.Category + args.Subcategory, args.Value);

            // Update category
            _resultsCache.UpdateEntry(args.Category, args.Subcategory, new Dictionary<string, string>
                {
                    {"Checked", TableHelper.FromBool(args.Value)}
                });

            CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);

			return new DefaultResponse { Response = EResponse.Success };
		}

        /// <summary>
        /// Checks every category that is not checked by default and carries no warning, and marks
        /// its not rule-checked, warning-free rows as user-checked.
        /// </summary>
        public DefaultResponse SetSafeCategoriesChecked()
        {
            Log.Info(LogModules, "SetSafeCategoriesChecked <" + GetType().Name + "> ");

            // An empty Warning value is the condition that selects categories without a warning.
            var whereShown = new Dictionary<string, string>
                {
                    { "DefaultChecked", TableHelper.FromBool(false) },
                    { "Warning", "" }
                };

            // Set all entries checked which are not set as default
            _checkedStore.SetAllCategories(true, new Dictionary<string, string>(whereShown) { { "Backend", Name } });

            // Set all items in db checked which are not in show list
            foreach (var entry in _resultsCache.GetAllEntries(whereShown))
            {
                // Picks the rows of this cached entry that the rule leaves unchecked, so only
                // those are recorded in the checked store as newly checked.
                var whereHidden = new Dictionary<string, string> 
                { 
                    { "Backend", Name },
                    { "RuleCategory", entry["RuleCategory"] },
                    { "RuleSubcategory", entry["RuleSubcategory"] },
                    { "RuleChecked", TableHelper.FromBool(false) },
                    { "Warning", "" }
                };

                // Store item in file
                var items = DatabaseService.Select(SubcategoryTable(entry["RuleCategory"], entry["RuleSubcategory"]), whereHidden);
                if (items.Any())
                {
                    _checkedStore.SetAllItems(items, true);
                }
            }

            // Update db table
            foreach (var table in Tables) DatabaseService.Update(table,
                new Dictionary<string, string> { { "UserChecked", TableHelper.FromBool(true) } },
                new Dictionary<string, string> { { "Backend", Name }, { "RuleChecked", TableHelper.FromBool(false) }, { "Warning", "" } });            

            // Update all currently shown non warning categories
            _resultsCache.UpdateEntries(new Dictionary<string, string>
                {
                    {"Checked", TableHelper.FromBool(true)},
                    {"CheckedSize", "-1"}
                }, true, whereShown);

            CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Checks or unchecks all rows of a subcategory on a background thread, or only rows whose
        /// FileName contains args.Contains when it is non-empty. GetCheckAllSubItems reports when
        /// it is done.
        /// </summary>
        public DefaultResponse SetAllSubcategoryItemsChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
		{
            var response = new DefaultResponse();
            if (!CheckAllSubItemsThreadIsBusy())
            {
                Log.Info(LogModules, "SetAllSubcategoryItemsChecked <" + GetType().Name + "> -> Execute");

                _checkAllSubItemsThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, QueryThreadPriority, () =>
                {
                    Dictionary<string, string> whereConditions;
                    var table = SubcategoryTable(args.Category, args.Subcategory);

                    if (args.Contains != "")
                    {
                        whereConditions = new Dictionary<string, string>
                        {
                            { "Backend", Name },
                            { "RuleCategory", args.Category },
                            { "RuleSubcategory", args.Subcategory },
                            { "FileName", "? LIKE \"%" + EscapeSqlLiteral(args.Contains) + "%\"" }
                        };
                    }
                    else
                    {
                        whereConditions = new Dictionary<string, string>
                        {
                            { "Backend", Name },
                            { "RuleCategory", args.Category },
                            { "RuleSubcategory", args.Subcategory }
                        };
                    }

                    // Store current found items to be able to set it on browsing to non search view
                    var items = DatabaseService.Select(table, whereConditions);
                    if (items.Any())
                    {
                        _checkedStore.SetAllItems(items, args.Value);
                    }


                    // Update db table
                    var results = DatabaseService.Update(table,
                        new Dictionary<string, string> {{"UserChecked", TableHelper.FromBool(args.Value)}}, whereConditions);

                    // Update current results with filter
                    if (results)
                    {
                        _resultsCache.UpdateEntry(args.Category, args.Subcategory, new Dictionary<string, string>
                        {
                            {"CheckedSize", "-1"}
                        });
                    }

                    // Set even when the update failed, so completion is reported either way; the
                    // Get method reads and clears it.
                    _allSubItemsChecked = true;
                });

                response.Response = EResponse.Success;
            }
            else
            {
                Log.Info(LogModules, "SetAllSubcategoryItemsChecked <" + GetType().Name + "> -> Busy");
                response.Response = EResponse.Busy;
            }

            return response;
        }

        /// <summary>
        /// Sets one item by its Id, in the table last chosen by SubcategoryTable, and records its
        /// EntryKey in the checked store.
        /// </summary>
        public DefaultResponse SetSubcategoryItemChecked(CleanerItemsQuerySetValueArgs args)
        {
            Log.Info(LogModules, "SetSubcategoryItemChecked <" + GetType().Name + "> " + args.Id + "=" + args.Value);

            // Store item in file
            var items = DatabaseService.Select(ItemsTable, new Dictionary<string, string> { { "Id", args.Id.ToString() } });
            if (items.Any())
            {
                _checkedStore.SetItem(items[0]["EntryKey"], args.Value);
            }

            // Update db table
            var results = DatabaseService.Update(ItemsTable,
                new Dictionary<string, string> { { "UserChecked", TableHelper.FromBool(args.Value) } },
                new Dictionary<string, string> {{"Id", args.Id.ToString()}});

            // Update current results with filter
            if (results)
            {
                _resultsCache.UpdateEntry(items[0]["RuleCategory"], items[0]["RuleSubcategory"], new Dictionary<string, string>
                {
                    {"CheckedSize", "-1"}
                });

                return new DefaultResponse { Response = EResponse.Success };
            }

            return new DefaultResponse { Response = EResponse.Fail };
        }

        /// <summary>
        /// Sets the checked state of every row of this scanner whose given column equals the given
        /// value, and reports how many rows and bytes actually change.
        /// </summary>
        public CleanerItemsSubcategoriesCheckResponse SetSubcategoryItemsChecked(CleanerItemsQuerySetCheckedArgs args)
        {
            Log.Info(LogModules, "SetSubcategoryItemChecked <" + GetType().Name + "> " + args.PropertyName + "=" + args.PropertyValue);

            // Store items in file
            var items = DatabaseService.Select(ItemsTable, new Dictionary<string, string> { { "Backend", Name }, { args.PropertyName, args.PropertyValue } });

            var changeCountItems = 0;
            long changeSizeItems = 0;
            if (items.Any())
            {
                foreach (var item in items)
                {
                    // Only rows whose current UserChecked differs are counted and sent to the
                    // store. Three matching rows, two of them unchecked with FileSize 100 and 50,
                    // checked with IsChecked true, give ChangedCount 2 and ChangedSize 150.
                    if (TableHelper.ToBool(item["UserChecked"]) != args.IsChecked)
                    {
                        changeCountItems++;
                        changeSizeItems += TableHelper.ToLong(item["FileSize"]);
                        _checkedStore.SetItem(item["EntryKey"], args.IsChecked);
                    }
                }
            }

            // Update db table
            var success = DatabaseService.Update(ItemsTable,
                new Dictionary<string, string> { { "UserChecked", TableHelper.FromBool(args.IsChecked) } },
                new Dictionary<string, string> { { "Backend", Name }, { args.PropertyName, args.PropertyValue } });

            // Update current results with filter
            if (success)
            {
                _resultsCache.UpdateEntry(items[0]["RuleCategory"], items[0]["RuleSubcategory"], new Dictionary<string, string>
                {
                    {"CheckedSize", "-1"}
                });

                return new CleanerItemsSubcategoriesCheckResponse { Response = EResponse.Success, ChangedCount = changeCountItems, ChangedSize = changeSizeItems };
            }

            return new CleanerItemsSubcategoriesCheckResponse { Response = EResponse.Fail };

        }

        /// <summary>
        /// Deletes the given item Ids from the subcategory's table; an empty Id list changes
        /// nothing and returns InvalidArguments.
        /// </summary>
        public DefaultResponse DeleteSubcategoryItems(CleanerItemsDeleteSubcategoryItemsArgs args)
		{
            Log.Info(LogModules, "DeleteSubcategoryItems <" + GetType().Name + "> " + args.Category + ":" + args.Subcategory + "=" + args.Ids.Count);

			if (args.Ids.Any())
			{
                // Delete items from local db
                var whereChecked = args.Ids.Select(id => new Dictionary<string, string> { { "Id", id.ToString() } }).ToList();

                DatabaseService.BulkDelete(SubcategoryTable(args.Category, args.Subcategory), whereChecked);

                // Update category and delete from cache if empty
                _resultsCache.UpdateEntry(args.Category, args.Subcategory, new Dictionary<string, string>
                {
                    { "CheckedSize", "-1" }
                });

                // Invalidate home screen cache entry
                var entry = _resultsCache.GetEntry(args.Category, args.Subcategory);
                // TotalItems is compared with the string 0, so an entry is dropped from the home
                // screen cache only when its refreshed total is exactly zero.
                if (entry.Any() && entry[0]["TotalItems"] == "0")
                {
                    _resultsCache.InvalidateEntry(args.Category, args.Subcategory);
                }

                return new DefaultResponse { Response = EResponse.Success };
			}

			return new DefaultResponse { Response = EResponse.InvalidArguments };
        }

		/// <summary>
		/// Returns category checks to their defaults, keeping the user's own choices when
		/// KeepUserChoice is set, then rebuilds the whole results cache from the database.
		/// </summary>
		public DefaultResponse ResetAllCategoryChecked(CleanerItemsResetAllCategoryCheckedArgs args)
		{
            Log.Info(LogModules, "ResetAllCategoryChecked <" + GetType().Name + ">");

            // Reset cache
            _checkedStore.SetDefaultCategories(args.KeepUserChoice);

            // Rebuild cache
            _resultsCache.Rebuild();

            CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Copies each row's RuleChecked into UserChecked for one subcategory, using the same
        /// ?-prefixed expression form as the other conditions here, so items go back to what the
        /// rules suggest.
        /// </summary>
        public DefaultResponse ResetAllSubcategoryItemsChecked(CleanerItemsQuerySubcategoryItemsArgs args)
        {
            Log.Info(LogModules, "ResetAllSubcategoryItemsChecked <" + GetType().Name + "> " + args.Category + ":" + args.Subcategory);

            // Update db table
            var results = DatabaseService.Update(SubcategoryTable(args.Category, args.Subcategory),
                new Dictionary<string, string> { { "UserChecked", "?RuleChecked" } },
                new Dictionary<string, string> { { "Backend", Name }, { "RuleCategory", args.Category }, { "RuleSubcategory", args.Subcategory } });

            // Rebuild cache
            if (results)
            {
                _resultsCache.Rebuild();

                CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);
            }

            return new DefaultResponse { Response = results ? EResponse.Success : EResponse.Fail };
        }

        #endregion

        #region Query

        /// <summary>
        /// Poll for QueryCategoryResults: Running while the shared query thread is busy, otherwise
        /// Finished with the list, which is then cleared so a second poll gets Finished with no
        /// data.
        /// </summary>
        public CleanerItemsQueryCategoriesResultResponse GetQueryCategoriesResult()
		{
			var response = new CleanerItemsQueryCategoriesResultResponse
			{
				Response = QueryIsBusy() ? EResponse.Running : EResponse.Finished,
				Data = null
			};

            Log.Spam(LogModules, "GetQueryResult: <" + GetType().Name + "> " + response.Response);

            if (response.Response != EResponse.Running && _queryCategoryResults != null)
			{
                response.Data = _queryCategoryResults;

                _queryCategoryResults = null;
			}

			return response;
		}

		/// <summary>
		/// Same one-time hand-over for QuerySubcategoryItems; because the query thread is shared,
		/// this also reports Running while a category query is active.
		/// </summary>
		public CleanerItemsQuerySubcategoriesResultResponse GetQuerySubcategoriesResult()
		{
            var response = new CleanerItemsQuerySubcategoriesResultResponse
			{
				Response = QueryIsBusy() ? EResponse.Running : EResponse.Finished,
                Data = null
			};

            Log.Spam(LogModules, "GetQueryResult: <" + GetType().Name + "> " + response.Response);

            if (response.Response != EResponse.Running && _querySubcategoryResults != null)
			{
                response.Data = _querySubcategoryResults;

                _querySubcategoryResults = null;
			}

			return response;
		}

		/// <summary>
		/// Returns the count once after the count thread ends, then resets it to -1; a later poll
		/// gets Finished with Count -1.
		/// </summary>
		public CleanerItemsSubcategoriesCountResponse GetQuerySubcategoriesItemsCount()
		{
			var response = new CleanerItemsSubcategoriesCountResponse
			{
				Response = CountQueryIsBusy() ? EResponse.Running : EResponse.Finished,
				Count = -1
			};

            Log.Spam(LogModules, "GetQueryResult: <" + GetType().Name + "> " + response.Response);

            if (response.Response != EResponse.Running && _querySubcategoryCount != -1)
			{
                response.Count = _querySubcategoryCount;

                _querySubcategoryCount = -1;
			}

			return response;
		}

		/// <summary>
		/// Hands over the fetched page once after the range thread ends, then clears it.
		/// </summary>
		public CleanerItemsSubcategoriesRangeResponse GetQuerySubcategoriesResultRange()
		{
            var response = new CleanerItemsSubcategoriesRangeResponse
			{
				Response = RangeQueryIsBusy() ? EResponse.Running : EResponse.Finished,
                Data = null
			};

            Log.Spam(LogModules, "GetQueryResult: <" + GetType().Name + "> " + response.Response);

			if (response.Response != EResponse.Running && _querySubcategoryRangeResults != null)
			{
                response.Data = _querySubcategoryRangeResults;

                _querySubcategoryRangeResults = null;
			}

			return response;
		}

		/// <summary>
		/// When a summary is ready, the stored summary object itself becomes the response, stamped
		/// Finished, and the field is cleared; before that only the status is set.
		/// </summary>
		public CleanerItemsSubcategoriesSummaryResponse GetSubcategorySummary()
		{
			var response = new CleanerItemsSubcategoriesSummaryResponse
			{
				Response = SubcategorySummaryQueryIsBusy() ? EResponse.Running : EResponse.Finished
			};

            Log.Spam(LogModules, "GetQueryResult: <" + GetType().Name + "> " + response.Response);

			if (response.Response != EResponse.Running && _querySubcategorySummaryResults != null)
			{
				response = _querySubcategorySummaryResults;
				response.Response = EResponse.Finished;

				_querySubcategorySummaryResults = null;
			}

			return response;
		}

        /// <summary>
        /// Set by the check-all thread when it ends and cleared by the poll that reports the end.
        /// </summary>
        private bool _allSubItemsChecked = false;

        /// <summary>
        /// Reports Finished only once, on the first poll after the thread has ended and set the
        /// flag; every other poll, including one with no job ever started, gets Running.
        /// </summary>
        public DefaultResponse GetCheckAllSubItems()
		{
            var response = new DefaultResponse
			{
                Response = CheckAllSubItemsThreadIsBusy() ? EResponse.Running : EResponse.Finished
			};

            Log.Spam(LogModules, "GetQueryResult: <" + GetType().Name + "> " + response.Response);

            if (response.Response != EResponse.Running && _allSubItemsChecked)
			{
                _allSubItemsChecked = false;
			}
			else
			{
                response.Response = EResponse.Running;
			}

            return response;
		}

		/// <summary>
		/// Consumer side of the export handshake. WaitOne(0) takes a ready-batch signal without
		/// blocking; when there is one, or the thread has ended, the current list is handed over,
		/// replaced by an empty one, and the paused worker is released.
		/// </summary>
		public CleanerItemsSubcategoriesExportListResponse GetSubcategoryExportList()
		{
			var response = new CleanerItemsSubcategoriesExportListResponse
			{
				Response = SubcategoryExportQueryIsBusy() ? EResponse.Running : EResponse.Finished
			};

            Log.Spam(LogModules, "GetQueryResult: <" + GetType().Name + "> " + response.Response);

			// Once the export thread has ended, every poll takes this branch, so after the final
			// batch later polls return empty lists.
			if (_exportEventData.WaitOne(0) || response.Response == EResponse.Finished)
			{
				response.List = _querySubcategoryExportList;
				_querySubcategoryExportList = new List<string>();

				_exportEventContinue.Set();
			}

			return response;
        }

		#endregion
    }
}
