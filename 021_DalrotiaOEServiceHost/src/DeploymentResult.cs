/*
 * Lists the outcomes a deployment can end with. Each member carries a MixPanelDeploymentResult
 * attribute that sorts it into an end-action type: Success, Cancel, Error or Skipped. Most members
 * also have a System.ComponentModel Description that gives readable text. The numbers are implicit
 * and run from Success at 0 to DownloadError at 17, so inserting a member anywhere but the end
 * shifts every later value.
 */
using System.ComponentModel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public enum DeploymentResult
    {
        /// <summary>
        /// Success is pinned to 0, which is also the default value of an uninitialised
        /// DeploymentResult.
        /// </summary>
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Success)]
        Success = 0,

        /// <summary>
        /// A user cancel is the only Cancel outcome, and like Success it has no Description text.
        /// </summary>
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Cancel)]
        CancelledByUser,

        [Description("Connectivity issue")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        ConnectivityIssue,

        [Description("Could not start setup")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        CouldNotStartSetup,

        [Description("Setup failed")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        SetupFailed,

        [Description("Authenticode signature check failed")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        AuthenticodeSignatureCheckFailed,

        /// <summary>
        /// A needed restart still counts as a Success end action, unlike RestartAndRetry below,
        /// which counts as an Error.
        /// </summary>
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Success)]
        NeedsRestart,

        [Description("Setup failed, restart operation system")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        RestartAndRetry,

        [Description("Prepare installation error")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        PrepareInstallationError,

        [Description("License was not provided")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        LicenseNotProvided,

        [Description("Service id was not provided")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        ServiceIdNotProvided,

        [Description("Executable was not provided")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        ExecutableNotProvided,

        [Description("Unknown service id")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        UnknownServiceId,

        [Description("Can't create license file")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        CantCreateLicenseFile,

        [Description("Setup file does not exists")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        SetupNotExists,

        [Description("Av OneKit is not installed")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        AvOneKitNotInstalled,

        /// <summary>
        /// Skipped setup is the only outcome mapped to the Skipped end-action type.
        /// </summary>
        [Description("Setup was skipped")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Skipped)]
        SetupWasSkipped,

        [Description("Download error")]
        [MixPanelDeploymentResult(MixPanelEndActionEventType.Error)]
        DownloadError
    }
}
