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
            var nameLocationPair = CleanerItemHelper.GetRegistryNameLocation(item);

            // Registry items always have size 0 and type 1. Only Windows7Key entries show no value
            // and no Inaccessible flag. Every other attribute value gets both.
            var data = new CleanerItemsSubcategoryItemData
            {
                Checked = TableHelper.ToBool(item["Checked"]),
                Id = TableHelper.ToInt(item["Id"]),
                Caption = item["Caption"],
                Location = nameLocationPair.Item2,
                Name = item["Key"],
                Size = 0l,
                Type = 1,
                Value = TableHelper.ToInt(item["Attributes"]) == (int)EItemAttributes.Windows7Key
                                ? ""
                                : item["Value"],
                Flags = TableHelper.ToInt(item["Attributes"]) == (int)EItemAttributes.Windows7Key
                                ? 0
                                : (int)EItemFlags.Inaccessible,

                Reason = TableHelper.ToInt(item["Reason"]),
                Warning = item["Warning"]
            };

            return data;
        }
    }
}
