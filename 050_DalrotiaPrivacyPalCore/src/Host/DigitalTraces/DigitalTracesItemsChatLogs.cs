/*
 * Maps rows of the TracesChatLogs table to key/value lists through OnQueryItem and names
 * DisplayName as the column to filter on; unlike the other trace lists, it defines no category
 * query of its own.
 */
#region Using Directives

using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;

#endregion

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public class DigitalTracesItemsChatLogs : DigitalTracesItemsBase
    {
        protected override void InitializeDb()
        {
            TableName = "TracesChatLogs";
        }

        protected override bool HasCategories()
        {
            // Reports that chat-log rows carry categories, even though this class adds no grouped
            // query itself.
            return true;
        }

        protected override string ColumnToFilter()
        {
            // The filter works on DisplayName rather than on the file name.
            return TracesChatLogsTableColumn.DisplayName.ToString();
        }

        protected override DictionaryResponse OnQueryItem(DatabaseBackendExecuteResultItem item)
        {
            // Path is built by plain string joining with a backslash, so Path C:\Logs and FileName
            // a.txt give C:\Logs\a.txt, and FileName is also returned on its own. Query is read as
            // a number through ToLong, while DisplayName and Type pass through as stored.
            return new DictionaryResponse
            {
                Dictionary = new System.Collections.Generic.List<DictionaryResponseItem>
                {
                    new DictionaryResponseItem { Key = "Checked", Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.Checked.ToString()]) },
                    new DictionaryResponseItem { Key = "DefaultValue", Value = TableHelper.ToBool(item[CleanerResultTableBaseColumn.DefaultValue.ToString()]) },
                    new DictionaryResponseItem { Key = "Id", Value = TableHelper.ToLong(item[CleanerResultTableBaseColumn.Id.ToString()], 0L) },
                    new DictionaryResponseItem { Key = "Category", Value = item[CleanerResultTableBaseColumn.Category.ToString()] },
                    new DictionaryResponseItem { Key = "Path", Value = item[TracesChatLogsTableColumn.Path.ToString()] + "\\" + item[TracesChatLogsTableColumn.FileName.ToString()] },
                    new DictionaryResponseItem { Key = "FileName", Value = item[TracesChatLogsTableColumn.FileName.ToString()] },
                    new DictionaryResponseItem { Key = "DisplayName", Value = item[TracesChatLogsTableColumn.DisplayName.ToString()] },
                    new DictionaryResponseItem { Key = "Type", Value = item[TracesChatLogsTableColumn.Type.ToString()] },
                    new DictionaryResponseItem { Key = "Query", Value = TableHelper.ToLong(item[TracesChatLogsTableColumn.Query.ToString()], 0L) }
                }
            };
        }
    }
}
