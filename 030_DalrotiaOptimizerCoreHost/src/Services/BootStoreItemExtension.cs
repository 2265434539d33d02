/*
 * Turns rows from the boot restore items table into boot store items, reading each column by the
 * name of its BootRestoreItemsTableColumn member. The simple form keeps the row's states as
 * stored. The full form swaps them so the item describes undoing the recorded change, and fills
 * fields the table lacks with fixed values.
 */
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    static class BootStoreItemExtension
    {
        /// <summary>
        /// convert DatabaseBackendExecuteResultItem to BootStoreSimpleItem
        /// </summary>
        public static BootStoreSimpleItem ConvertToBoostStoreSimpleItem(this DatabaseBackendExecuteResultItem dbItem)
        {
            // The object is created as a BootStoreItem and returned as a BootStoreSimpleItem. Only
            // the two state columns and the title are read here, with NewState becoming the
            // optimized state. Integer columns pass through TableHelper.ToInt before being cast to
            // the state enum.
            BootStoreSimpleItem item = new BootStoreItem()
            {
                OptimizedState = (BootStoreItemState)TableHelper.ToInt(dbItem[BootRestoreItemsTableColumn.NewState.ToString()]),
                OriginalState = (BootStoreItemState)TableHelper.ToInt(dbItem[BootRestoreItemsTableColumn.PreviousState.ToString()]),
                Title = dbItem[BootRestoreItemsTableColumn.Title.ToString()]
            };
            return item;
        }
        /// <summary>
        /// convert DatabaseBackendExecuteResultItem to BootStoreItem
        /// </summary>
        public static BootStoreItem ConvertToBootStoreItem(this DatabaseBackendExecuteResultItem dbItem)
        {
            // Id, Publisher and the IsNew, IsSystem, IsValid, IsChanged and IsChecked flags are
            // set to constants rather than read from the row, so every item comes back checked and
            // unchanged. InitiallyValid is the only flag taken from the table, through
            // TableHelper.ToBool.
            BootStoreItem item = new BootStoreItem
            {
                Id = long.MinValue,
                OptimizedState = (BootStoreItemState)TableHelper.ToInt(dbItem[BootRestoreItemsTableColumn.PreviousState.ToString()]), // a restore goes back
                OriginalState = (BootStoreItemState)TableHelper.ToInt(dbItem[BootRestoreItemsTableColumn.NewState.ToString()]),       // from the new state
                IsNew = false,
                IsSystem = false,
                IsValid = true,
                Kind = (BootStoreItemKind)TableHelper.ToInt(dbItem[BootRestoreItemsTableColumn.Kind.ToString()]),
                TargetFile = dbItem[BootRestoreItemsTableColumn.TargetFile.ToString()],
                TargetIcon = dbItem[BootRestoreItemsTableColumn.TargetIcon.ToString()],
                TargetArgs = dbItem[BootRestoreItemsTableColumn.TargetArgs.ToString()],
                Publisher = "",
                SystemAttributes = TableHelper.ToInt(dbItem[BootRestoreItemsTableColumn.SystemAttributes.ToString()]),
                SystemEntry = dbItem[BootRestoreItemsTableColumn.SystemEntry.ToString()],
                SystemPath = dbItem[BootRestoreItemsTableColumn.SystemPath.ToString()],
                SystemRestore = dbItem[BootRestoreItemsTableColumn.SystemRestore.ToString()],
                Title = dbItem[BootRestoreItemsTableColumn.Title.ToString()],
                UserName = dbItem[BootRestoreItemsTableColumn.UserName.ToString()],
                IsChanged = false,
                IsChecked = true,
                InitiallyValid = TableHelper.ToBool(dbItem[BootRestoreItemsTableColumn.InitiallyValid.ToString()])
            };
            return item;
        }
    }
}
