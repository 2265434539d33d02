/*
 * Client side, which joins the result item calls with their events and adds a non-generic
 * GetQuerySubcategoryItems.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IResultItemsServiceClient : IResultItemsServiceBase, IItemsServiceEvents
    {
        QuerySubcategoryItemsResponse GetQuerySubcategoryItems();
    }
}
