using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class RegistryItemsService : CleanerItemsServiceBase
    {
        /// <summary>
        /// Name and table must match the registry scan results table.
        /// </summary>
        public RegistryItemsService()
        {
            Name = "Registry";
            ScanResultsTableName = "CleanerRegistryItems";
        }

        /// <summary>
        /// Queries a CleanerRegistryItem item from the database query result.
        /// </summary>
        /// <param name="item">The query result item.</param>
        /// <returns>A CleanerItem instance.</returns>
        protected override CleanerItemsSubcategoryItemData OnQuerySubcategoryItem(DatabaseBackendExecuteResultItem item)
        {
            // Registry items always have size 0 and type 1. The scan's rows (CleanerRegistryItems, 101) hold the key and
            // the value name (Item) only: no caption, attributes or reason.
            var data = new CleanerItemsSubcategoryItemData
            {
                Checked = TableHelper.ToBool(item["UserChecked"]),
                Id = TableHelper.ToInt(item["Id"]),
                Caption = item["Item"],
                Location = item["Key"],
                Name = item["Key"],
                Size = 0l,
                Type = 1,
                Value = item["Item"],
                Flags = 0,
                Reason = 0,
                Warning = item["Warning"]
            };

            return data;
        }
    }
}
