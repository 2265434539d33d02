/*
 * Installs ABS for a second browser by downloading the task's MSI package and running it silently
 * through msiexec. Deploy first checks that the package has a usable URI and that the browser is
 * compatible; if not, it reports a successful finish without installing anything. Download
 * completion starts the process, and the process's Exited handler reads the exit code, deletes the
 * installer on success and reports. currentInstallTask and currentInstallerFileName carry state
 * from Deploy and the download callback into the exit handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using Dalrotia.OE.BrowserExtensionConnector;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceModel = Dalrotia.OE.WinCore.Interface.ServiceModel;

namespace Dalrotia.OE.ServiceHost
{
    public class AbsInternetExplorerSideLoadingInstaller : IAbsExtensionInstaller
    {
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        private readonly IFileDownloader fileDownloader;
        private readonly IProcess process;
        private readonly IInternetExplorerProductInfo internetExplorerProductInfo;

        /// <summary>
        /// Cleared again once each process exit has been handled.
        /// </summary>
        private string currentInstallerFileName = string.Empty;
        private ServiceInstallTask currentInstallTask;

        public AbsInternetExplorerSideLoadingInstaller(IFileDownloader fileDownloader, IProcess process, IInternetExplorerProductInfo internetExplorerProductInfo)
        {
            this.fileDownloader = fileDownloader;
            this.process = process;
            this.internetExplorerProductInfo = internetExplorerProductInfo;
            // Exited is wired once here, before any process start, and stays in place for the
            // instance's lifetime.
            SetupProcess();
        }

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        public bool IsInstallationFinished { get; private set; }

        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            currentInstallTask = serviceInstallTask;
            ServiceModel serviceModel = serviceInstallTask.ServiceModel;
                
            var servicePackage = serviceInstallTask.GetServicePackage();
            
            try
            {
                // A package that cannot be deployed counts as finished and successful, so an
                // aggregating installer does not wait on it.
                if (!CanDeployBrowserExtension(servicePackage))
                {
                    InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, true);
                    return;
                }

                StartExtensionDeploymentAsync(serviceModel, servicePackage.DownloadUri);
                serviceModel.ShowNotification = false;
            }
            catch (Exception ex)
            {
                HandleDeployError(serviceModel, ex);
            }
        }

        private bool CanDeployBrowserExtension(IPackageItem servicePackage)
        {
            return servicePackage.DownloadUri != null && !servicePackage.DownloadUri.AbsoluteUri.ToLower().StartsWith("https://null") && internetExplorerProductInfo.IsAbsCompatible();
        }

        private void SetupProcess()
        {
            process.EnableRaisingEvents = true;
            process.Exited += InstallerFinished;
        }

        private void StartExtensionDeploymentAsync(ServiceModel serviceModel, Uri downloadSource)
        {
            fileDownloader.DownloadFileCompleted += InstallExtension;
            fileDownloader.DownloadFileError += (s, e) => HandleDeployError(serviceModel, e.Error);
            fileDownloader.DownloadFileAsync(downloadSource, OeProductInfo.Instance.TempDirectory + @"\" + Path.GetFileName(downloadSource.LocalPath));
        }

        private void InstallExtension(object sender, DownloadFileBaseArgs args)
        {
            var fileName = "msiexec";
            // Gives, for example, /i "C:\Temp\abs.msi" /qn. The quotes keep a path with spaces
            // intact, and /qn runs the installer with no user interface.
            var arguments = @"/i """ + args.FileName + @""" /qn";
            currentInstallerFileName = args.FileName;
            try
            {
                process.StartInfo = new ProcessStartInfo(fileName, arguments)
                                    {
                                        UseShellExecute = true
                                    };
                process.Start();
                // Process.Id is read only after Start, when a process exists.
                logger.Value.Debug("Setup started (PID {0}): {1} {2}", process.Id, fileName, arguments);
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "Failed to start setup {0} {1}.", fileName, arguments);
                HandleDeployError(currentInstallTask.ServiceModel, ex);
            }
        }

        /// <summary>
        /// On a non-zero exit code it logs and keeps the installer file. On zero it deletes the
        /// file; a failed delete is only logged.
        /// </summary>
        private void InstallerFinished(object sender, EventArgs args)
        {
            if (process.ExitCode != 0)
            {
                logger.Value.Warn("Installation of ABS for Internet Explorer failed due to following msiexec error: " + process.ExitCode);
            }
            else if (File.Exists(currentInstallerFileName))
            {
                try
                {
                    File.Delete(currentInstallerFileName);
                }
                catch (Exception)
                {
                    logger.Value.Warn("Could not delete setup file {0} after successfull installation.", currentInstallerFileName);
                }
            }

            // Success is exit code 0. This path never sets InstallFailed or sends a tracking
            // event.
            InvokeServiceDeploymentStateChanged(currentInstallTask.ServiceModel.CurrentStatus, currentInstallTask.ServiceModel.ServiceIdentifier, process.ExitCode == 0);
            currentInstallerFileName = string.Empty;
        }

        /// <summary>
        /// The status is set before the event is raised, so the event carries InstallFailed.
        /// </summary>
        private void HandleDeployError(ServiceModel serviceModel, Exception exception)
        {
            serviceModel.CurrentStatus = ServiceModel.Status.InstallFailed;
            SendStatusToMixpanel("Launcher App Install End", BrowserInfo.Instance.GetNameOf(Browser.InternetExplorer), serviceModel.ServiceIdentifier, MixPanelEndActionEventType.Failed, exception.Message);
            logger.Value.Error(exception, "Installation of ABS in Internet Explorer failed.");
            InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus, serviceModel.ServiceIdentifier, false);
        }

        internal void InvokeServiceDeploymentStateChanged(ServiceModel.Status currentStatus, string serviceIdentifier, bool installFinishedSuccessfull)
        {
            IsInstallationFinished = true;
            ServiceDeploymentStateChanged.SafeInvoke(this, new ServiceDeploymentStateChangeEventArgs(currentStatus, serviceIdentifier, installFinishedSuccessfull));
        }

        /// <summary>
        /// Error Code is added only for a non-null message. The event is sent asynchronously.
        /// </summary>
        private void SendStatusToMixpanel(string eventName, string browserName, string serviceIdentifier, MixPanelEndActionEventType endActionEventType, string errorMessage)
        {
            var eventProperties = new System.Collections.Generic.Dictionary<string, string> { { "App", serviceIdentifier }, { "Browser", browserName }, { "Type", endActionEventType.ToString() } };
            if (errorMessage != null)
            {
                eventProperties.Add("Error Code", errorMessage);
            }

            EventTracker.Instance.TrackEventAsync(eventName, eventProperties);
        }
    }
}
