using Dalrotia.SystemSpeedup.Core.Services.Interface;

using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Builds a BootStoreItem from one row of the boot restore items table.
    /// </summary>
    internal static class BootStoreItemExtension
    {
        /// <summary>
        /// Columns are looked up by the BootRestoreItemsTableColumn member name, so table column
        /// names must match those names. Integer values are cast to the state and kind enums
        /// unchecked, so unknown numbers pass through as undefined members. Id is long.MinValue
        /// rather than a value from the row.
        /// </summary>
        public static BootStoreItem ConvertToBootStoreItem(this DatabaseBackendExecuteResultItem dbItem)
        {
            BootStoreItem item = new BootStoreItem
            {
                Id = long.MinValue,
                OptimizedState = (BootStoreItemState)dbItem[BootRestoreItemsTableColumn.PreviousState.ToString()].ToInt(), // a restore goes back
                OriginalState = (BootStoreItemState)dbItem[BootRestoreItemsTableColumn.NewState.ToString()].ToInt(),       // from the new state
                IsNew = false, // not relevant for on demand results
                IsSystem = false, // not relevant for on demand results
                IsValid = true, // not relevant for on demand results
                Kind = (BootStoreItemKind)dbItem[BootRestoreItemsTableColumn.Kind.ToString()].ToInt(),
                TargetFile = dbItem[BootRestoreItemsTableColumn.TargetFile.ToString()],
                TargetIcon = dbItem[BootRestoreItemsTableColumn.TargetIcon.ToString()],
                TargetArgs = dbItem[BootRestoreItemsTableColumn.TargetArgs.ToString()],
                Publisher = "", // not relevant for on demand results
                SystemAttributes = dbItem[BootRestoreItemsTableColumn.SystemAttributes.ToString()].ToInt(),
                SystemEntry = dbItem[BootRestoreItemsTableColumn.SystemEntry.ToString()],
                SystemPath = dbItem[BootRestoreItemsTableColumn.SystemPath.ToString()],
                SystemRestore = dbItem[BootRestoreItemsTableColumn.SystemRestore.ToString()],
                Title = dbItem[BootRestoreItemsTableColumn.Title.ToString()],
                UserName = dbItem[BootRestoreItemsTableColumn.UserName.ToString()],
                IsChanged = false, // not relevant for on demand results
                IsChecked = true, // default value; not relevant for on demand results
                InitiallyValid = dbItem[BootRestoreItemsTableColumn.InitiallyValid.ToString()].ToBool(),
                Description = string.Empty, // not relevant for on demand results
            };

            return item;
        }
    }
}
