/*
 * Enumerates deployment outcomes, and tags each one with an analytics end-action category:
 * Success, Canceled, Failure or Skipped. Every member except Success, CancelledByUser and
 * NeedsRestart also carries a readable Description. Values are implicit and count from 0 in
 * declaration order, so inserting or reordering members changes the number of every member after
 * that point.
 */
using System.ComponentModel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    public enum DeploymentResult
    {
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Success)]
        Success,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Canceled)]
        CancelledByUser,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Connectivity issue")]
        ConnectivityIssue,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Could not start setup")]
        CouldNotStartSetup,

        /// <summary>
        /// ServiceAlreadyInstalled and SetupWasSkipped are the two outcomes counted as Skipped
        /// rather than Failure.
        /// </summary>
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Skipped)]
        [Description("Setup was skipped because service is already installed")]
        ServiceAlreadyInstalled,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Setup failed")]
        SetupFailed,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Authenticode signature check failed")]
        AuthenticodeSignatureCheckFailed,

        /// <summary>
        /// Counted as Success although a restart is still pending, whereas RestartAndRetry counts
        /// as Failure.
        /// </summary>
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Success)]
        NeedsRestart,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Setup failed, restart operation system")]
        RestartAndRetry,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Prepare installation error")]
        PrepareInstallationError,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("License was not provided")]
        LicenseNotProvided,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Service id was not provided")]
        ServiceIdNotProvided,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Executable was not provided")]
        ExecutableNotProvided,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Can't create license file")]
        CantCreateLicenseFile,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Setup file does not exists")]
        SetupNotExists,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Minimum product version is not installed")]
        MinimumProductVersionNotInstalled,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Skipped)]
        [Description("Setup was skipped")]
        SetupWasSkipped,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Download error")]
        DownloadError,

        /// <summary>
        /// Both sideload outcomes count as Success, including the case where the extension was
        /// already sideloaded.
        /// </summary>
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Success)]
        [Description("Extension side loaded")]
        SideLoaded,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Success)]
        [Description("Setup was skipped because extension is already sideloaded")]
        AlreadySideLoaded,

        [MixPanelDeploymentResult(MixPanelEndActionEventType.Failure)]
        [Description("Invalid deploy message")]
        InvalidDeplyMessage
    }
}
