/*
 * Client side, which adds a finished event carrying the restore points list response.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public delegate void OnGetRestorePointsListFinished(SystemRestorePointsResponse response);

    public interface ISystemRestoreServiceClient : ISystemRestoreServiceBase
    {
        event OnGetRestorePointsListFinished OnFinished;
    }
}
