/*
 * System restore contract in which creating a point is split into StartCreate, FinishCreate and
 * GetCreateStatus. Restore and remove take a restore point, the restore status is read through
 * GetRestoreStatus, and the points query pairs with a typed read. The client adds finished events
 * for the points query and for the restore.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface ISystemRestoreServiceBase
    {
        SystemRestoreResponse StartCreate(SystemRestoreStartCreateArgs args);

        SystemRestoreResponse FinishCreate();

        SystemRestoreCreateStatusResponse GetCreateStatus();

        DefaultResponse Restore(RestorePointArgs restorePoint);

        DefaultResponse GetRestoreStatus();

        DefaultResponse Remove(RestorePointArgs restorePoint);

        SystemRestoreResponse QuerySystemRestorePoints();

        SystemRestorePointsResponse GetSystemRestorePoints();
    }

    public interface ISystemRestoreServiceClient : ISystemRestoreServiceBase
    {
        event OnGetRestorePointsListFinished OnFinishedQueryRestorePoints;

        event OnRestoreFinished OnRestoreFinished;
    }
}
