/*
 * Runs one installer package from start to finish. Install stores the package. StartInstallProcess
 * checks that the installer file exists and verifies its Authenticode signature against a fixed
 * set of certificate common names. It then lets the package's custom installer prepare and build
 * the command line, waits for any running MSI installation, starts the process and hands it to the
 * package's installer monitor. Every outcome, whether an early rejection, a thrown exception or
 * the monitor's exit code, ends in InstallationFinished with a DeploymentResult, so callers
 * subscribe before calling Install. The stored package is shared state that the completion
 * handlers read, so one instance serves one install at a time.
 */
using AuthenticodeVerificationResult = Dalrotia.OE.ServiceHost.CertificateTools.AuthenticodeVerificationResult;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using Dalrotia.OE.ServiceHost.CertificateTools;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IApplicationInstaller))]
    public class ApplicationInstaller : IApplicationInstaller
    {
        #region fields

        /// <summary>
        /// Used to recognise MSI installers and to poll whether another Windows Installer session
        /// is running.
        /// </summary>
        private readonly IWindowsInstallerServiceHelper windowsInstallerServiceHelper;
        /// <summary>
        /// Launches the installer process with the package's command line and start behaviour.
        /// </summary>
        private readonly InstallerExecutor installerExecutor;
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private IAuthenticodeVerifier authenticodeVerifier;
        /// <summary>
        /// Set by Install and read later by the monitor callback and the exit-code mapping.
        /// </summary>
        private InstallPackage packageItem;
        #endregion

        #region constructor
        [ImportingConstructor]
        public ApplicationInstaller(IWindowsInstallerServiceHelper windowsInstallerServiceHelper, InstallerExecutor installerExecutor)
        {
            this.windowsInstallerServiceHelper = windowsInstallerServiceHelper;
            this.installerExecutor = installerExecutor;
        }

        #endregion

        #region events
        public event EventHandler<InstallationFinishedEventArgs> InstallationFinished;
        public event EventHandler<InstallationProgressEventArgs> InstallationProgressChanged;
        #endregion

        #region properties
        internal IAuthenticodeVerifier AuthenticodeVerifier
        {
            get
            {
                // Created on first use when nothing was assigned through the setter, so the
                // default verifier is built only if a signature check actually runs.
                return authenticodeVerifier ?? (authenticodeVerifier = new AuthenticodeVerifier());
            }
            set { authenticodeVerifier = value; }
        }
        #endregion

        #region methods
        public void Install(InstallPackage package)
        {
            // A null package finishes at once with CouldNotStartSetup and leaves packageItem
            // unchanged, so OnInstallationFinished sees whatever package was stored before, or
            // null.
            if (package == null)
            {
                OnInstallationFinished(DeploymentResult.CouldNotStartSetup);
                return;
            }
            packageItem = package;

            StartInstallProcess();
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void StartInstallProcess()
        {
            // Initialised before the try block so the catch handler can log the parameters; they
            // are still empty if the failure came before they were built.
            string commandLineParameters = string.Empty;
            string installerPath = packageItem.InstallerPath;
            try
            {
                // An empty InstallerPath, which LicenseUpdater produces when it cannot resolve the
                // executable, also fails this check and ends as SetupNotExists.
                if (!File.Exists(packageItem.InstallerPath))
                {
                    OnInstallationFinished(DeploymentResult.SetupNotExists);
                    return;
                }

                // The handle is disposed only when the using block ends, after the process has
                // been started and handed to the monitor, so it spans verification, preparation
                // and launch.
                using (var lockHandle = FileLockHandle.SetReadAccess(installerPath))
                {
                    AuthenticodeVerificationResult result = null;
                    // Only installers signed by a Dalrotia or Microsoft certificate are accepted.
                    result = AuthenticodeVerifier.VerifySignature(installerPath, KnownCommonNames.Dalrotia.Union(KnownCommonNames.Microsoft));
                    if (!result.IsSuccessful)
                    {
                        var errorDetails = new AuthenticodeErrorLogger.ErrorDetails
                        {
                            ErrorString = result.Error.ToString(),
                            LastWin32Error = result.LastWin32Error,
                            TrustCheckResult = result.TrustCheckResult,
                            Certificate = result.Certificate
                        };
                        AuthenticodeErrorLogger.LogError(logger.Value, OeMixpanelEventTracker.Instance, installerPath, errorDetails, packageItem.ServiceIdentifier);
                        // Released explicitly before the finished event is raised, so the handle
                        // is already released when subscribers run.
                        lockHandle.Release();
                        OnInstallationFinished(DeploymentResult.AuthenticodeSignatureCheckFailed);
                        return;
                    }

                    // A false return from the custom installer stops here, before anything is
                    // launched.
                    if (!packageItem.CustomInstaller.PrepareInstallation(packageItem))
                    {
                        OnInstallationFinished(DeploymentResult.PrepareInstallationError);
                        return;
                    }

                    commandLineParameters = packageItem.CustomInstaller.PrepareCommandLineParameters(packageItem);

                    // Only MSI installers wait; if the wait for the running Windows Installer
                    // session returns false, the result is RestartAndRetry and nothing is started.
                    if (windowsInstallerServiceHelper.IsMsi(installerPath) && !WaitUntilMsiInstallationFinished())
                    {
                        OnInstallationFinished(DeploymentResult.RestartAndRetry);
                        return;
                    }

                    // Progress from the custom installer is relayed to this class's subscribers
                    // with this instance as the sender.
                    packageItem.CustomInstaller.InstallationProgressChanged +=
                        (sender, overallProgress) => InstallationProgressChanged.SafeInvoke(this, overallProgress);

                    var installerProcess = installerExecutor.StartInstance(installerPath, commandLineParameters, packageItem.ProcessStartBehavior);

                    // The monitor's InstallationFinished is bound to the event-args overload
                    // below, which turns the process exit code into a DeploymentResult.
                    packageItem.ServiceInstallerMonitor.InstallationFinished += OnInstallationFinished;
                    packageItem.ServiceInstallerMonitor.Start(installerProcess, packageItem.InstallerPath);
                }
            }
            catch (Exception exception)
            {
                logger.Value.Error(exception, "Failed to start setup {0} {1}.", installerPath, commandLineParameters);
                // Any exception, including one from verification, preparation or process start, is
                // reported as CouldNotStartSetup with the exception's HRESULT in place of an exit
                // code.
                OnInstallationFinished(DeploymentResult.CouldNotStartSetup, Marshal.GetHRForException(exception));
            }
        }

        private void OnInstallationFinished(object sender, ServiceInstallationFinishedWithErrorCodeEventArgs eventArgs)
        {
            // The raw exit code is mapped first. The custom installer may then override that
            // result, except for prerequisite packages, whose mapped result is kept as is.
            var deploymentResult = GetDeploymentResultFromProcessExitCode(eventArgs.ExitErrorCode);
            if (packageItem.CustomInstaller != null && !packageItem.IsPrerequisite)
            {
                deploymentResult = packageItem.CustomInstaller.EvaluateAfterInstallDeploymentResult(deploymentResult);
            }

            OnInstallationFinished(deploymentResult, eventArgs.ExitErrorCode);
        }

        private void OnInstallationFinished(DeploymentResult result, int exitErrorCode = 0)
        {
            // Success and NeedsRestart both count as successful; this flag goes to AfterInstall
            // and into the event args alongside the detailed result.
            var wasSuccessful = WasInstallationSuccessful(result);

            if (packageItem != null)
            {
                packageItem.CustomInstaller.AfterInstall(wasSuccessful);
            }
            InstallationFinished.SafeInvoke(this, new InstallationFinishedEventArgs(exitErrorCode, result, packageItem, wasSuccessful));
        }

        private bool WasInstallationSuccessful(DeploymentResult deploymentResult)
        {
            return deploymentResult == DeploymentResult.Success || deploymentResult == DeploymentResult.NeedsRestart;
        }

        /// <summary>
        /// Example: exit code 0 gives None and so Success. Exit code 5 with no ReturnCodeActions
        /// entry for "5" gives Ignore, which has no case and falls through to SetupFailed. An entry
        /// mapping 5 to Reboot gives NeedsRestart.
        /// </summary>
        private DeploymentResult GetDeploymentResultFromProcessExitCode(int exitErrorCode)
        {
            var returnCodeAction = GetReturnCodeAction(exitErrorCode);
            switch (returnCodeAction)
            {
                case ReturnCodeActionEnum.None:
                    return DeploymentResult.Success;

                case ReturnCodeActionEnum.PromptReboot:
                case ReturnCodeActionEnum.Reboot:
                    return DeploymentResult.NeedsRestart;

                case ReturnCodeActionEnum.RetryAfterReboot:
                    return DeploymentResult.RestartAndRetry;
            }
            return DeploymentResult.SetupFailed;
        }

        /// <summary>
        /// We can't handle return code inside Oe logic. We need to check for any ReturnCodeActions.
        /// </summary>
        private ReturnCodeActionEnum GetReturnCodeAction(int installerErrorCode)
        {
            if (installerErrorCode == 0)
            {
                return ReturnCodeActionEnum.None;
            }

            // Nonzero codes are looked up in the package's table; without a table every nonzero
            // code is Ignore, which the caller maps to SetupFailed.
            if (packageItem.ReturnCodeActions == null)
            {
                return ReturnCodeActionEnum.Ignore;
            }

            // Codes are stored as strings and compared with the decimal text of the exit code, so
            // a negative code must be written as, e.g., "-1"; SingleOrDefault throws if two
            // entries carry the same code.
            var returnCodeAction =
                packageItem.ReturnCodeActions.SingleOrDefault(
                    m => m.Code.Equals(installerErrorCode.ToString(), StringComparison.OrdinalIgnoreCase));

            if (returnCodeAction == null)
            {
                return ReturnCodeActionEnum.Ignore;
            }
            return returnCodeAction.Action;
        }

        private bool WaitUntilMsiInstallationFinished()
        {
            // Polls the helper until no MSI installation is running, passing a 10-minute and a
            // 1-second span to Wait.Until; its boolean result decides whether StartInstallProcess
            // goes on.
            return Wait.Until(() => !windowsInstallerServiceHelper.IsMsiInstallationRunning(),
                "previous msi installation finished", TimeSpan.FromMinutes(10), TimeSpan.FromSeconds(1));
        }
        #endregion
    }
}
