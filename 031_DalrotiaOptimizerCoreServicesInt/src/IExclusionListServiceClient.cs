/*
 * Client side, which adds an event that delivers the exclusion list response.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IExclusionListServiceClient : IExclusionListServiceBase
	{
		event OnGetListFinished OnFinished;
	}
}
