/*
 * Boot store contract: the base reads all items or one, deletes one, and offers BeginUpdate and
 * EndUpdate, which take the same argument type. The host adds add, update and clear calls and a
 * lookup of an item id by key.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IBootStoreServiceBase
    {
        BootStoreGetItemsResponse GetItems(BootStoreGetClearItemsArgs args);

        BootStoreItemResponse GetItem(BootStoreGetDeleteArgs args);

        DefaultResponse DeleteItem(BootStoreGetDeleteArgs args);

        DefaultResponse BeginUpdate(BootStoreBeginEndUpdateArgs args);

        DefaultResponse EndUpdate(BootStoreBeginEndUpdateArgs args);
    }

    public interface IBootStoreServiceHost : IBootStoreServiceBase
    {
        DefaultResponse AddItem(BootStoreAddUpdateArgs args);

        DefaultResponse UpdateItem(BootStoreAddUpdateArgs args);

        DefaultResponse ClearItems(BootStoreGetClearItemsArgs args);

        BootStoreGetItemIdForKeyResponse GetItemIdForKey(BootStoreGetItemForIdArgs args);
    }
}
