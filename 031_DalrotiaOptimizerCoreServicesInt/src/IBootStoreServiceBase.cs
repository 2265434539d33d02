/*
 * Shared boot store contract for listing, reading and deleting items. GetItem and DeleteItem take
 * one argument type, and BeginUpdate and EndUpdate take another.
 */
using Dalrotia.Optimizer.Common.Library;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IBootStoreServiceBase
	{
		BootStoreGetItemsResponse GetItems(BootStoreGetClearItemsArgs args);

		BootStoreItemResponse GetItem(BootStoreGetDeleteArgs args);

		DefaultResponse DeleteItem(BootStoreGetDeleteArgs args);

		DefaultResponse BeginUpdate(BootStoreBeginEndUpdateArgs args);

		DefaultResponse EndUpdate(BootStoreBeginEndUpdateArgs args);
	}
}
