/*
 * Serves rows of the TracesBrowserHistory table as per-row key/value lists and as per-category
 * totals. OnQueryItem copies Checked, DefaultValue, Id, Category, FileName and Path from a row
 * without combining them. QueryResultCategories starts a background GROUP BY query on the same
 * table and, through OnQueryCategoryItem, builds one summary per category into
 * _cacheCleanerCategories; _queryCategoriesBusy tells readers whether that list is still being
 * built.
 */
#region Using Directives

using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;

#endregion

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public class DigitalTracesItemsBrowserHistory : DigitalTracesItemsBase
    {
        protected override void InitializeDb()
        {
            // QueryResultCategories builds its FROM clause from this value.
            TableName = "TracesBrowserHistory";
        }

        protected override bool HasCategories()
        {
            return true;
        }

        protected override string ColumnToFilter()
        {
            // History rows are filtered on FileName, which OnQueryItem also reports under its own
            // key.
            return TracesBrowserHistoryTableColumn.FileName.ToString();
        }

        protected override DictionaryResponse OnQueryItem(DatabaseBackendExecuteResultItem item)
        {
            // FileName and Path come back as separate entries rather than one joined location;
            // Checked and DefaultValue pass through ToBool and Id through ToLong.
            return new DictionaryResponse
            {
                Dictionary = new System.Collections.Generic.List<DictionaryResponseItem>
                {
                    new DictionaryResponseItem { Key = "Checked", Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.Checked.ToString()]) },
                    new DictionaryResponseItem { Key = "DefaultValue", Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.DefaultValue.ToString()]) },
                    new DictionaryResponseItem { Key = "Id", Value = TableHelper.ToLong(item[CleanerResultTableBaseColumn.Id.ToString()], 0L) },
                    new DictionaryResponseItem { Key = "Category", Value = item[CleanerResultTableBaseColumn.Category.ToString()] },
                    new DictionaryResponseItem { Key = "FileName", Value = item[TracesBrowserHistoryTableColumn.FileName.ToString()] },
                    new DictionaryResponseItem { Key = "Path", Value = item[TracesBrowserHistoryTableColumn.Path.ToString()] }
                }
            };
        }

        public override DefaultResponse QueryResultCategories(CleanerQueryCategoriesArgs args)
        {
            // With HasCategories returning true this branch is skipped; if it returned false,
            // callers would get NotImplemented and no task would start.
            if (HasCategories() == false)
                return new DefaultResponse { Response = EResponse.NotImplemented };

            _queryCategoriesBusy = true;
            _cacheCleanerCategories = null;
            CommonUtils.TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                try
                {
                    // One result row per distinct Category, with COUNT(Category) as its row count
                    // and SUM(Checked) as the sum of its Checked values; OnQueryCategoryItem reads
                    // both by these exact column names.
                    string strQuery = "SELECT Category, COUNT(Category), SUM(Checked) FROM " + TableName + " GROUP BY Category";

                    // CustomSelect runs on the task's thread, so a slow query does not hold up the
                    // caller of QueryResultCategories.
                    DatabaseBackendExecuteResults results = DatabaseService.CustomSelect(strQuery, null);

                    if (results != null)
                    {
                        _cacheCleanerCategories = new System.Collections.Generic.List<DictionaryResponse>();

                        // The new list is already in the cache while entries are still being
                        // added, so readers should wait for _queryCategoriesBusy to drop before
                        // using it.
                        foreach (DatabaseBackendExecuteResultItem item in results)
                            _cacheCleanerCategories.Add(OnQueryCategoryItem(item));
                    }
                }
                catch (System.Exception ex)
                {
                    _cacheCleanerCategories = null;
                    Optimizer.Common.Tools.Log.Error(Optimizer.Common.Tools.LogModule.Host, "QueryResultCategories failed: " + ex.Message);
                }

                // Cleared after the catch block, so a failed query still ends the busy state.
                _queryCategoriesBusy = false;
            }, null);

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// The Checked value is true when at least one row in the category is checked.
        /// ItemsCount holds the row count, and ItemsCheckedCount holds the number of checked
        /// rows.
        /// </summary>
        protected override DictionaryResponse OnQueryCategoryItem(DatabaseBackendExecuteResultItem item)
        {
            // SUM(Checked) is read twice, so Checked is true exactly when ItemsCheckedCount is
            // above zero.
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
