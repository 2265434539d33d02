/*
 * Lists the outcomes of a product deployment with fixed integer values, each mapped by attribute
 * to a MixPanel end-action event type and most given a readable Description. Success and
 * NeedsRestart report as Success, CancelledByUser as Cancel, ServiceAlreadyInstalled and
 * SetupWasSkipped as Skip, and every other value as Fail.
 */
using System.ComponentModel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public enum DeploymentResult
    {
        /// <summary>
        /// Values are explicit, so adding or reordering members does not shift existing numbers;
        /// renumbering changes the integer each name maps to.
        /// </summary>
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Success)]
        Success = 0,
        /// <summary>
        /// Success, CancelledByUser and NeedsRestart carry no Description attribute, so code
        /// reading Description finds none for them.
        /// </summary>
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Cancel)]
        CancelledByUser = 1,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Connectivity issue")]
        ConnectivityIssue = 2,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Could not start setup")]
        CouldNotStartSetup = 3,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Skip)]
        [Description("Setup was skipped because service is already installed")]
        ServiceAlreadyInstalled = 4,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Setup failed")]
        SetupFailed = 5,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Authenticode signature check failed")]
        AuthenticodeSignatureCheckFailed = 6,
        /// <summary>
        /// A deployment that needs a restart still counts as a success; RestartAndRetry, the failed
        /// restart case, is Fail.
        /// </summary>
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Success)]
        NeedsRestart = 7,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Setup failed, restart operation system")]
        RestartAndRetry = 8,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Prepare installation error")]
        PrepareInstallationError = 9,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("License was not provided")]
        LicenseNotProvided = 10,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Service id was not provided")]
        ServiceIdNotProvided = 11,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Executable was not provided")]
        ExecutableNotProvided = 12,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Can't create license file")]
        CantCreateLicenseFile = 13,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Setup file does not exists")]
        SetupNotExists = 14,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Minimum product version is not installed")]
        MinimumProductVersionNotInstalled = 15,
        /// <summary>
        /// Like ServiceAlreadyInstalled, reported as Skip rather than Fail.
        /// </summary>
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Skip)]
        [Description("Setup was skipped")]
        SetupWasSkipped = 16,
        [MixPanelDeploymentResultAttribute(MixPanelEndActionEventType.Fail)]
        [Description("Download error")]
        DownloadError = 17
    }
}
