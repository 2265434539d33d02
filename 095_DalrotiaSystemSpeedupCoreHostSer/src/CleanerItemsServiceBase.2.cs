/*
 * Runs queries over the cleaner scan-results table on background threads, lets clients poll for
 * their results, and changes the checked state of results by category, subcategory or single item.
 * Each Query method checks its own thread field through CleanerCommonUtils.ThreadIsBusy and either
 * starts a lowest-priority task that fills a result field or answers Busy. The matching Get method
 * reports InProgress or Completed and hands the stored result out once, then resets the field.
 * Check changes are written to _checkedStore, to the table through DatabaseService, and to
 * _resultsCache, where CheckedSize is set to "-1"; statistics are then recomputed from the cache.
 * Container must be set before any call, because setting it initializes the cache and the store.
 */
#region

using System;
using System.Collections.Generic;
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
    public abstract partial class CleanerItemsServiceBase : HostBaseService
    {
        #region Properties

        /// <summary>
        /// Every query and check change goes through DatabaseService against ScanResultsTableName,
        /// and it is used without a null check, so it has to be assigned before any public method
        /// runs.
        /// </summary>
        public IDatabaseService DatabaseService { get; set; }
        public ILicenseServiceHost LicenseService { get; set; }
        /// <summary>
        /// Read only by the range query, for the Scanner skip-recent settings.
        /// </summary>
        public ISettingsServiceHost SettingsService { get; set; }

        /// <summary>
        /// Setting a non-null container calls Init on both _resultsCache and _checkedStore with
        /// this service, again on every such assignment; setting null only clears the field and
        /// leaves both objects as they were.
        /// </summary>
        public IUnityContainer Container
        {
            get { return _container; }
            set
            {
                _container = value;
                if (_container != null)
                {
                    _resultsCache.Init(this);
                    _checkedStore.Init(this);
                }
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// QueryCategoryResults and QuerySubcategoryItems both use _queryThread, so this one check
        /// refuses either query while the other is still running. The field goes by ref, so the
        /// helper can change the stored reference.
        /// </summary>
        private bool QueryIsBusy()
        {
            var result = CleanerCommonUtils.ThreadIsBusy(ref _queryThread);
            Log.Spam(LogModule.Handler, "QueryIsBusy: <" + GetType().Name + "> " + result);
            return result;
        }

        /// <summary>
        /// Each busy check guards its own thread field, so queries of different kinds can run side
        /// by side, while a second query of the same kind is refused until the first ends.
        /// </summary>
        private bool CountQueryIsBusy()
        {
            var result = CleanerCommonUtils.ThreadIsBusy(ref _countQueryThread);
            Log.Spam(LogModule.Handler, "CountQueryIsBusy: <" + GetType().Name + "> " + result);
            return result;
        }

        /// <summary>
        /// Guards _rangeQueryThread; the same field is read by GetQuerySubcategoriesResultRange to
        /// decide between InProgress and Completed.
        /// </summary>
        private bool RangeQueryIsBusy()
        {
            var result = CleanerCommonUtils.ThreadIsBusy(ref _rangeQueryThread);
            Log.Spam(LogModule.Handler, "RangeQueryIsBusy: <" + GetType().Name + "> " + result);
            return result;
        }

        /// <summary>
        /// Guards _subcategorySummaryQueryThread for QuerySubcategorySummary and
        /// GetSubcategorySummary.
        /// </summary>
        private bool SubcategorySummaryQueryIsBusy()
        {
            var result = CleanerCommonUtils.ThreadIsBusy(ref _subcategorySummaryQueryThread);
            Log.Spam(LogModule.Handler, "RangeQueryIsBusy: <" + GetType().Name + "> " + result);
            return result;
        }

        /// <summary>
        /// Guards _subcategoryExportListThread; GetSubcategoryExportList also hands out data when
        /// this reports busy, if the data event is signalled.
        /// </summary>
        private bool SubcategoryExportQueryIsBusy()
        {
            var result = CleanerCommonUtils.ThreadIsBusy(ref _subcategoryExportListThread);
            Log.Spam(LogModule.Handler, "RangeQueryIsBusy: <" + GetType().Name + "> " + result);
            return result;
        }

        /// <summary>
        /// Guards _checkAllSubItemsThread; GetCheckAllSubItems combines this with the
        /// _allSubItemsChecked flag.
        /// </summary>
        private bool CheckAllSubItemsThreadIsBusy()
        {
            var result = CleanerCommonUtils.ThreadIsBusy(ref _checkAllSubItemsThread);
            Log.Spam(LogModule.Handler, "RangeQueryIsBusy: <" + GetType().Name + "> " + result);
            return result;
        }

        /// <summary>
        /// Doubles every double quote so the value can sit inside a double-quoted literal, e.g. a"b
        /// becomes a""b; null is passed through as null.
        /// </summary>
        private static string EscapeQuoted(string value)
        {
            return value == null ? null : value.Replace("\"", "\"\"");
        }
        #endregion

        #region Interface: ICleanerItemsService

        /// <summary>
        /// Returns at once: Ok means a task was started, Busy means _queryThread is still running a
        /// category or subcategory query. The data is then fetched by polling
        /// GetQueryCategoriesResult.
        /// </summary>
        public DefaultResponse QueryCategoryResults()
        {
            var result = new DefaultResponse();
            if (QueryIsBusy() == false)
            {
                Log.Info(LogModule.Handler, "QueryCategoryResults <" + GetType().Name + "> -> Execute");
                // The task is named after this method through reflection and runs
                // OnQueryCategoryResults at the lowest thread priority.
                _queryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, OnQueryCategoryResults);
                result.Response = EResponse.Ok;
            }
            else
            {
                Log.Info(LogModule.Handler, "QueryCategoryResults <" + GetType().Name + "> -> Busy");
                result.Response = EResponse.Busy;
            }
            return result;
        }

        /// <summary>
        /// Shares _queryThread with QueryCategoryResults, so only one of the two runs at a time;
        /// args is captured by the lambda and read when the task runs. Results are polled through
        /// GetQuerySubcategoriesResult.
        /// </summary>
        public DefaultResponse QuerySubcategoryItems(CleanerItemsQuerySubcategoryItemsArgs args)
        {
            var result = new DefaultResponse();
            if (QueryIsBusy() == false)
            {
                Log.Info(LogModule.Handler, "QuerySubcategoryItems <" + GetType().Name + "> -> Execute");
                _queryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, () => OnQuerySubcategoryItems(args));
                result.Response = EResponse.Ok;
            }
            else
            {
                Log.Info(LogModule.Handler, "QuerySubcategoryItems <" + GetType().Name + "> -> Busy");
                result.Response = EResponse.Busy;
            }
            return result;
        }

        /// <summary>
        /// Uses its own thread field; the count is collected through
        /// GetQuerySubcategoriesItemsCount, where -1 means no count is waiting.
        /// </summary>
        public DefaultResponse QuerySubcategoriesItemsCount(CleanerItemsQuerySubcategoryItemsCountArgs args)
        {
            var result = new DefaultResponse();
            if (CountQueryIsBusy() == false)
            {
                Log.Info(LogModule.Handler, "QuerySubcategoryItemsCount <" + GetType().Name + "> -> Execute");
                _countQueryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, () => OnQueryCountSubcategoryItems(args));
                result.Response = EResponse.Ok;
            }
            else
            {
                Log.Info(LogModule.Handler, "QuerySubcategoryItemsCount <" + GetType().Name + "> -> Busy");
                result.Response = EResponse.Busy;
            }
            return result;
        }

        /// <summary>
        /// The page of rows built by OnQuerySubcategoryItemRange is collected through
        /// GetQuerySubcategoriesResultRange.
        /// </summary>
        public DefaultResponse QuerySubcategoriesResultRange(CleanerItemsQuerySubcategoryRangeArgs args)
        {
            var result = new DefaultResponse();
            if (RangeQueryIsBusy() == false)
            {
                Log.Info(LogModule.Handler, "QuerySubcategoriesResultRange <" + GetType().Name + "> -> Execute");
                _rangeQueryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, () => OnQuerySubcategoryItemRange(args));
                result.Response = EResponse.Ok;
            }
            else
            {
                Log.Info(LogModule.Handler, "QuerySubcategoriesResultRange <" + GetType().Name + "> -> Busy");
                result.Response = EResponse.Busy;
            }
            return result;
        }

        /// <summary>
        /// The summary is collected through GetSubcategorySummary, which returns the stored
        /// response object as a whole.
        /// </summary>
        public DefaultResponse QuerySubcategorySummary(CleanerItemsQuerySubcategoryItemsArgs args)
        {
            var result = new DefaultResponse();
            if (SubcategorySummaryQueryIsBusy() == false)
            {
                Log.Info(LogModule.Handler, "QuerySubcategoryItemsCount <" + GetType().Name + "> -> Execute");
                _subcategorySummaryQueryThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, () => OnQuerySubcategorySummary(args));
                result.Response = EResponse.Ok;
            }
            else
            {
                Log.Info(LogModule.Handler, "QuerySubcategorySummary <" + GetType().Name + "> -> Busy");
                result.Response = EResponse.Busy;
            }
            return result;
        }

        /// <summary>
        /// The export list is handed out in portions through GetSubcategoryExportList, which also
        /// signals _exportEventContinue after each handoff.
        /// </summary>
        public DefaultResponse QuerySubcategoryExportList(CleanerItemsQuerySubcategoryExportItemsArgs args)
        {
            var result = new DefaultResponse();
            if (SubcategoryExportQueryIsBusy() == false)
            {
                Log.Info(LogModule.Handler, "QuerySubcategoryItems <" + GetType().Name + "> -> Execute");
                _subcategoryExportListThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, () => OnQuerySubCategoryExportListItems(args));
                result.Response = EResponse.Ok;
            }
            else
            {
                Log.Info(LogModule.Handler, "QuerySubcategoryExportList <" + GetType().Name + "> -> Busy");
                result.Response = EResponse.Busy;
            }
            return result;
        }
        /// <summary>
        /// Runs synchronously. The category-wide value goes to the store first. Only when Value is
        /// true is the table written, and when Value is false only the store and the cache entries
        /// change. Afterwards every cache entry gets the new Checked value and CheckedSize "-1",
        /// and statistics are recomputed.
        /// </summary>
        public DefaultResponse SetAllCategoryChecked(CleanerItemsQuerySetValuesArgs args)
        {
            Log.Info(LogModule.Handler, $"SetAllCategoryChecked <{GetType().Name}> {args.Value}");

            _checkedStore.SetAllCategories(_resultsCache, args.Value);
            
            if (args.Value)
            {
                foreach (var entry in _resultsCache.GetAllEntries())
                {
                    // if all the items in the current category are checked, nothing to be done
                    if (entry["TotalItems"].Equals(entry["CheckedItems"])) continue;
                    
                    var subcat = new Dictionary<string, string>{
                        {"RuleCategory", entry["RuleCategory"]},
                        {"RuleSubcategory", entry["RuleSubcategory"]}
                    };
                    
                    var data = subcat;
                    if (!args.IncludeExpertCategories)
                    {
                        data.Add("DefaultChecked", TableHelper.FromBool(true));
                    }
                    _checkedStore.Clear();
                }

                // An empty condition makes the update cover every row of the table; without expert
                // categories it is narrowed to rows whose RuleChecked is true.
                var condition = new Dictionary<string, string>();

                if (!args.IncludeExpertCategories)
                {
                    condition.Add("RuleChecked", TableHelper.FromBool(true));
                }

                DatabaseService.Update(ScanResultsTableName, new Dictionary<string, string> { { "Checked", TableHelper.FromBool(true) } }, condition);
            }
            
            // invalidate the chache and apply the checked settings from database
            _resultsCache.UpdateEntries(new Dictionary<string, string>() {
                {"Checked", TableHelper.FromBool( args.Value)},
                {"CheckedSize", "-1"}
            }, args.IncludeExpertCategories);
            
            CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Runs synchronously and changes no table rows. The store key is Category and Subcategory
        /// joined with no separator, e.g. "Temp" and "Files" give "TempFiles". Only the Checked
        /// column of that cache entry is updated before statistics are recomputed.
        /// </summary>
        public DefaultResponse SetSubcategoryChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
        {
            Log.Info(LogModule.Handler, $"SetSubcategoryChecked <{GetType().Name}> {args.Category}:{args.Subcategory}={args.Value}");

            _checkedStore.SetCategory(args.Category + args.Subcategory, args.Value);
            _resultsCache.UpdateEntry(args.Category, args.Subcategory, new Dictionary<string, string>() {
                {"Checked", TableHelper.FromBool(args.Value)}
            });
            
            CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);

            return new DefaultResponse { Response = EResponse.Ok };
        }

        public DefaultResponse SetSafeCategoriesChecked()
        {
            Log.Info(LogModule.Handler, $"SetSafeCategoriesChecked <{GetType().Name}> ");

            // Selects cache entries that are not checked by default and carry an empty Warning;
            // the same condition limits the store update, the per-entry loop and the final cache
            // update.
            var selectCondition = new Dictionary<string, string> {
                {"DefaultChecked", TableHelper.FromBool(false)},
                {"Warning", ""}
            };

            _checkedStore.SetAllCategories(_resultsCache, true, selectCondition);

            // For each selected subcategory, the rows whose RuleChecked is false and whose Warning
            // is empty are read and recorded as checked in the store; a subcategory with no such
            // rows is skipped.
            foreach (var entry in _resultsCache.GetAllEntries(selectCondition))
            {
                var condition = new Dictionary<string, string> {
                    {"RuleCategory", entry["RuleCategory"]},
                    {"RuleSubcategory", entry["RuleSubcategory"]},
                    {"RuleChecked", TableHelper.FromBool(false)},
                    {"Warning", ""}
                };

                var scanResultsData = DatabaseService.Select(ScanResultsTableName, condition);

                if (scanResultsData.Any())
                {
                    _checkedStore.SetAllItems(scanResultsData, true);
                }
            }


            // A single update then sets Checked on every row with RuleChecked false and an empty
            // Warning across the whole table, not one subcategory at a time.
            DatabaseService.Update(
                ScanResultsTableName,
                new Dictionary<string, string> { {"Checked", TableHelper.FromBool(true)} },
                new Dictionary<string, string> {
                    {"RuleChecked", TableHelper.FromBool(false)},
                    {"Warning", ""}
                });

            // invalidate the cache and apply the checked settings from database
            _resultsCache.UpdateEntries(new Dictionary<string, string>() { { "Checked", TableHelper.FromBool( true) }, { "CheckedSize", "-1" } }, true, selectCondition);

            
            CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);

            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Starts OnSetAllSubcategoryItemsChecked on its own thread. GetCheckAllSubItems reports
        /// completion once the thread has ended and the worker has set _allSubItemsChecked.
        /// </summary>
        public DefaultResponse SetAllSubcategoryItemsChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
        {
            var result = new DefaultResponse();
            if (CheckAllSubItemsThreadIsBusy() == false)
            {
                Log.Info(LogModule.Handler, "SetAllSubcategoryItemsChecked <" + GetType().Name + "> -> Execute");
                _checkAllSubItemsThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, ThreadPriority.Lowest, () => OnSetAllSubcategoryItemsChecked(args));
                result.Response = EResponse.Ok;
            }
            else
            {
                Log.Info(LogModule.Handler, "SetAllSubcategoryItemsChecked <" + GetType().Name + "> -> Busy");
                result.Response = EResponse.Busy;
            }
            return result;
        }

        

        /// <summary>
        /// Looks up the row by Id first, to get its UncheckedEntry key for the store and its
        /// category and subcategory for the cache. The row's Checked column is then written. Ok is
        /// returned only when the update reports success, and in that case that subcategory's
        /// CheckedSize is set to "-1"; otherwise the answer is Error.
        /// </summary>
        public DefaultResponse SetSubcategoryItemChecked(CleanerItemsQuerySetValueArgs args)
        {
            Log.Info(LogModule.Handler, $"SetSubcategoryItemChecked <{GetType().Name}> {args.Id}={args.Value}");

            var scans = DatabaseService.Select(ScanResultsTableName, new Dictionary<string, string> { { "Id", args.Id.ToString() } });
            if (scans.Any())
            {
                _checkedStore.SetItem(scans.First()["UncheckedEntry"], args.Value);
            }

            var updateResult = DatabaseService.Update(ScanResultsTableName, new Dictionary<string, string> { { "Checked", TableHelper.FromBool(args.Value) } }, new Dictionary<string, string> { { "Id", args.Id.ToString() } });

            if (updateResult)
            {
                _resultsCache.UpdateEntry(scans.First()["RuleCategory"], scans.First()["RuleSubcategory"], new Dictionary<string, string>() { { "CheckedSize", "-1" } });
                return new DefaultResponse { Response = EResponse.Ok };
            }
            return new DefaultResponse { Response = EResponse.Error };
        }

        /// <summary>
        /// Matches rows where the caller-named column equals PropertyValue. Only rows whose Checked
        /// differs from IsChecked are counted and stored. Example: three matching rows, two
        /// unchecked with FileSize 100 and 250, IsChecked true, gives ChangedCount 2 and
        /// ChangedSize 350. All matching rows are then updated.
        /// </summary>
        public CleanerItemsSubcategoriesCheckResponse SetSubcategoryItemsChecked(CleanerItemsQuerySetCheckedArgs args)
        {
            Log.Info(LogModule.Handler, $"SetSubcategoryItemChecked <{GetType().Name}> {args.PropertyName}={args.PropertyValue}");

            var scanResults = DatabaseService.Select(ScanResultsTableName, new Dictionary<string, string> { { args.PropertyName, args.PropertyValue } });

            int changedCount = 0;
            long changedSize = 0;

            if (scanResults.Any())
            {
                foreach (var scanItem in scanResults)
                {
                    if (TableHelper.ToBool(scanItem["Checked"]) != args.IsChecked)
                    {
                        changedCount ++;
                        changedSize += TableHelper.ToLong(scanItem["FileSize"]);
                        _checkedStore.SetItem(scanItem["UncheckedEntry"], args.IsChecked);
                    }
                }
            }

            var updateResult = DatabaseService.Update(ScanResultsTableName, new Dictionary<string, string> { { "Checked", TableHelper.FromBool(args.IsChecked) } }, new Dictionary<string, string> { { args.PropertyName, args.PropertyValue } });

            if (updateResult)
            {
                // Only the category and subcategory of the first selected row get CheckedSize
                // reset to "-1".
                _resultsCache.UpdateEntry(scanResults.First()["RuleCategory"], scanResults.First()["RuleSubcategory"], new Dictionary<string, string>() { { "CheckedSize", "-1" } });
                return new CleanerItemsSubcategoriesCheckResponse() { Response = EResponse.Ok, ChangedCount = changedCount, ChangedSize = changedSize };
            }
            return new CleanerItemsSubcategoriesCheckResponse() { Response = EResponse.Error };
        }

        /// <summary>
        /// An empty Ids list returns NothingToExecute and touches neither the table nor the cache.
        /// Otherwise all listed rows are removed in one BulkDelete call.
        /// </summary>
        public DefaultResponse DeleteSubcategoryItems(CleanerItemsDeleteSubcategoryItemsArgs args)
        {
            Log.Info(LogModule.Handler, $"DeleteSubcategoryItems <{GetType().Name}> {args.Category}:{args.Subcategory}={args.Ids.Count}");

            if (args.Ids.Any())
            {
                var rows = args.Ids.Select(i => new Dictionary<string, string> { { "Id", i.ToString() }}).ToList();
                DatabaseService.BulkDelete(ScanResultsTableName, rows);
                
                _resultsCache.UpdateEntry(args.Category, args.Subcategory, new Dictionary<string, string>() { { "CheckedSize", "-1" } });

                // The entry is read back after CheckedSize is reset; when its TotalItems is the
                // string "0", the subcategory is invalidated in the cache.
                var results = _resultsCache.GetEntry(args.Category, args.Subcategory);
                if (results.Any() && results[0]["TotalItems"] == "0")
                {
                    _resultsCache.InvalidateEntry(args.Category, args.Subcategory);
                }

                return new DefaultResponse { Response = EResponse.Ok };
            }
            return new DefaultResponse { Response = EResponse.NothingToExecute };
        }

        /// <summary>
        /// The store is reset to its defaults, with KeepUserChoice passed through. The whole cache
        /// is then rebuilt before statistics are recomputed, so no per-entry update is needed here.
        /// </summary>
        public DefaultResponse ResetAllCategoryChecked(CleanerItemsResetAllCategoryCheckedArgs args)
        {
            Log.Info(LogModule.Handler, $"ResetAllCategoryChecked <{GetType().Name}>");

            _checkedStore.SetDefaultCategories(args.KeepUserChoice);

            _resultsCache.Rebuild();
            CleanerCommonUtils.UpdateStatistics(Name, DatabaseService, _resultsCache);

            return new DefaultResponse { Response = EResponse.Ok };

        }

        #endregion

        #region Interface: ICleanerItemsServiceHost

        /// <summary>
        /// One-shot handoff: while _queryThread runs, the answer is InProgress and the field is
        /// left alone. The first poll after completion gets the data and clears the field, and
        /// later polls get Completed with null Data. A running subcategory query also makes this
        /// report InProgress, because both share the thread field.
        /// </summary>
        public CleanerItemsQueryCategoriesResultResponse GetQueryCategoriesResult()
        {
            var result = new CleanerItemsQueryCategoriesResultResponse
            {
                Response = QueryIsBusy() ? EResponse.InProgress : EResponse.Completed,
                Data = null
            };
            Log.Spam(LogModule.Handler, "GetQueryResult: <" + GetType().Name + "> " + result.Response);
            if (result.Response != EResponse.InProgress)
            {
                if (_queryCategoryResults != null)
                {
                    result.Data = _queryCategoryResults;
                    _queryCategoryResults = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Same one-shot handoff as GetQueryCategoriesResult, for _querySubcategoryResults and on
        /// the same _queryThread.
        /// </summary>
        public CleanerItemsQuerySubcategoriesResultResponse GetQuerySubcategoriesResult()
        {
            var result = new CleanerItemsQuerySubcategoriesResultResponse
            {
                Response = QueryIsBusy() ? EResponse.InProgress : EResponse.Completed,
                Data = null
            };
            Log.Spam(LogModule.Handler, "GetQueryResult: <" + GetType().Name + "> " + result.Response);
            if (result.Response != EResponse.InProgress)
            {
                if (_querySubcategoryResults != null)
                {
                    result.Data = _querySubcategoryResults;
                    _querySubcategoryResults = null;
                }
            }
            return result;
        }

        /// <summary>
        /// -1 marks "no count waiting": a real count is returned once and the field is set back to
        /// -1, so a later poll returns Completed with Count -1.
        /// </summary>
        public CleanerItemsSubcategoriesCountResponse GetQuerySubcategoriesItemsCount()
        {
            var result = new CleanerItemsSubcategoriesCountResponse
            {
                Response = CountQueryIsBusy() ? EResponse.InProgress : EResponse.Completed,
                Count = -1
            };
            Log.Spam(LogModule.Handler, "GetQueryResult: <" + GetType().Name + "> " + result.Response);
            if (result.Response != EResponse.InProgress)
            {
                if (_querySubcategoryCount != -1)
                {
                    result.Count = _querySubcategoryCount;
                    _querySubcategoryCount = -1;
                }
            }
            return result;
        }

        /// <summary>
        /// One-shot handoff of the last page built by OnQuerySubcategoryItemRange; Data is null
        /// while the range thread runs or once the page has been taken.
        /// </summary>
        public CleanerItemsSubcategoriesRangeResponse GetQuerySubcategoriesResultRange()
        {
            var result = new CleanerItemsSubcategoriesRangeResponse
            {
                Response = RangeQueryIsBusy() ? EResponse.InProgress : EResponse.Completed,
                Data = null
            };
            Log.Spam(LogModule.Handler, "GetQueryResult: <" + GetType().Name + "> " + result.Response);
            if (result.Response != EResponse.InProgress)
            {
                if (_querySubcategoryRangeResults != null)
                {
                    result.Data = _querySubcategoryRangeResults;
                    _querySubcategoryRangeResults = null;
                }
            }
            return result;
        }

        /// <summary>
        /// When a stored summary exists, the whole stored response object replaces the local one,
        /// including whatever Response value it holds, and the field is cleared.
        /// </summary>
        public CleanerItemsSubcategoriesSummaryResponse GetSubcategorySummary()
        {
            var result = new CleanerItemsSubcategoriesSummaryResponse
            {
                Response = SubcategorySummaryQueryIsBusy() ? EResponse.InProgress : EResponse.Completed
            };
            Log.Spam(LogModule.Handler, "GetQueryResult: <" + GetType().Name + "> " + result.Response);
            if (result.Response != EResponse.InProgress)
            {
                if (_querySubcategorySummaryResults != null)
                {
                    result = _querySubcategorySummaryResults;
                    _querySubcategorySummaryResults = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Completed is reported only when the thread is idle and _allSubItemsChecked is true, and
        /// the flag is then cleared, so completion is seen once. Every other case, including an
        /// idle thread before any run, is answered with InProgress.
        /// </summary>
        public DefaultResponse GetCheckAllSubItems()
        {
            var result = new DefaultResponse { Response = CheckAllSubItemsThreadIsBusy() ? EResponse.InProgress : EResponse.Completed };
            Log.Spam(LogModule.Handler, "GetQueryResult: <" + GetType().Name + "> " + result.Response);
            if (result.Response != EResponse.InProgress && _allSubItemsChecked)
            {
                _allSubItemsChecked = false;
            }
            else
            {
                result.Response = EResponse.InProgress;
            }
            return result;
        }

        /// <summary>
        /// WaitOne(0) tests the data event without blocking and, being an AutoResetEvent, consumes
        /// the signal. When data is signalled or the thread has finished, the gathered list is
        /// returned and replaced by a fresh one, and _exportEventContinue is set; otherwise List is
        /// not assigned.
        /// </summary>
        public CleanerItemsSubcategoriesExportListResponse GetSubcategoryExportList()
        {
            var result = new CleanerItemsSubcategoriesExportListResponse
            {
                Response = SubcategoryExportQueryIsBusy() ? EResponse.InProgress : EResponse.Completed
            };
            Log.Spam(LogModule.Handler, "GetQueryResult: <" + GetType().Name + "> " + result.Response);
            if (_exportEventData.WaitOne(0) || result.Response == EResponse.Completed)
            {
                result.List = _querySubcategoryExportList;
                _querySubcategoryExportList = new List<string>();
                _exportEventContinue.Set();
            }
            return result;
        }
        #endregion

        #region Private fields

        /// <summary>
        /// Name and ScanResultsTableName start as empty strings, and -1 matches the "no count
        /// waiting" check in GetQuerySubcategoriesItemsCount. Both export events start unsignalled.
        /// The cache and the store are created here but initialized only when Container is set.
        /// </summary>
        protected CleanerItemsServiceBase()
        {
            Name = "";
            ScanResultsTableName = "";
            _querySubcategoryCount = -1;
            _querySubcategoryExportList = new List<string>();
            _resultsCache = new CleanerResultsCache();
            _checkedStore = new CleanerCheckedStore();
            _exportEventData = new AutoResetEvent(false);
            _exportEventContinue = new AutoResetEvent(false);
        }

        /// <summary>
        /// Builds the category tree from the cache: for each category row its subcategory rows are
        /// fetched, passed through ValidateEntry, and their string columns converted to typed
        /// fields with TableHelper. The field is assigned before it is filled;
        /// GetQueryCategoriesResult reads it only when QueryIsBusy reports false.
        /// </summary>
        private void OnQueryCategoryResults()
        {
            var results = _resultsCache.GetCategories();

            _queryCategoryResults = new List<CleanerItemsCategoryData>(results.Count);
            foreach (var queryResult in results)
            {
                var subResults = _resultsCache.GetSubcategories(queryResult["RuleCategory"]);
                var categoryResult = new CleanerItemsCategoryData { Caption = queryResult["RuleCategory"], Subcategories = new List<CleanerItemsSubcategoryData>(subResults.Count) };
                foreach (var subResult in subResults)
                {
                    var validResult = _resultsCache.ValidateEntry(subResult);
                    categoryResult.Subcategories.Add(new CleanerItemsSubcategoryData
                    {
                        Checked =  TableHelper.ToBool(validResult["Checked"]),
                        Category = validResult["RuleCategory"],
                        ItemsChecked = TableHelper.ToLong(validResult["CheckedItems"]),
                        ItemsCount = TableHelper.ToLong(validResult["TotalItems"]),
                        ItemsSize = TableHelper.ToLong(validResult["TotalSize"]),
                        ItemsCheckedSize = TableHelper.ToLong(validResult["CheckedSize"]),
                        Caption = validResult["RuleSubcategory"],
                        DefaultChecked = TableHelper.ToBool(validResult["DefaultChecked"]),
                        Warning = validResult["Warning"],
                        SafeRule = TableHelper.ToBool(validResult["SafeRule"])
                    });
                }
                _queryCategoryResults.Add(categoryResult);
            }
        }

        /// <summary>
        /// The condition always limits rows to the category and subcategory. A search filter is
        /// added only when both SearchColumn and SearchQuery are non-empty, with the quote-escaped
        /// query wrapped in % wildcards, e.g. tmp gives "%tmp%".
        /// </summary>
        private void OnQuerySubcategoryItemRange(CleanerItemsQuerySubcategoryRangeArgs args)
        {
            Dictionary<string, string> condition = null;

            if (args.SearchColumn != "" && args.SearchQuery != "")
            {
                condition = new Dictionary<string, string> { { "RuleCategory", args.Category }, { "RuleSubcategory", args.Subcategory }, { args.SearchColumn, "! LIKE \"%" + EscapeQuoted(args.SearchQuery) + "%\"" } };
            }
            else
            {
                condition = new Dictionary<string, string> { { "RuleCategory", args.Category }, { "RuleSubcategory", args.Subcategory } };
            }
            // When SkipCreatedWithinEnabled reads 1, a ModifiedTime condition is added whose day
            // count comes from SkipCreatedWithin, by default 30, giving DATE('now','-30 days').
            if (ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithinEnabled", "0") == 1)
            {
                condition.Add("ModifiedTime", "!<DATE('now','-" + ServiceHelper.ReadSetting(SettingsService, "Scanner", "SkipCreatedWithin", "30") + " days')");
            }

            // SelectRange applies the sort column, order, page size and start index; each returned
            // row is converted by OnQuerySubcategoryItem into the page stored for
            // GetQuerySubcategoriesResultRange.
            var results = DatabaseService.SelectRange(ScanResultsTableName, condition, args.SortColumn, args.ItemOrder, args.Count, args.StartIndex);
            _querySubcategoryRangeResults = new List<CleanerItemsSubcategoryItemData>(results.Count);
            foreach (var queryResult in results)
            {
                _querySubcategoryRangeResults.Add(OnQuerySubcategoryItem(queryResult));
            }
        }

        /// <summary>
        /// The condition covers the subcategory, plus a FileName filter with the quote-escaped
        /// Contains text between % wildcards when Contains is not empty. Matching rows are recorded
        /// in the store and then updated in the table with the same condition. CheckedSize is reset
        /// only if the update succeeds.
        /// </summary>
        private void OnSetAllSubcategoryItemsChecked(CleanerItemsQuerySetSubcategoryValueArgs args)
        {
            var condition = new Dictionary<string, string>();
            if (args.Contains != "")
            {
                condition = new Dictionary<string, string> { { "RuleCategory", args.Category }, { "RuleSubcategory", args.Subcategory }, { "FileName", "! LIKE \"%" + EscapeQuoted(args.Contains) + "%\"" } };
            }
            else
            {
                condition = new Dictionary<string, string> { { "RuleCategory", args.Category }, { "RuleSubcategory", args.Subcategory } };
            }

            var scanResultData = DatabaseService.Select(ScanResultsTableName, condition);

            if (scanResultData.Any())
                _checkedStore.SetAllItems(scanResultData, args.Value);

            var updateResult = DatabaseService.Update(ScanResultsTableName, new Dictionary<string, string> { { "Checked", TableHelper.FromBool(args.Value) } }, condition);

            if (updateResult)
            {
                _resultsCache.UpdateEntry(args.Category, args.Subcategory, new Dictionary<string, string>() { { "CheckedSize", "-1" } });
            }
            // The flag is set whether or not the update succeeded; GetCheckAllSubItems reads it to
            // report Completed once.
            _allSubItemsChecked = true;
        }
        #endregion

    }
}
