/*
 * Utility contract for host-side actions: checking the speedup interface, running a program as
 * admin, closing windows, restarting Windows, reporting the host version, and listing local drives
 * and the system drive type.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    #region

    using Infrastructure.Communication.Interface;

    #endregion

    public interface IUtilsService
    {
        CheckSpeedupInterfaceResponse CheckSpeedupInterface();

        DefaultResponse ExecuteAsAdmin(UtilsExecutionArgs args);

        DefaultResponse CloseWindows();

        UtilsVersionResponse HostVersion();

        UtilsGetDrivesResponse GetLocalDrives();

        UtilsGetSystemDriveTypeResponse GetSystemDriveType();
        DefaultResponse RestartWindows();
    }
}
