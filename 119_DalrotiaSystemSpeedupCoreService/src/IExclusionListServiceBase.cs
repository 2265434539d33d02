/*
 * Exclusion list contract: get the list, get the loaded list, set it and delete a range, all
 * returning ExclusionListResponse; the client also has a finished event.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IExclusionListServiceBase
    {
        ExclusionListResponse GetList(GetExclusionListRequest request);

        ExclusionListResponse GetLoadedList(GetExclusionListRequest request);

        ExclusionListResponse SetList(SetExclusionListRequest request);

        ExclusionListResponse DeleteRange(SetExclusionListRequest request);
    }

    public interface IExclusionListServiceClient : IExclusionListServiceBase
    {
        event OnGetListFinished OnFinished;
    }
}
