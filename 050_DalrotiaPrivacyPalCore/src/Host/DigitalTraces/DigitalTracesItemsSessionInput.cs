/*
 * Maps rows of the TracesBrowserSessionInput table to key/value lists whose ItemName and Location
 * depend on the row's Format and Flag columns, covering file-system, legacy file-system and
 * registry entries. Each row starts with the shared Checked, DefaultValue, Id and Category keys,
 * and OnQueryItem then appends the format-specific pair. QueryResultCategories runs a grouped
 * count on a background task and stores the per-category results from OnQueryCategoryItem in
 * _cacheCleanerCategories, with _queryCategoriesBusy true while it runs.
 */
#region Using Directives

using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using System;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;

#endregion

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public class DigitalTracesItemsSessionInput : DigitalTracesItemsBase
    {
        protected override void InitializeDb()
        {
            TableName = "TracesBrowserSessionInput";
        }

        protected override bool HasCategories()
        {
            return true;
        }

        protected override string ColumnToFilter()
        {
            // Filtering uses Value, which every branch except the flagged legacy one reports as
            // ItemName.
            return TracesBrowserSessionInputTableColumn.Value.ToString();
        }

        /// <summary>
        /// Takes a string value only, so ItemName and Location entries are strings, unlike the bool
        /// and long values in the first four entries.
        /// </summary>
        private DictionaryResponseItem NewResponseItem(string key, string value)
        {
            return new DictionaryResponseItem { Key = key, Value = value };
        }

        protected override DictionaryResponse OnQueryItem(DatabaseBackendExecuteResultItem item)
        {
            // These four entries are present for every row, whatever its Format.
            var items = new System.Collections.Generic.List<DictionaryResponseItem>
            {
                new DictionaryResponseItem { Key = "Checked", Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.Checked.ToString()]) },
                new DictionaryResponseItem { Key = "DefaultValue", Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.DefaultValue.ToString()]) },
                new DictionaryResponseItem { Key = "Id", Value = TableHelper.ToLong(item[CleanerResultTableBaseColumn.Id.ToString()], 0L) },
                new DictionaryResponseItem { Key = "Category", Value = item[CleanerResultTableBaseColumn.Category.ToString()] },
            };

            // Format is read through ToInt (given 0 as second argument) and cast to
            // TableSessionInputType; a value matching no case falls to default, and the row keeps
            // just the four common entries.
            switch ((TableSessionInputType)TableHelper.ToInt(item[TracesBrowserSessionInputTableColumn.Format.ToString()], 0))
            {
                case TableSessionInputType.FILE_SYSTEM:
                    items.Add(NewResponseItem("ItemName", item[TracesBrowserSessionInputTableColumn.Value.ToString()]));
                    items.Add(NewResponseItem("Location", item[TracesBrowserSessionInputTableColumn.Location.ToString()]));
                    break;

                case TableSessionInputType.FILE_SYSTEM_LEGACY:
                    // With Flag set, the Location column holds a full path that is split here:
                    // C:\Users\a\form.dat gives ItemName form.dat and Location C:\Users\a. For a
                    // root such as C:\, GetDirectoryName returns null, so Location is null.
                    if (TableHelper.ToBool(item[TracesBrowserSessionInputTableColumn.Flag.ToString()]))
                    {
                        var fullname = item[TracesBrowserSessionInputTableColumn.Location.ToString()];

                        items.Add(NewResponseItem("ItemName", System.IO.Path.GetFileName(fullname)));
                        items.Add(NewResponseItem("Location", System.IO.Path.GetDirectoryName(fullname)));
                    }
                    else
                    {
                        // Without Flag the legacy row is read the same way as FILE_SYSTEM.
                        items.Add(NewResponseItem("ItemName", item[TracesBrowserSessionInputTableColumn.Value.ToString()]));
                        items.Add(NewResponseItem("Location", item[TracesBrowserSessionInputTableColumn.Location.ToString()]));
                    }
                    break;

                case TableSessionInputType.REGISTRY:
                    // The Attributes column is cast to uint and turned into a root key string by
                    // KeyRootToString. With Flag set, Query is appended as a third part: root R,
                    // Location Software\App and Query Input give R\Software\App\Input.
                    if (TableHelper.ToBool(item[TracesBrowserSessionInputTableColumn.Flag.ToString()]))
                    {
                        var locationString = string.Format("{0}\\{1}\\{2}",
                            GlobalFunctions.KeyRootToString((uint)TableHelper.ToInt(item[TracesBrowserSessionInputTableColumn.Attributes.ToString()], 0)),
                            item[TracesBrowserSessionInputTableColumn.Location.ToString()],
                            item[TracesBrowserSessionInputTableColumn.Query.ToString()]);

                        items.Add(NewResponseItem("ItemName", item[TracesBrowserSessionInputTableColumn.Value.ToString()]));
                        items.Add(NewResponseItem("Location", locationString));
                    }
                    else
                    {
                        // Without Flag the location stops at the key, giving R\Software\App for
                        // the same row.
                        var locationString = string.Format("{0}\\{1}",
                            GlobalFunctions.KeyRootToString((uint)TableHelper.ToInt(item[TracesBrowserSessionInputTableColumn.Attributes.ToString()], 0)),
                            item[TracesBrowserSessionInputTableColumn.Location.ToString()]);

                        items.Add(NewResponseItem("ItemName", item[TracesBrowserSessionInputTableColumn.Value.ToString()]));
                        items.Add(NewResponseItem("Location", locationString));
                    }
                    break;

                default:
                    break;
            }

            return new DictionaryResponse
            {
                Dictionary = items
            };
        }

        public override DefaultResponse QueryResultCategories(CleanerQueryCategoriesArgs args)
        {
            if (HasCategories() == false)
                return new DefaultResponse { Response = EResponse.NotImplemented };

            // The flag goes up and the previous category list is cleared before the task starts,
            // and this method returns Success without waiting; the result is ready when
            // _queryCategoriesBusy falls back to false.
            _queryCategoriesBusy = true;
            _cacheCleanerCategories = null;
            CommonUtils.TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
            {
                try
                {
                    // Rows whose Category is NULL form their own group, and there COUNT(Category)
                    // is 0 because COUNT skips NULLs.
                    string strQuery = "SELECT Category, COUNT(Category), SUM(Checked) FROM " + TableName + " GROUP BY Category";

                    DatabaseBackendExecuteResults results = DatabaseService.CustomSelect(strQuery, null);

                    // If CustomSelect returns null the cache stays null, which a reader can tell
                    // apart from the empty list made when the query returns no rows.
                    if (results != null)
                    {
                        _cacheCleanerCategories = new System.Collections.Generic.List<DictionaryResponse>();

                        foreach (DatabaseBackendExecuteResultItem item in results)
                            _cacheCleanerCategories.Add(OnQueryCategoryItem(item));
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure part way through the loop leaves no half-built list behind; only
                    // the exception message is logged.
                    _cacheCleanerCategories = null;
                    Optimizer.Common.Tools.Log.Error(Optimizer.Common.Tools.LogModule.Host, "QueryResultCategories failed: " + ex.Message);
                }

                _queryCategoriesBusy = false;
            }, null);

            return new DefaultResponse { Response = EResponse.Success };
        }

        /// <summary>
        /// Reads the columns by the exact expressions in the SELECT. SUM(Checked) feeds both
        /// Checked (above zero) and ItemsCheckedCount, so a category with 3 rows, 1 of them
        /// checked, yields Checked=true, ItemsCount=3, ItemsCheckedCount=1.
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
