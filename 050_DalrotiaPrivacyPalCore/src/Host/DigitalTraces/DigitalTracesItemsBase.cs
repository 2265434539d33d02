/*
 * Serves a cleaner UI's requests against one result table in the database: listing categories and
 * items, checking or unchecking rows, and summarising counts. Subclasses fix the table name, the
 * filter column, the item mapping and whether categories exist, while the base holds the shared
 * query and update logic. Each Query method clears its cache, sets a busy flag and runs the work
 * on a background task, returning Accepted at once. The matching Get method answers Busy until
 * that task clears the flag, then returns the cached result, or InternalError when none was built.
 * Check and reset methods start a background update and also return Accepted immediately, so their
 * failures reach only the log, and every task relies on the injected DatabaseService.
 */
using System;
using System.Linq;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

using Microsoft.Practices.Unity;

// ReSharper disable InconsistentNaming

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    /// <summary>
    /// Implements ICleanerItemsServiceBase for one table; a derived class chooses which table by
    /// setting TableName in InitializeDb.
    /// </summary>
    public abstract class DigitalTracesItemsBase : ICleanerItemsServiceBase
    {
        /// <summary>
        /// Table that every query and update targets. It is concatenated straight into the SQL text
        /// of the custom selects, so it must be a valid table name exactly as written. It is set in
        /// InitializeDb during construction.
        /// </summary>
        protected string TableName;

        /// <summary>
        /// True from the moment QueryResultCategories starts until its background task finishes,
        /// and GetResultCategories answers Busy meanwhile. It is protected, together with the cache
        /// below, so a derived override of QueryResultCategories can keep the same protocol.
        /// </summary>
        protected bool _queryCategoriesBusy;
        /// <summary>
        /// Category rows from the last finished category query; null before the first query, while
        /// one runs, or after it failed.
        /// </summary>
        protected System.Collections.Generic.List<DictionaryResponse> _cacheCleanerCategories;

        /// <summary>
        /// Plays the same role as the categories flag, for QueryResultItems and GetResultItems.
        /// </summary>
        private bool _queryItemsBusy;
        /// <summary>
        /// Item rows for the last queried category, each mapped by OnQueryItem; null until a query
        /// succeeds.
        /// </summary>
        private System.Collections.Generic.List<DictionaryResponse> _cacheItems;

        /// <summary>
        /// Guards QueryItemsSummary: while true, a new summary query is refused with NotAcceptable
        /// and GetItemsSummary answers Busy.
        /// </summary>
        private bool _queryItemsSummaryBusy;
        /// <summary>
        /// Last computed totals; GetItemsSummary hands out this very instance rather than a copy.
        /// </summary>
        private CleanerItemsSummaryResponse _cacheItemsSummary;

        #region Dependencies

        /// <summary>
        /// Filled by Unity property injection after the constructor has returned, so it is still
        /// null inside the constructor and InitializeDb.
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Calls the abstract InitializeDb from the base constructor, so the derived override runs
        /// before the derived constructor body. The override should only set plain values such as
        /// TableName and must not use injected members.
        /// </summary>
        protected DigitalTracesItemsBase()
        {
            InitializeDb();
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Must set TableName; it is called from the base constructor.
        /// </summary>
        protected abstract void InitializeDb();

        /// <summary>
        /// When false, QueryResultCategories, CheckResultCategory and CheckAllResultCategories
        /// return UnknownError without starting any work.
        /// </summary>
        protected abstract bool HasCategories();

        /// <summary>
        /// Names the column that the Filter argument of CheckAllResultItems and
        /// ResetAllItemsToDefault is matched against.
        /// </summary>
        protected abstract string ColumnToFilter();

        /// <summary>
        /// Turns one row of the item select into the dictionary sent to callers; it runs on the
        /// background task of QueryResultItems.
        /// </summary>
        protected abstract DictionaryResponse OnQueryItem(DatabaseBackendExecuteResultItem item);

        #endregion

        /// <summary>
        /// Builds the where value for the filter column: the text "! LIKE", then the filter wrapped
        /// in percent wildcards and double quotes, with each embedded double quote doubled so the
        /// quoted literal stays closed. For example, the filter ab"c gives ! LIKE "%ab""c%". The
        /// shown callers test for null or empty first, since Replace called on a null string would
        /// throw.
        /// </summary>
        private static string NotLikeFilterValue(string filter)
        {
            return @"! LIKE ""%" + filter.Replace(@"""", @"""""") + @"%""";
        }

        #region ICleanerItemsServiceBase

        /// <summary>
        /// Wraps the derived class's answer in a response object without touching the database.
        /// </summary>
        public HasCategoriesResponse HasCategories(CleanerHasCategoriesArgs args)
        {
            return new HasCategoriesResponse
                   {
                       HasCategories = HasCategories()
                   };
        }

        /// <summary>
        /// Maps one row of the GROUP BY query. Column keys such as "SUM(Checked)" must match the
        /// select list text exactly. Checked is true when at least one item in the category is
        /// checked. For example, with 5 items and 2 checked, ItemsCount is 5, ItemsCheckedCount is 2
        /// and Checked is true.
        /// </summary>
        protected virtual DictionaryResponse OnQueryCategoryItem(DatabaseBackendExecuteResultItem item)
        {
            return new DictionaryResponse
                   {
                       Dictionary = new System.Collections.Generic.List<DictionaryResponseItem>
                                    {
                                        new DictionaryResponseItem
                                        {
                                            Key = CleanerCategoryItems.CategoryName.ToString(),
                                            Value = item[CleanerResultTableBaseColumn.Category.ToString()]
                                        },

                                        new DictionaryResponseItem
                                        {
                                            Key = CleanerCategoryItems.Checked.ToString(),
                                            Value = TableHelper.ToLong(item["SUM(Checked)"], 0) > 0
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = CleanerCategoryItems.ItemsCount.ToString(),
                                            Value = TableHelper.ToLong(item["COUNT(Category)"], 0)
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = CleanerCategoryItems.ItemsCheckedCount.ToString(),
                                            Value = TableHelper.ToLong(item["SUM(Checked)"], 0)
                                        }
                                    }
                   };
        }

        /// <summary>
        /// Starts the per-category count in the background and returns Accepted before it has run;
        /// callers poll GetResultCategories for the outcome. It is virtual so a derived class can
        /// select extra aggregate columns.
        /// </summary>
        public virtual DefaultResponse QueryResultCategories(CleanerQueryCategoriesArgs args)
        {
            if (!HasCategories())
            {
                return new DefaultResponse
                       {
                           Response = EResponse.UnknownError
                       };
            }

            // Flag and cache are reset before the task starts, so a GetResultCategories call made
            // right after this returns already sees Busy rather than the previous list. The flag
            // is not tested first, so a second call while one runs starts another task.
            _queryCategoriesBusy = true;
            _cacheCleanerCategories = null;

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      // Returns one row per distinct Category, and the select list
                                      // text must match the keys read in OnQueryCategoryItem. For
                                      // example, rows in category A (3 rows, 1 checked) and B (2
                                      // rows, none checked) give two result rows: A,3,1 and B,2,0.
                                      string sqlStatement = "SELECT Category, COUNT(Category), SUM(Checked) FROM " + TableName + " GROUP BY Category";

                                      DatabaseBackendExecuteResults results = DatabaseService.CustomSelect(sqlStatement, null);
                                      // A null result leaves the cache null, which
                                      // GetResultCategories reports as InternalError. A non-null
                                      // result with no rows gives an empty list and Successfull.
                                      if (results != null)
                                      {
                                          _cacheCleanerCategories = new System.Collections.Generic.List<DictionaryResponse>();

                                          foreach (var item in results)
                                          {
                                              _cacheCleanerCategories.Add(OnQueryCategoryItem(item));
                                          }
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      // Discards any partly filled list so a failed query never
                                      // looks successful.
                                      _cacheCleanerCategories = null;

                                      Log.Error(LogModule.Database, "QueryResultCategories failed: " + ex.Message);
                                  }

                                  // Cleared after success and after failure alike, because the
                                  // catch swallows the exception; without it GetResultCategories
                                  // would keep answering Busy.
                                  _queryCategoriesBusy = false;
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }

        /// <summary>
        /// Polling counterpart of QueryResultCategories. It answers Busy while the task runs.
        /// Afterwards it returns InternalError when no list exists (never queried, null result or
        /// exception), otherwise Successfull with the list.
        /// </summary>
        public CleanerCategoriesResponse GetResultCategories(CleanerGetResultsArgs args)
        {
            if (_queryCategoriesBusy)
            {
                return new CleanerCategoriesResponse
                       {
                           Response = EResponse.Busy
                       };
            }

            return new CleanerCategoriesResponse
                   {
                       Response = (_cacheCleanerCategories == null) ? EResponse.InternalError : EResponse.Successfull,
                       Categories = _cacheCleanerCategories
                   };
        }

        /// <summary>
        /// Unlike the category query, this is not gated by HasCategories. It loads the rows
        /// selected by args.Category as the Category value, using the same busy and cache protocol.
        /// </summary>
        public DefaultResponse QueryResultItems(CleanerCategoryArgs args)
        {
            // Reset before the task starts so GetResultItems sees Busy at once; the flag is not
            // tested, so a repeated call starts another task.
            _queryItemsBusy = true;
            _cacheItems = null;

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      var dict = new System.Collections.Generic.Dictionary<string, string>
                                                 {
                                                     {CleanerResultTableBaseColumn.Category.ToString(), args.Category}
                                                 };

                                      // Rows are selected by the single Category entry, and each
                                      // one is mapped by the derived OnQueryItem.
                                      DatabaseBackendExecuteResults results = DatabaseService.Select(TableName, dict);
                                      if (results != null)
                                      {
                                          _cacheItems = new System.Collections.Generic.List<DictionaryResponse>();

                                          foreach (var item in results)
                                          {
                                              _cacheItems.Add(OnQueryItem(item));
                                          }
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      // Drops a partly built list so the failure surfaces as
                                      // InternalError in GetResultItems.
                                      _cacheItems = null;

                                      Log.Error(LogModule.Database, "QueryResultItems failed: " + ex.Message);
                                  }

                                  // Cleared on both paths so GetResultItems stops answering Busy.
                                  _queryItemsBusy = false;
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }

        /// <summary>
        /// Uses the same Busy, InternalError and Successfull rules as GetResultCategories, applied
        /// to the item list.
        /// </summary>
        public CleanerItemsResponse GetResultItems(CleanerGetResultItemsArgs args)
        {
            if (_queryItemsBusy)
            {
                return new CleanerItemsResponse
                       {
                           Response = EResponse.Busy
                       };
            }

            return new CleanerItemsResponse
                   {
                       Response = (_cacheItems == null) ? EResponse.InternalError : EResponse.Successfull,
                       Items = _cacheItems
                   };
        }

        /// <summary>
        /// Sets Checked on the rows of one category to args.Value in the background. Accepted only
        /// means the task was started.
        /// </summary>
        public DefaultResponse CheckResultCategory(CleanerCategoryCheckArgs args)
        {
            if (!HasCategories())
            {
                return new DefaultResponse
                       {
                           Response = EResponse.UnknownError
                       };
            }

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      // TableHelper.FromBool converts the flag into the string
                                      // value written to the Checked column; all check and reset
                                      // updates go through it.
                                      var dictChange = new System.Collections.Generic.Dictionary<string, string>
                                                       {
                                                           {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(args.Value)}
                                                       };

                                      var dictWhere = new System.Collections.Generic.Dictionary<string, string>
                                                      {
                                                          {CleanerResultTableBaseColumn.Category.ToString(), args.Category}
                                                      };

                                      // Both a false return from Update and an exception end only
                                      // in the log, because the caller has already received
                                      // Accepted.
                                      if (!DatabaseService.Update(TableName, dictChange, dictWhere))
                                      {
                                          Log.Error(LogModule.DatabaseCore, "Could not un-/check items in: " + TableName);
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      Log.Error(LogModule.Database, "CheckResultCategory failed: " + ex.Message);
                                  }
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }

        /// <summary>
        /// Works like CheckResultCategory, but the update is not limited to one category.
        /// </summary>
        public DefaultResponse CheckAllResultCategories(CleanerCategoryCheckAllArgs args)
        {
            if (!HasCategories())
            {
                return new DefaultResponse
                       {
                           Response = EResponse.UnknownError
                       };
            }

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      var dictChange = new System.Collections.Generic.Dictionary<string, string>
                                                       {
                                                           {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(args.Value)}
                                                       };

                                      // Empty dictionary: the update carries no where entries at
                                      // all.
                                      var dictWhere = new System.Collections.Generic.Dictionary<string, string>();

                                      if (!DatabaseService.Update(TableName, dictChange, dictWhere))
                                      {
                                          Log.Error(LogModule.DatabaseCore, "Could not un-/check all items in: " + TableName);
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      Log.Error(LogModule.Database, "CheckAllResultCategories failed: " + ex.Message);
                                  }
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }

        /// <summary>
        /// Changes one row addressed by its Id. It is not gated by HasCategories, so it also serves
        /// tables without categories.
        /// </summary>
        public DefaultResponse CheckResultItem(CleanerItemCheckArgs args)
        {
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      var dictChange = new System.Collections.Generic.Dictionary<string, string>
                                                       {
                                                           {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(args.Value)}
                                                       };

                                      // args.ItemId is converted to its string form to serve as
                                      // the Id value in the where entries.
                                      var dictWhere = new System.Collections.Generic.Dictionary<string, string>
                                                      {
                                                          {CleanerResultTableBaseColumn.Id.ToString(), args.ItemId.ToString()}
                                                      };

                                      if (!DatabaseService.Update(TableName, dictChange, dictWhere))
                                      {
                                          Log.Error(LogModule.DatabaseCore, "Could not un-/check items in: " + TableName);
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      Log.Error(LogModule.Database, "CheckResultItem failed: " + ex.Message);
                                  }
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }

        /// <summary>
        /// Sets Checked within args.Category. When args.Filter is non-empty, the filter column also
        /// receives the "! LIKE" value, so the rows are narrowed further by that pattern.
        /// </summary>
        public DefaultResponse CheckAllResultItems(CleanerItemCheckAllArgs args)
        {
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      var dictChange = new System.Collections.Generic.Dictionary<string, string>
                                                       {
                                                           {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(args.Value)}
                                                       };

                                      var dictWhere = new System.Collections.Generic.Dictionary<string, string>
                                                      {
                                                          {CleanerResultTableBaseColumn.Category.ToString(), args.Category}
                                                      };

                                      // A null or empty filter adds no condition, which leaves
                                      // only the category.
                                      if (!string.IsNullOrEmpty(args.Filter))
                                      {
                                          dictWhere.Add(ColumnToFilter(), NotLikeFilterValue(args.Filter));
                                      }

                                      if (!DatabaseService.Update(TableName, dictChange, dictWhere))
                                      {
                                          Log.Error(LogModule.DatabaseCore, "Could not un-/check items in: " + TableName);
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      Log.Error(LogModule.Database, "CheckAllResultItems failed: " + ex.Message);
                                  }
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }

        /// <summary>
        /// Unlike the other Query methods, this one refuses a second call with NotAcceptable while
        /// one is running instead of restarting.
        /// </summary>
        public DefaultResponse QueryItemsSummary(CleanerGetResultItemsArgs args)
        {
            if (_queryItemsSummaryBusy)
            {
                return new DefaultResponse
                       {
                           Response = EResponse.NotAcceptable
                       };
            }

            _queryItemsSummaryBusy = true;
            _cacheItemsSummary = null;

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      // There is no GROUP BY, so the result is a single row over
                                      // the whole table regardless of category. For example, 10
                                      // rows with 4 checked give COUNT(*) 10 and SUM(Checked) 4,
                                      // stored as ItemsCount 10 and ItemsCheckedCount 4.
                                      string sqlStatement = @"SELECT COUNT(*), SUM(Checked) FROM " + TableName;

                                      DatabaseBackendExecuteResults results = DatabaseService.CustomSelect(sqlStatement, null);
                                      // At least one non-null row is needed; otherwise the cache
                                      // stays null and GetItemsSummary reports InternalError.
                                      if ((results != null) && (results.Any()) && (results[0] != null))
                                      {
                                          _cacheItemsSummary = new CleanerItemsSummaryResponse
                                                               {
                                                                   ItemsCount = TableHelper.ToLong(results[0]["COUNT(*)"], 0),
                                                                   ItemsCheckedCount = TableHelper.ToLong(results[0]["SUM(Checked)"], 0),

                                                                   Response = EResponse.Successfull
                                                               };
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      _cacheItemsSummary = null;

                                      Log.Error(LogModule.Database, "QueryItemsSummary failed: " + ex.Message);
                                  }

                                  // Cleared after success and after failure, so a later
                                  // QueryItemsSummary is accepted again.
                                  _queryItemsSummaryBusy = false;
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }

        /// <summary>
        /// Returns Busy, InternalError, or the cached object itself, which already carries
        /// Successfull from when it was built.
        /// </summary>
        public CleanerItemsSummaryResponse GetItemsSummary(CleanerGetResultsArgs args)
        {
            if (_queryItemsSummaryBusy)
            {
                return new CleanerItemsSummaryResponse
                       {
                           Response = EResponse.Busy
                       };
            }

            if (_cacheItemsSummary == null)
            {
                return new CleanerItemsSummaryResponse
                       {
                           Response = EResponse.InternalError
                       };
            }

            return _cacheItemsSummary;
        }

        /// <summary>
        /// Restores Checked from each row's DefaultValue in two updates: rows with DefaultValue 1
        /// are checked, then rows with DefaultValue 0 are unchecked. Both updates get the same
        /// optional filter and category conditions. An empty Category here means no category limit,
        /// unlike CheckAllResultItems, which always adds it.
        /// </summary>
        public DefaultResponse ResetAllItemsToDefault(CleanerItemCheckAllArgs args)
        {
            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      var dictChange = new System.Collections.Generic.Dictionary<string, string>
                                                       {
                                                           {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(true)}
                                                       };

                                      var dictWhere = new System.Collections.Generic.Dictionary<string, string>
                                                      {
                                                          {CleanerResultTableBaseColumn.DefaultValue.ToString(), "1"}
                                                      };

                                      if (!string.IsNullOrEmpty(args.Filter))
                                      {
                                          dictWhere.Add(ColumnToFilter(), NotLikeFilterValue(args.Filter));
                                      }

                                      if (!string.IsNullOrEmpty(args.Category))
                                      {
                                          dictWhere.Add(CleanerResultTableBaseColumn.Category.ToString(), args.Category);
                                      }

                                      // A false return is logged and the second update still runs,
                                      // whereas an exception here skips the second update.
                                      if (!DatabaseService.Update(TableName, dictChange, dictWhere))
                                      {
                                          Log.Error(LogModule.DatabaseCore, "Could not check items in: " + TableName);
                                      }

                                      // Change and where sets are rebuilt because this update
                                      // writes false and tests DefaultValue 0 instead of 1.
                                      dictChange = new System.Collections.Generic.Dictionary<string, string>
                                                   {
                                                       {CleanerResultTableBaseColumn.Checked.ToString(), TableHelper.FromBool(false)}
                                                   };

                                      dictWhere = new System.Collections.Generic.Dictionary<string, string>
                                                  {
                                                      {CleanerResultTableBaseColumn.DefaultValue.ToString(), "0"}
                                                  };

                                      if (!string.IsNullOrEmpty(args.Filter))
                                      {
                                          dictWhere.Add(ColumnToFilter(), NotLikeFilterValue(args.Filter));
                                      }

                                      if (!string.IsNullOrEmpty(args.Category))
                                      {
                                          dictWhere.Add(CleanerResultTableBaseColumn.Category.ToString(), args.Category);
                                      }

                                      if (!DatabaseService.Update(TableName, dictChange, dictWhere))
                                      {
                                          Log.Error(LogModule.DatabaseCore, "Could not uncheck items in: " + TableName);
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      Log.Error(LogModule.Database, "CheckAllResultItems failed: " + ex.Message);
                                  }
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }
        #endregion
    }
}
