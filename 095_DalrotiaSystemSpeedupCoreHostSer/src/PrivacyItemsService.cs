/*
 * Turns one row of the privacy scan's results into the item data shown for a subcategory; the row
 * may come from the file, registry or database findings table. The row's columns decide its
 * content type. That type then selects the caption, name, location, value and display flags.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class PrivacyItemsService : CleanerItemsServiceBase
    {
        public PrivacyItemsService()
        {
            Name = "Privacy";
            ScanResultsTableName = "CleanerFileItems"; // where the privacy scan writes its file findings (Backend "Privacy")
            ScanResultsTableNames = new[] { ScanResultsTableName, "CleanerRegistryItems", "CleanerDatabaseItems" }; // and its registry and database findings
        }

        /// <summary>
        /// Queries a CleanerPrivacyItem item from the database query result.
        /// </summary>
        /// <param name="item">The query result item.</param>
        /// <returns>A CleanerItem instance.</returns>
        protected override CleanerItemsSubcategoryItemData OnQuerySubcategoryItem(DatabaseBackendExecuteResultItem item)
        {
            // Extra information for the privacy items: the row's table tells its content (file, registry key and value, database entry).
            int type = (int)(item.ContainsKey("Key") ? CleanerItemContent.Registry : item.ContainsKey("Database") ? CleanerItemContent.Database : CleanerItemContent.File);
            // Registry rows keep their value name in Item; file and database rows read Value
            // instead.
            string value = CleanerItemRow.Get(item, type == (int)CleanerItemContent.Registry ? "Item" : "Value");
            // Files get their name and folder from the helper. Registry rows use the key as both
            // name and location. Database rows use the value as name and the database as location.
            var nameLocationPair = type == (int)CleanerItemContent.File ? CleanerItemHelper.GetFileNameLocation(item)
                : Tuple.Create(type == (int)CleanerItemContent.Registry ? item["Key"] : value, CleanerItemRow.Get(item, type == (int)CleanerItemContent.Registry ? "Key" : "Database"));
            int attributes = TableHelper.ToInt(item.ContainsKey("Attributes") ? item["Attributes"] : null);
            // Here type still holds the content code. When it equals KeyAsName and the row is not
            // marked Windows7Key, the key replaces the name, and the same condition below marks
            // the item Inaccessible.
            if (type == (int)EItemType.KeyAsName && attributes != (int)EItemAttributes.Windows7Key)
            {
                nameLocationPair = new Tuple<string, string>(CleanerItemRow.Get(item, "Key"), nameLocationPair.Item2);
            }

            int flags = 0;
            if ((type == (int)EItemType.KeyAsName && attributes != (int)EItemAttributes.Windows7Key)
                  || (type == (int)EItemType.RegValueName && ((attributes & (int)EItemAttributes.Inaccessible) != 0)))
            {
                flags = (int)EItemFlags.Inaccessible;
            }

            // This is a plain assignment, so a browser cookie row gets only HideInUI and loses any
            // flag set above.
            if (type == (int)EItemType.ValueAsName && "STR_BROWSER_COOKIES".Equals(item["RuleSubcategory"]))
            {
                flags = (int)EItemFlags.HideInUI;
            }

            // The retyping comes after the flag checks, so the flags follow the original type
            // while Type and Caption below use the new one.
            if (type == (int)EItemType.ValueAsName && CleanerItemRow.Get(item, "Flags") == "4")
            {
                type = (int)EItemType.RegValueName;
            }

            var data = new CleanerItemsSubcategoryItemData
                           {
                               Checked = TableHelper.ToBool(item["UserChecked"]),
                               Id = TableHelper.ToInt(item["Id"]),
                               Caption = type == (int)CleanerItemContent.File ? item["FileName"] : value,
                               Location = nameLocationPair.Item2,
                               Name = nameLocationPair.Item1,
                               Size = TableHelper.ToLong(item.ContainsKey("FileSize") ? item["FileSize"] : null), // registry rows keep no size
                               Type = type,
                               Value = value,
                               Flags = flags,
                               Reason = 0, // the scan's rows (101) keep no reason
                               Warning = item["Warning"]
                           };

            return data;
        }

    }
}
