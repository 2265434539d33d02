/*
 * One call taking selected scanners and returning an AppsInfoResponse.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public interface IDigitalTracesAppsInfoServiceBase
    {
        AppsInfoResponse GetApplications(SelectedScannerArgs args);
    }

}
