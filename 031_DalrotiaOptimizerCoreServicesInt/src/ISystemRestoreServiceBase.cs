/*
 * Starts and finishes creating a restore point, and reads the creation status.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ISystemRestoreServiceBase
    {
        SystemRestoreResponse StartCreate(SystemRestoreStartCreateArgs args);

        SystemRestoreResponse FinishCreate();

        SystemRestoreCreateStatusResponse GetCreateStatus();
    }
}
