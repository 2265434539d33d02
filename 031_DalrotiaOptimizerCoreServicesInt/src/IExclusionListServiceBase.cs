/*
 * Gets, sets and deletes exclusion list entries. The get calls take a get request, set and delete
 * take a set request, and each returns the list response.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IExclusionListServiceBase
	{
		ExclusionListResponse GetList(GetExclusionListRequest request);

        ExclusionListResponse GetLoadedList(GetExclusionListRequest request);

        ExclusionListResponse SetList(SetExclusionListRequest request);

        ExclusionListResponse DeleteRange(SetExclusionListRequest request);
    }
}
