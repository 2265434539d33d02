/*
 * Kinds of change to a list: adding an item, deleting one, or updating.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    public enum ListAction
    {
        AddItem,
        DelItem,
        Update
    }
}
