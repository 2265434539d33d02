/*
 * Presents rows of the TracesBrowserCookies table in two shapes: one key/value list per row, and
 * one summary per category. OnQueryItem turns a single row into Checked, DefaultValue, Id,
 * Category, ItemName and Location entries. QueryResultCategories runs a grouped SELECT on a
 * background task and fills _cacheCleanerCategories through OnQueryCategoryItem, while
 * _queryCategoriesBusy stays true until that task ends.
 */
#region Using Directives

using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;

#endregion

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public class DigitalTracesItemsBrowserCookies : DigitalTracesItemsBase
    {
        protected override void InitializeDb()
        {
            // The SELECT in QueryResultCategories reads FROM this name, so it must match the table
            // that holds the cookie rows.
            TableName = "TracesBrowserCookies";
        }

        protected override bool HasCategories()
        {
            // Returning true lets QueryResultCategories get past its guard; false would make it
            // answer NotImplemented at once.
            return true;
        }

        protected override string ColumnToFilter()
        {
            // The filter column is Value, the same column that OnQueryItem reports as ItemName.
            return TracesBrowserCookiesTableColumn.Value.ToString();
        }

        protected override DictionaryResponse OnQueryItem(DatabaseBackendExecuteResultItem item)
        {
            // Location joins the Path and FileName columns with Path.Combine: Path C:\Data and
            // FileName cookies.txt give C:\Data\cookies.txt, and a rooted FileName replaces Path
            // entirely.
            return new DictionaryResponse
            {
                Dictionary = new System.Collections.Generic.List<DictionaryResponseItem>
                {
                    new DictionaryResponseItem { Key = "Checked", Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.Checked.ToString()]) },
                    new DictionaryResponseItem { Key = "DefaultValue", Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.DefaultValue.ToString()]) },
                    new DictionaryResponseItem { Key = "Id", Value = TableHelper.ToLong(item[CleanerResultTableBaseColumn.Id.ToString()], 0L) },
                    new DictionaryResponseItem { Key = "Category", Value = item[CleanerResultTableBaseColumn.Category.ToString()] },
                    new DictionaryResponseItem { Key = "ItemName", Value = item[TracesBrowserCookiesTableColumn.Value.ToString()] },
                    new DictionaryResponseItem { Key = "Location", Value = System.IO.Path.Combine(item[TracesBrowserCookiesTableColumn.Path.ToString()], item[TracesBrowserCookiesTableColumn.FileName.ToString()])}
                }
            };
        }

        public override DefaultResponse QueryResultCategories(CleanerQueryCategoriesArgs args)
        {
            if (HasCategories() == false)
                return new DefaultResponse { Response = EResponse.NotImplemented };

            // The busy flag goes up and the old cache is dropped before the task starts, so a
            // caller polling right after this call never reads the previous result as the new one.
            _queryCategoriesBusy = true;
            _cacheCleanerCategories = null;
            // The task name is taken here, outside the lambda, so it is QueryResultCategories; the
            // method returns Success once the task is started, not when the query has finished.
            CommonUtils.TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                try
                {
                    string strQuery = "SELECT Category, COUNT(Category), SUM(Checked) FROM " + TableName + " GROUP BY Category";

                    DatabaseBackendExecuteResults results = DatabaseService.CustomSelect(strQuery, null);

                    // A null result leaves the cache null, while a non-null result with no rows
                    // gives an empty list.
                    if (results != null)
                    {
                        _cacheCleanerCategories = new System.Collections.Generic.List<DictionaryResponse>();

                        foreach (DatabaseBackendExecuteResultItem item in results)
                            _cacheCleanerCategories.Add(OnQueryCategoryItem(item));
                    }
                }
                catch (System.Exception ex)
                {
                    // Resetting to null discards any list that was partly filled before an entry
                    // failed.
                    _cacheCleanerCategories = null;
                    Optimizer.Common.Tools.Log.Error(Optimizer.Common.Tools.LogModule.Host, "QueryResultCategories failed: " + ex.Message);
                }

                // Reached after both the success and the failure path, so the flag drops whether
                // or not the query worked.
                _queryCategoriesBusy = false;
            }, null);

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Column names must match the aliases made by the SELECT in QueryResultCategories. With 5
        /// rows in a category and 2 checked, the output is Checked=true, ItemsCount=5 and
        /// ItemsCheckedCount=2.
        /// </summary>
        protected override DictionaryResponse OnQueryCategoryItem(DatabaseBackendExecuteResultItem item)
        {
            return new DictionaryResponse
            {
                Dictionary = new System.Collections.Generic.List<DictionaryResponseItem>
                {
                    new DictionaryResponseItem { Key = CleanerCategoryItems.CategoryName.ToString(), Value = item[CleanerResultTableBaseColumn.Category.ToString()] },
                    new DictionaryResponseItem { Key = CleanerCategoryItems.Checked.ToString(), Value = TableHelper.ToLong(item["SUM(Checked)"], 0L) > 0 },
                    new DictionaryResponseItem { Key = CleanerCategoryItems.ItemsCount.ToString(), Value = TableHelper.ToLong(item["COUNT(Category)"], 0L) },
                    new DictionaryResponseItem { Key = CleanerCategoryItems.ItemsCheckedCount.ToString(), Value = TableHelper.ToLong(item["SUM(Checked)"], 0L)}
                }
            };
        }
    }
}
