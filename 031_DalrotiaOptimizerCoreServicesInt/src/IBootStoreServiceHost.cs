/*
 * Host side of boot store, which adds writing. AddItem and UpdateItem take the same arguments,
 * ClearItems takes the GetItems argument type, and GetItemIdForKey looks up an item id.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootStoreServiceHost : IBootStoreServiceBase
	{
		DefaultResponse AddItem(BootStoreAddUpdateArgs args);

		DefaultResponse UpdateItem(BootStoreAddUpdateArgs args);

		DefaultResponse ClearItems(BootStoreGetClearItemsArgs args);

		BootStoreGetItemIdForKeyResponse GetItemIdForKey(BootStoreGetItemForIdArgs args);
	}
}
