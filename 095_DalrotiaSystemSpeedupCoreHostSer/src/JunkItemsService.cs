using System;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Turns rows of the junk scan results table into display items, one item per stored file.
    /// </summary>
    public class JunkItemsService : CleanerItemsServiceBase
    {
        public JunkItemsService()
        {
            // Name is the Backend of the junk scan's rows in the file results table the scanner writes.
            Name = "Junk";
            ScanResultsTableName = "CleanerFileItems";
        }

        /// <summary>
        /// Queries a CleanerJunkItem item from the database query result.
        /// </summary>
        /// <param name="item">The query result item.</param>
        /// <returns>A CleanerItem instance.</returns>
        protected override CleanerItemsSubcategoryItemData OnQuerySubcategoryItem(DatabaseBackendExecuteResultItem item)
        {
            // A junk item uses the file name for both caption and name. Its flags are only ever 0
            // or Inaccessible, taken from the Inaccessible bit of the stored attributes.
            var data = new CleanerItemsSubcategoryItemData
                           {
                               Checked = TableHelper.ToBool(item["UserChecked"]),
                               Id = TableHelper.ToInt(item["Id"]),
                               Caption = item["FileName"],
                               Location = item["Path"],
                               Name = item["FileName"],
                               Size = TableHelper.ToLong(item["FileSize"]),
                               Type = 0,
                               Flags = (TableHelper.ToInt(item["Attributes"])
                                 & (int)EItemAttributes.Inaccessible) == 0
                                    ? 0
                                    : (int)EItemFlags.Inaccessible,

                               Reason = 0, // the scan's rows (CleanerFileItems, 101) keep no reason
                               Warning = item["Warning"]
                           };

            return data;
        }
    }
}
