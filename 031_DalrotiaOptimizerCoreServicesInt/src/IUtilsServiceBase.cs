/*
 * Groups host utilities for the Windows session, processes, drives, file icons and version checks.
 * GetProcessRunning and CloseProcess take the same argument type, and the boolean answers come
 * back as UtilsResultBoolResponse.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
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

        UtilsResultBoolResponse IsConnectInstalled();
	}
}
