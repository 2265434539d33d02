/*
 * Installer message kinds with explicit numeric codes, so an encoded message keeps its meaning
 * even if members are reordered.
 */
namespace Dalrotia.Connect.Installer.Deployment.App
{
    public enum AppInstallerMessageType
    {
        ProcessStart = 0,
        InstallerOutput = 1,
        ProcessExited = 2,
        LicenseApplyProgress = 3,
        LicenseApplied = 4,
        FileCopyFinished = 5,
        PropertyWritten = 6,
        PropertyRead = 7
    }
}
