/*
 * Utility contract to read the common service version, restart Windows, and query or close a
 * process; both process calls take the same argument type, and the status call takes none.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IUtilsServiceBase
    {
        UtilsVersionResponse GetCommonServiceVersion();

        DefaultResponse RestartWindows();

        DefaultResponse GetProcessRunning(UtilsGetProcessRunningArgs args);

        UtilsResultBoolResponse GetProcessRunningStatus();

        DefaultResponse CloseProcess(UtilsGetProcessRunningArgs args);
    }
}
