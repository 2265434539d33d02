/*
 * Host side, which adds GetSelectedInfo to the shared result item calls.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IResultItemsServiceHost : IResultItemsServiceBase
    {
        GetSelectedInfoResponse GetSelectedInfo();
    }
}
