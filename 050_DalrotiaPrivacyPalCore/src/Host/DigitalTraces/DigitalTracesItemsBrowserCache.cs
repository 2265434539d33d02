/*
 * Binds the shared cleaner logic to the TracesBrowserCache table, whose rows carry FileName, Path
 * and Size beside the common Category, Checked, DefaultValue and Id columns. Categories are always
 * enabled, and the Filter argument of the bulk updates is matched against FileName. Items are
 * returned as seven named values. The category query is replaced by one that also totals Size per
 * category, and the overridden category mapping adds that total as a "Size" entry.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

// ReSharper disable InconsistentNaming

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public class DigitalTracesItemsBrowserCache : DigitalTracesItemsBase
    {
        #region Virtual methods

        /// <summary>
        /// Runs from the base constructor, before this class's constructor body, and only sets the
        /// table name used by every select and update.
        /// </summary>
        protected override void InitializeDb()
        {
            TableName = "TracesBrowserCache";
        }

        protected override bool HasCategories()
        {
            // Always true, so the base category methods never return UnknownError for this table.
            return true;
        }

        protected override string ColumnToFilter()
        {
            // Filters passed to CheckAllResultItems and ResetAllItemsToDefault are tested against
            // the FileName column.
            return TracesBrowserCacheTableColumn.FileName.ToString();
        }

        /// <summary>
        /// Keys are literal strings rather than enum names. Checked and DefaultValue go through
        /// ToBool, Id and Size go through ToLong with 0 as the second argument, and Category,
        /// FileName and Path are passed on as the raw column values.
        /// </summary>
        protected override DictionaryResponse OnQueryItem(DatabaseBackendExecuteResultItem item)
        {
            return new DictionaryResponse
                   {
                       Dictionary = new System.Collections.Generic.List<DictionaryResponseItem>
                                    {
                                        new DictionaryResponseItem
                                        {
                                            Key = "Checked",
                                            Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.Checked.ToString()])
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = "DefaultValue",
                                            Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.DefaultValue.ToString()])
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = "Id",
                                            Value = TableHelper.ToLong(item[CleanerResultTableBaseColumn.Id.ToString()], 0)
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = "Category",
                                            Value = item[CleanerResultTableBaseColumn.Category.ToString()]
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = "FileName",
                                            Value = item[TracesBrowserCacheTableColumn.FileName.ToString()]
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = "Path",
                                            Value = item[TracesBrowserCacheTableColumn.Path.ToString()]
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = "Size",
                                            Value = TableHelper.ToLong(item[TracesBrowserCacheTableColumn.Size.ToString()], 0)
                                        }
                                    }
                   };
        }

        /// <summary>
        /// Follows the base protocol step for step: it gates on HasCategories, resets the flag and
        /// cache, fills the cache on a background task and returns Accepted. Only the select list
        /// differs, so any change to busy or error handling in the base has to be repeated here.
        /// </summary>
        public override DefaultResponse QueryResultCategories(CleanerQueryCategoriesArgs args)
        {
            if (!HasCategories())
            {
                return new DefaultResponse
                       {
                           Response = EResponse.UnknownError
                       };
            }

            _queryCategoriesBusy = true;
            _cacheCleanerCategories = null;

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                              delegate
                              {
                                  try
                                  {
                                      // SUM(Size) is added to the select list. Its text must match
                                      // the "SUM(Size)" key read in OnQueryCategoryItem, just as
                                      // the other aggregates must match theirs.
                                      string sqlStatement = "SELECT Category, COUNT(Category), SUM(Checked), SUM(Size) FROM " + TableName + " GROUP BY Category";

                                      DatabaseBackendExecuteResults results = DatabaseService.CustomSelect(sqlStatement, null);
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
                                      // Drops a partly filled list so GetResultCategories reports
                                      // InternalError instead of a partial result.
                                      _cacheCleanerCategories = null;

                                      Log.Error(LogModule.Database, "QueryResultCategories failed: " + ex.Message);
                                  }

                                  // Cleared on success and on failure, so GetResultCategories
                                  // stops answering Busy.
                                  _queryCategoriesBusy = false;
                              }
                              );

            return new DefaultResponse
                   {
                       Response = EResponse.Accepted
                   };
        }

        /// <summary>
        /// Produces the four base entries plus the category's Size total. For example, a category
        /// holding two files with sizes 100 and 250, one of them checked, maps to ItemsCount 2,
        /// ItemsCheckedCount 1, Checked true and Size 350.
        /// </summary>
        protected override DictionaryResponse OnQueryCategoryItem(DatabaseBackendExecuteResultItem item)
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
                                        },
                                        new DictionaryResponseItem
                                        {
                                            Key = "Size",
                                            Value = TableHelper.ToLong(item["SUM(Size)"], 0)
                                        }
                                    }
                   };
        }
        #endregion
    }
}
