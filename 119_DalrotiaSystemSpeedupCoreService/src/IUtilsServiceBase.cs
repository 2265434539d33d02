/*
 * Utility contract for closing and restarting Windows, reading the host version, local drives, the
 * system drive type and file icons, and checking or closing a process by the same arguments; only
 * the client can run something as admin.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IUtilsServiceBase
    {
        DefaultResponse CloseWindows();

        UtilsVersionResponse GetOptimizerHostVersion();

        UtilsGetDrivesResponse GetLocalDrives();

        UtilsGetSystemDriveTypeResponse GetSystemDriveType();

        DefaultResponse RestartWindows();

        UtilsResultBoolResponse GetProcessRunning(UtilsGetProcessRunningArgs args);

        DefaultResponse CloseProcess(UtilsGetProcessRunningArgs args);

        UtilsGetFileIconResponse GetFileIcon(UtilsGetFileIconArgs args);
    }

    public interface IUtilsServiceClient : IUtilsServiceBase
    {
        DefaultResponse ExecuteAsAdmin(UtilsExecutionArgs args);
    }
}
