using Dalrotia.FileDownloader;
using System;
using System.Diagnostics;
using System.IO;
using Dalrotia.OE.BrowserExtensionConnector;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class AbsInternetExplorerSideLoadingInstaller : IAbsExtensionInstaller
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IFileDownloader fileDownloader;
        private readonly IProcess process;
        /// <summary>
        /// Set when the wait for another MSI begins; TimerElapsed measures the ten-minute limit
        /// from it.
        /// </summary>
        private DateTime installationStartDate;
        private readonly IInternetExplorerProductInfo internetExplorerProductInfo;
        private readonly IPeriodicTimer periodicTimer;
        private ServiceInstallTask currentInstallTask;
        /// <summary>
        /// Remembered so InstallerFinished can delete the downloaded package; reset to empty
        /// afterwards.
        /// </summary>
        private string currentInstallerFileName = string.Empty;

        public AbsInternetExplorerSideLoadingInstaller(IFileDownloader fileDownloader, IProcess process, IInternetExplorerProductInfo internetExplorerProductInfo, IPeriodicTimer periodicTimer)
        {
            this.fileDownloader = fileDownloader;
            this.process = process;
            this.internetExplorerProductInfo = internetExplorerProductInfo;
            this.periodicTimer = periodicTimer;
            // Wires the process in the constructor so Exited is raised for every later Start.
            this.SetupProcess();
        }

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        public bool IsInstallationFinished { get; private set; }

        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            this.currentInstallTask = serviceInstallTask;
            var serviceModel = serviceInstallTask.ServiceModel;
            var package = serviceInstallTask.GetServicePackage();

            try
            {
                if (package.DownloadUri == null || package.DownloadUri.AbsoluteUri.ToLower().StartsWith("https://null") ||
                    !this.internetExplorerProductInfo.IsAbsCompatible())
                {
                    this.InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, true, null);
                    return;
                }

                this.StartExtensionDeploymentAsync(serviceModel, package.DownloadUri);

                serviceModel.ShowNotification = false;
            }
            catch (Exception e)
            {
                HandleDeployError(serviceModel, e);
            }
        }

        private void SetupProcess()
        {
            this.process.EnableRaisingEvents = true;
            this.process.Exited += this.InstallerFinished;
        }

        private void StartExtensionDeploymentAsync(ServiceModel serviceModel, Uri downloadSource)
        {
            this.fileDownloader.DownloadFileCompleted += (s, e) => this.DownloadFileCompleted(e, serviceModel);
            this.fileDownloader.DownloadFileAsync(downloadSource, OeProductInfo.Instance.TempDirectory + "\\" + Path.GetFileName(downloadSource.LocalPath));
        }

        private void DownloadFileCompleted(DownloadFileCompletedArgs args, ServiceModel serviceModel)
        {
            if (args.State == CompletedState.Succeeded)
            {
                this.InstallExtension(args);
            }
            else if (args.State == CompletedState.Failed)
            {
                HandleDeployError(serviceModel, args.Error);
            }
        }

        private void InstallExtension(DownloadFileCompletedArgs downloadFileCompletedArgs)
        {
            if (!new MsiUtilities().IsAnotherMsiCurrentlyRunning())
            {
                this.StartSetup(downloadFileCompletedArgs);
                return;
            }

            this.logger.Value.Debug("Delay installation of ABS for internet explorer because another installation is currently running.");
            this.installationStartDate = DateTime.Now;
            // The handler captures the download args so a later retry installs the same file.
            this.periodicTimer.Elapsed += (sender, args) => this.TimerElapsed(downloadFileCompletedArgs);
            this.periodicTimer.Start(TimeSpan.FromMinutes(1));
        }

        private void StartSetup(DownloadFileCompletedArgs args)
        {
            var exeName = "msiexec";
            // /i installs the quoted package path, so paths with spaces work, and /qn runs it with
            // no user interface.
            var argsForSetup = @"/i """ + args.FileName + @""" /qn";
            this.currentInstallerFileName = args.FileName;
            try
            {
                this.process.StartInfo = new ProcessStartInfo(exeName, argsForSetup) { UseShellExecute = true };
                this.process.Start();

                // Start only means msiexec launched; the install result arrives later through
                // Exited.
                this.logger.Value.Debug("Setup started (PID {0}): {1} {2}", this.process.Id, exeName, argsForSetup);
            }
            catch (Exception e)
            {
                this.logger.Value.Warn("Failed to start setup {0} {1}.", exeName, argsForSetup);
                HandleDeployError(this.currentInstallTask.ServiceModel, e);
            }
        }

        private void TimerElapsed(DownloadFileCompletedArgs args)
        {
            if (!new MsiUtilities().IsAnotherMsiCurrentlyRunning())
            {
                this.periodicTimer.Stop();
                this.StartSetup(args);
                return;
            }

            // Example: the wait began at 10:00. A tick at 10:07 gives 7 minutes, below the limit,
            // so it keeps waiting. A tick at 10:10 or later stops the timer and fails.
            if (DateTime.Now - this.installationStartDate < TimeSpan.FromMinutes(10))
            {
                return;
            }

            this.periodicTimer.Stop();
            this.HandleDeployError(this.currentInstallTask.ServiceModel, new Exception("For the last 10 minutes another setup was running, installation was skipped."));
        }

        private void InstallerFinished(object sender, EventArgs args)
        {
            // A non-zero exit code is logged, the package is kept, and the result is reported as a
            // failure with a null error message.
            if (this.process.ExitCode != 0)
            {
                this.logger.Value.Warn("Installation of ABS for Internet Explorer failed due to following msiexec error: " + this.process.ExitCode);
            }
            else if (File.Exists(this.currentInstallerFileName))
            {
                try
                {
                    File.Delete(this.currentInstallerFileName);
                }
                catch (Exception)
                {
                    logger.Value.Warn("Could not delete setup file {0} after successfull installation.", this.currentInstallerFileName);
                }
            }

            // Success is decided only by ExitCode being 0.
            this.InvokeServiceDeploymentStateChanged(this.currentInstallTask.ServiceModel.CurrentStatus, this.currentInstallTask.ServiceModel.ServiceIdentifier, this.process.ExitCode == 0, null);
            this.currentInstallerFileName = string.Empty;
        }

        private void HandleDeployError(ServiceModel serviceModel, Exception e)
        {
            // Sets TaskFail before raising so the event carries the failure status, with the
            // message "<browser name>: <exception message>".
            serviceModel.CurrentStatus = ServiceModel.Status.TaskFail;

            this.logger.Value.Warn("Installation of ABS for Internet Explorer failed.{0}{1}", Environment.NewLine, e);

            var errorMessage = string.Format("{0}: {1}", this.internetExplorerProductInfo.GetBrowserName(), e.Message);
            InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, false, errorMessage);
        }

        private void InvokeServiceDeploymentStateChanged(ServiceModel.Status currentStatus, string serviceIdentifier, bool deploymentFinishedSuccessfully, string errorMessage)
        {
            // Set before raising so AbsInstaller's check of all installers counts this one as
            // finished.
            this.IsInstallationFinished = true;
            this.ServiceDeploymentStateChanged.SafeInvoke(
                this,
                new ServiceDeploymentStateChangeEventArgs(
                    currentStatus,
                    serviceIdentifier,
                    deploymentFinishedSuccessfully,
                    errorMessage,
                    null,
                    null));
        }
    }
}
