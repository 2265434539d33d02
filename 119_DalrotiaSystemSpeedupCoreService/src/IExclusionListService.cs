/*
 * Exclusion list contract in which two getters and a setter share one response type, with an
 * OnFinished event of the OnGetListFinished delegate type.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IExclusionListService
    {
        #region Methods.

        ExclusionListResponse GetList(GetExclusionListRequest request);

        ExclusionListResponse GetLoadedList(GetExclusionListRequest request);

        ExclusionListResponse SetList(SetExclusionListRequest request);

        event OnGetListFinished OnFinished;
        #endregion
    }
}
