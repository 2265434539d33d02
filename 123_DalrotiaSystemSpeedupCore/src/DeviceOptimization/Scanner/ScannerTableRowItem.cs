/*
 * Builds an empty scan-result row whose columns are the names in the column enum for the given
 * content kind.
 */
using System;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
    public class ScannerTableRowItem : TableRowItem
    {
        public ScannerTableRowItem(CleanerItemContent content)
        {
            Type columns = null;
            switch (content)
            {
                case CleanerItemContent.File:
                    columns = typeof(CleanerFileItemsColumn);
                    break;
                case CleanerItemContent.Registry:
                    columns = typeof(CleanerRegistryItemsColumn);
                    break;
                case CleanerItemContent.Database:
                    columns = typeof(CleanerDatabaseItemsColumn);
                    break;
            }

            // A content kind without a column enum leaves the row with no preset columns.
            if (columns == null)
            {
                return;
            }

            // Every enum name except id, compared case-insensitively, is preset to an empty
            // string, so each column starts with empty text.
            foreach (var name in Enum.GetNames(columns).Where(name => !name.ToLower().Equals("id")))
            {
                this[name] = string.Empty;
            }
        }
    }
}
