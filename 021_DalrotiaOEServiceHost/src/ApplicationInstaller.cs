/*
 * Runs one package's setup executable and reports a single DeploymentResult through
 * InstallationFinished. StartInstallProcess checks that the file exists, then holds a FileLocker
 * handle while it verifies the Authenticode signature, lets the package's custom installer prepare
 * and build the command line, starts the process, and hands it to the package's installer monitor.
 * When the monitor reports an exit code, the package's ReturnCodeActions turn it into a
 * DeploymentResult. Every outcome after Install has stored the package goes through
 * OnInstallationFinished(result, code), which calls AfterInstall, deletes a temp-directory setup
 * file on success, and raises the event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Dalrotia.OE.CertificateTools;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IApplicationInstaller))]
    public class ApplicationInstaller : IApplicationInstaller
    {
        private readonly ICommunicator communicator;
        /// <summary>
        /// The logger is created on first use, not when the installer is constructed.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// These two collaborators can be replaced through the internal setters. Otherwise a
        /// default instance is created on the first get.
        /// </summary>
        private IAuthenticodeVerifier authenticodeVerifier;
        private IProcessStarter processStarter;
        /// <summary>
        /// Set by Install and read by every later step, including the monitor callback. A second
        /// Install on the same instance replaces the package that a pending callback will use.
        /// </summary>
        private IPackageItem packageItem;

        [ImportingConstructor]
        public ApplicationInstaller(ICommunicator communicator)
        {
            this.communicator = communicator;
        }

        public event EventHandler<InstallationFinishedEventArgs> InstallationFinished;

        internal IAuthenticodeVerifier AuthenticodeVerifier
        {
            get { return authenticodeVerifier ?? (authenticodeVerifier = new AuthenticodeVerifier()); }
            set { authenticodeVerifier = value; }
        }

        internal IProcessStarter ProcessStarter
        {
            get { return processStarter ?? (processStarter = new ProcessStarter()); }
            set { processStarter = value; }
        }

        public void Install(IPackageItem package)
        {
            if (package == null)
            {
                OnInstallationFinished(DeploymentResult.CouldNotStartSetup);
                return;
            }

            packageItem = package;
            StartInstallProcess();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private void StartInstallProcess()
        {
            var setupParameters = string.Empty;

            try
            {
                // A missing file is reported as SetupNotExists before any locking or signature
                // check.
                if (!File.Exists(packageItem.InstallFileName))
                {
                    OnInstallationFinished(DeploymentResult.SetupNotExists);
                    return;
                }

                // Verification, preparation and the process start all happen inside this using
                // block. The handle from FileLocker.Lock is therefore held from the signature
                // check until after setup has been launched.
                using (var lockedFileHandle = FileLocker.Lock(packageItem.InstallFileName))
                {
                    // Use the default keys if SetupParameters.OverridePublicKeys is null
                    IEnumerable<string> packageItemPublicKeys = this.packageItem.PublicKeys ?? AuthenticodeVerifier.GetValidPublicKeys();

                    // Each early return still passes through OnInstallationFinished, so
                    // AfterInstall(false) runs even when PrepareInstallation was never called.
                    if (AuthenticodeVerifier.VerifySignature(packageItem.InstallFileName, packageItemPublicKeys) == false)
                    {
                        OnInstallationFinished(DeploymentResult.AuthenticodeSignatureCheckFailed);
                        return;
                    }

                    if (!packageItem.CustomInstaller.PrepareInstallation(packageItem))
                    {
                        OnInstallationFinished(DeploymentResult.PrepareInstallationError);
                        return;
                    }

                    // Stored in the outer variable so the catch block can log the parameters. It
                    // stays empty if the failure happens earlier.
                    setupParameters = packageItem.CustomInstaller.PrepareCommandLineParameters(packageItem);

                    var setupInstance = StartSetupInstance(setupParameters);

                    // The handler is attached before Start, so an exit reported while or after the
                    // monitor starts reaches this class.
                    packageItem.ServiceInstallerMonitor.InstallationFinished += this.OnInstallationFinished;
                    packageItem.ServiceInstallerMonitor.Start(setupInstance, packageItem.InstallFileName);

                    logger.Value.Debug(
                        "Setup started (PID {0}): {1} {2}",
                        setupInstance.Id,
                        packageItem.InstallFileName,
                        setupParameters);
                }
            }
            catch (Exception e)
            {
                logger.Value.Error(
                    e,
                    "Failed to start setup {0} {1}.",
                    packageItem.InstallFileName,
                    setupParameters);

                // The exception's HRESULT is passed on as the exit code of a setup that could not
                // be started.
                OnInstallationFinished(DeploymentResult.CouldNotStartSetup, Marshal.GetHRForException(e));
            }
        }

        /// <summary>
        /// Starts the (new) setup.exe in impersonated context of logged in user (OS 6.0+) or fallbacks to SYSTEM.
        /// </summary>
        /// <param name="installArguments">Installer command line parameters</param>
        /// <returns>Setup process instance.</returns>
        private IProcess StartSetupInstance(string installArguments)
        {
            IProcess setupInstance;
            // There are three launch paths: through the communicator in the interactive session
            // when the package asks for it, in the user session on OS major version 6 or later, or
            // as a plain start.
            if (packageItem.ProcessStartBehavior == ProcessStartBehavior.PrepareAndRunInInteractiveSession)
            {
                // we use the current active executable from the ActiveWindow as an indicator for the active user
                WindowUtils.ActivateWindow(IntPtr.Zero);
                var userContextProcessStarter = new UserContextProcessExecutionAdapter(communicator);

                setupInstance = userContextProcessStarter.StartProcess(packageItem.InstallFileName, installArguments);
            }
            else if (Environment.OSVersion.Version.Major >= 6)
            {
                // If StartInUserSession returns null, setup is started in the current context
                // instead.
                setupInstance = ProcessStarter.StartInUserSession(packageItem.InstallFileName, installArguments) ??
                                ProcessStarter.Start(packageItem.InstallFileName, installArguments);
            }
            else
            {
                setupInstance = ProcessStarter.Start(packageItem.InstallFileName, installArguments);
            }

            setupInstance.EnableRaisingEvents = true;
            return setupInstance;
        }

        private void OnInstallationFinished(object sender, ServiceInstallationFinishedWithErrorCodeEventArgs eventArgs)
        {
            // Example: exit code 5 with a ReturnCodeActions entry of Code "5" and Action Retry
            // gives RestartAndRetry. That result does not count as success, so the setup file is
            // kept.
            var deploymentResult = GetDeploymentResultFromProcessExitCode(eventArgs.ExitErrorCode);
            OnInstallationFinished(deploymentResult, eventArgs.ExitErrorCode);
        }

        private void OnInstallationFinished(DeploymentResult result, int exitErrorCode = 0)
        {
            // Only Success and NeedsRestart count as success. This flag drives AfterInstall, file
            // cleanup and the event arguments.
            bool isInstallationSuccessfull = this.WasInstallationSuccessfull(result);

            packageItem.CustomInstaller.AfterInstall(isInstallationSuccessfull);

            if (isInstallationSuccessfull)
            {
                // Failed setups keep their file on disk.
                CleanupInstallFile();
            }

            this.InstallationFinished.SafeInvoke(this, new InstallationFinishedEventArgs(exitErrorCode, result, packageItem, isInstallationSuccessfull));
        }

        private void CleanupInstallFile()
        {
            var installFilename = packageItem.InstallFileName;
            var installDir = Path.GetDirectoryName(installFilename);

            var tempDir = OeProductInfo.Instance.TempDirectory;
            // Only files under the product's temp directory are deleted. The prefix test is
            // case-sensitive, so a path differing only in letter case is left alone.
            if (installFilename.StartsWith(tempDir))
            {
                try
                {
                    File.Delete(installFilename);
                }
                catch (Exception)
                {
                    logger.Value.Warn("Could not delete setup file {0} after successfull installation.", installFilename);
                }

                // The folder is removed only if deleting the setup file left it with no files or
                // subdirectories.
                if (installDir != null && !Directory.GetFileSystemEntries(installDir).Any())
                {
                    try
                    {
                        Directory.Delete(installDir);
                    }
                    catch (Exception)
                    {
                        logger.Value.Warn("Could not delete directory {0} after successfull installation.", installDir);
                    }
                }
            }
        }

        /// <summary>
        /// Was the installation succesfull,
        /// Success and NeedsRestart are cosidered a successfull installation
        /// </summary>
        private bool WasInstallationSuccessfull(DeploymentResult deploymentResult)
        {
            return deploymentResult == DeploymentResult.Success || DeploymentResult.NeedsRestart == deploymentResult;
        }

        private DeploymentResult GetDeploymentResultFromProcessExitCode(int exitErrorCode)
        {
            var returnCodeAction = GetReturnCodeAction(exitErrorCode);

            if (returnCodeAction == ReturnCodeActionEnum.Success)
            {
                return DeploymentResult.Success;
            }

            // RebootRetry maps to NeedsRestart, just like Reboot, not to RestartAndRetry.
            if (ReturnCodeActionEnum.Reboot == returnCodeAction || ReturnCodeActionEnum.RebootRetry == returnCodeAction)
            {
                return DeploymentResult.NeedsRestart;
            }

            if (ReturnCodeActionEnum.Retry == returnCodeAction)
            {
                return DeploymentResult.RestartAndRetry;
            }

            // Undefined and any other action become SetupFailed.
            return DeploymentResult.SetupFailed;
        }

        private ReturnCodeActionEnum GetReturnCodeAction(int installerErrorCode)
        {
            // Exit code 0 is success regardless of what ReturnCodeActions contains.
            if (installerErrorCode == 0)
            {
                return ReturnCodeActionEnum.Success;
            }

            if (packageItem.ReturnCodeActions == null)
            {
                return ReturnCodeActionEnum.Undefined;
            }

            // Codes are compared as decimal text, so an entry of "05" does not match exit code 5.
            // SingleOrDefault throws InvalidOperationException if two entries share a code.
            var returnCode =
                packageItem.ReturnCodeActions.SingleOrDefault(
                    m => m.Code.Equals(installerErrorCode.ToString(), StringComparison.OrdinalIgnoreCase));
            if (returnCode == null)
            {
                return ReturnCodeActionEnum.Undefined;
            }

            return returnCode.Action;
        }
    }
}
