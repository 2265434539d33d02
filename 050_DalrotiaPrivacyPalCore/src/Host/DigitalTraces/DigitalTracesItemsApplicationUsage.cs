/*
 * Maps rows of the TracesApplicationUsage table into key/value responses for the digital-traces
 * host. The overrides supply the table name, a fixed category flag and the column to filter on.
 * OnQueryItem turns one result row into a DictionaryResponse.
 */
using System.Collections.Generic;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public class DigitalTracesItemsApplicationUsage : DigitalTracesItemsBase
    {
        protected override void InitializeDb()
        {
            // TableName is assigned here rather than returned, so it only holds this table's name
            // once InitializeDb has run.
            TableName = "TracesApplicationUsage";
        }

        protected override bool HasCategories()
        {
            // Always true, because rows of this table carry a Category column, which OnQueryItem
            // also reads.
            return true;
        }

        protected override string ColumnToFilter()
        {
            // Filtering uses the Value column. OnQueryItem exposes that same column under the key
            // ItemName, so a filter matches on the item name the caller sees.
            return TracesApplicationUsageTableColumn.Value.ToString();
        }

        /// <summary>
        /// Builds the response for a queried item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The item's values</returns>
        protected override DictionaryResponse OnQueryItem(DatabaseBackendExecuteResultItem item)
        {
            // Common columns come from CleanerResultTableBaseColumn and table-specific ones from
            // TracesApplicationUsageTableColumn. Checked and DefaultValue are converted to bool,
            // Id to long and Format to int, while Category, Location and ItemName are passed on as
            // the raw row values.
            return new DictionaryResponse
            {
                Dictionary =
                    new List<DictionaryResponseItem>
                            {
                                new DictionaryResponseItem
                                    {
                                        Key = "Checked",
                                        Value = item[CleanerResultTableBaseColumn.Checked.ToString()].ToBool()
                                    },
                                new DictionaryResponseItem
                                    {
                                        Key = "DefaultValue",
                                        Value = item[CleanerResultTableBaseColumn.DefaultValue.ToString()].ToBool()
                                    },
                                new DictionaryResponseItem
                                    {
                                        Key = "Id",
                                        Value = item[CleanerResultTableBaseColumn.Id.ToString()].ToLong()
                                    },
                                new DictionaryResponseItem
                                    {
                                        Key = "Category",
                                        Value = item[CleanerResultTableBaseColumn.Category.ToString()]
                                    },
                                new DictionaryResponseItem
                                    {
                                        Key = "Format",
                                        Value =
                                            item[
                                                TracesApplicationUsageTableColumn.Format
                                                .ToString()].
                                                ToInt()
                                    },
                                new DictionaryResponseItem
                                    {
                                        Key = "Location",
                                        Value =
                                            item[
                                                TracesApplicationUsageTableColumn.Location
                                                .ToString()]
                                    },
                                new DictionaryResponseItem
                                    {
                                        Key = "ItemName",
                                        Value =
                                            item[
                                                TracesApplicationUsageTableColumn.Value
                                                .ToString()]
                                    }
                            }
            };
        }
    }
}
