/*
 * Deployment lifecycle stages, where the download, install and license stages each have a failure
 * state; LicenseFailed is an alias equal to ApplyLicenseFailed.
 */
namespace Dalrotia.Connect.Installer.Deployment
{
    public enum ProductDeploymentState
    {
        NotStarted,
        Started,
        Skipped,
        Downloading,
        DownloadFailed,
        Installing,
        InstallationFailed,
        ApplyLicense,
        ApplyLicenseFailed,
        LicenseApplied,
        Canceled,
        Finished,
        Switched,
        LicenseFailed = ApplyLicenseFailed
    }
}
