// The section models the AV app-statuses repository (src/Acp/AvAppStatusesRepository.cs) writes are
// the ACP library's antivirus models (Dalrotia.Acp.Resources.Antivirus), which AvAcpConnector and AvStatusMapper read from the
// same /app-statuses resource; the repository's older names are aliases of them. AvModuleId: only the member it calls.
global using AvAppStatus = Dalrotia.Acp.Resources.Antivirus.AvAppStatus;
global using AvAboutModel = Dalrotia.Acp.Resources.Antivirus.AboutModel;
global using AvModulesModel = Dalrotia.Acp.Resources.Antivirus.ModulesModel;
global using AvAppStateModel = Dalrotia.Acp.Resources.Antivirus.AppStateModel;
global using AvScanResultModel = Dalrotia.Acp.Resources.Antivirus.ScanResultModel;
global using LastScanSection = Dalrotia.Acp.Resources.Antivirus.LastScanSection;

namespace Dalrotia.OE.AvConnector.Acp.Models
{
    /// <summary>The AV module an event comes from (WinAvEvent.ModuleId); the event reader leaves module 5 out of the status-relevant events.</summary>
    public enum AvModuleId
    {
        Firewall = 5
    }
}
