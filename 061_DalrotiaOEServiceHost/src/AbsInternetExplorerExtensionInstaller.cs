/*
 * Deploys the Internet Explorer extension for a service install task. Deploy reads the download
 * URL from the task's package, skips the work when there is nothing to deploy or the browser is
 * not compatible, and otherwise downloads the installer asynchronously. DownloadFileCompleted
 * passes the downloaded file to the application installer. OnInstallationFinished, subscribed in
 * the constructor, receives the installer's result. The success and failure paths end in
 * InvokeServiceDeploymentStateChanged, which sets IsInstallationFinished and raises
 * ServiceDeploymentStateChanged; failures first go through HandleDeployError. The installer's
 * result is reported against currentInstallTask, which is the most recent task passed to Deploy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.BrowserExtensionConnector;
using Dalrotia.OE.WinCore.Interface;
using System.IO;

namespace Dalrotia.OE.ServiceHost
{
    public class AbsInternetExplorerExtensionInstaller : IBrowserExtensionInstaller
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IFileDownloaderFactory fileDownloaderFactory;
        private readonly IInternetExplorerProductInfo internetExplorerProductInfo;
        private readonly IApplicationInstaller applicationInstaller;
        /// <summary>
        /// The last task passed to Deploy; OnInstallationFinished gets no task argument, so it
        /// reads this field.
        /// </summary>
        private ServiceInstallTask currentInstallTask;

        public AbsInternetExplorerExtensionInstaller(
            IFileDownloaderFactory fileDownloaderFactory,
            IInternetExplorerProductInfo internetExplorerProductInfo,
            IApplicationInstaller applicationInstaller)
        {
            this.fileDownloaderFactory = fileDownloaderFactory;
            this.internetExplorerProductInfo = internetExplorerProductInfo;
            this.applicationInstaller = applicationInstaller;

            // Subscribed for the lifetime of this instance: each InstallationFinished raised by
            // applicationInstaller is reported against whatever currentInstallTask holds at that
            // moment.
            this.applicationInstaller.InstallationFinished += this.OnInstallationFinished;
        }

        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        public bool IsInstallationFinished { get; private set; }

        /// <summary>
        /// Compared with each package data item's Type in ExtractDownloadUri to pick the
        /// extension's entry.
        /// </summary>
        public string ExtensionType { get { return "ieExtension"; } }

        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            currentInstallTask = serviceInstallTask;
            // Cleared so that readers of IsInstallationFinished see this deployment as running
            // until InvokeServiceDeploymentStateChanged sets it again.
            this.IsInstallationFinished = false;

            var serviceModel = serviceInstallTask.ServiceModel;
            try
            {
                var downloadSource = this.ExtractDownloadUri(currentInstallTask.Package);
                if (downloadSource == null
                    || downloadSource.AbsoluteUri.ToLower()
                                     .StartsWith("https://null")
                    || !this.internetExplorerProductInfo.IsAbsCompatible())
                {
                    // A skipped deployment is reported as finished successfully, with the model's
                    // status unchanged and no error message.
                    this.InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus,
                                                             serviceModel.ServiceIdentifier,
                                                             serviceInstallTask.ProductAcronym,
                                                             true, null);
                    return;
                }

                // Returns as soon as the download has started; the outcome arrives later through
                // DownloadFileCompleted.
                this.StartExtensionDeploymentAsync(serviceInstallTask, downloadSource);

                // default value is true. But sometime it did not reset to false if the try of deployment
                // failed and when the ABS was deployed the 2nd time we dont want to see the first popup (again).
                serviceModel.ShowNotification = false;
            }
            catch (Exception ex)
            {
                // Errors from extracting the URI, such as no package item or no data item of
                // ExtensionType, and errors from starting the download are reported as a failed
                // deployment rather than thrown.
                this.HandleDeployError(serviceModel, serviceInstallTask.ProductAcronym, ex.Message);
            }
        }

        private void OnInstallationFinished(object sender, InstallationFinishedEventArgs args)
        {
            if (args.InstallationSucceeded)
            {
                this.InvokeServiceDeploymentStateChanged(currentInstallTask.ServiceModel.CurrentStatus,
                                                         currentInstallTask.ServiceModel.ServiceIdentifier,
                                                         currentInstallTask.ProductAcronym,
                                                         true, null);
            }
            else
            {
                // The failure reason is the text of the installer result's ToString.
                this.HandleDeployError(currentInstallTask.ServiceModel, currentInstallTask.ProductAcronym,
                                       args.Result.ToString());
            }
        }

        /// <summary>
        /// Only the first package item is searched, and within it only the first data item whose
        /// Type equals ExtensionType; its "url" value becomes the URI. First throws on an empty
        /// sequence, which Deploy turns into a failure report.
        /// </summary>
        private Uri ExtractDownloadUri(IEnumerable<IPackageItem> packageItem)
        {
            return
                new Uri(
                    packageItem.First().Data.First(m => m.Type == this.ExtensionType)
                               .Value["url"]);
        }

        private void StartExtensionDeploymentAsync(ServiceInstallTask serviceInstallTask, Uri downloadSource)
        {
            var fileDownloader = this.fileDownloaderFactory.Create(true);
            // The lambda captures this call's serviceInstallTask, so the download result is tied
            // to the task that started it, not to currentInstallTask. Each call creates a new
            // downloader with its own subscription.
            fileDownloader.DownloadFileCompleted +=
                (s, e) => DownloadFileCompleted(e, serviceInstallTask);

            fileDownloader.DownloadFileAsync(downloadSource,
                                             OeProductInfo.Instance.TempDirectory + "\\" +
                                             Path.GetFileName(downloadSource.LocalPath));
        }

        private void DownloadFileCompleted(FileDownloader.DownloadFileCompletedArgs args,
                                           ServiceInstallTask serviceInstallTask)
        {
            // Completed states other than Succeeded and Failed produce no report, so
            // IsInstallationFinished stays false and no event is raised.
            if (args.State == FileDownloader.CompletedState.Succeeded)
            {
                var servicePackage = serviceInstallTask.GetServicePackage();
                // The outcome of this install comes back through applicationInstaller's
                // InstallationFinished event, handled by OnInstallationFinished.
                servicePackage.InstallerPath = args.FileName;
                servicePackage.ProcessStartBehavior = ProcessStartBehavior.SetupTypeSetup;
                this.applicationInstaller.Install(servicePackage);
            }
            else if (args.State == FileDownloader.CompletedState.Failed)
            {
                this.HandleDeployError(serviceInstallTask.ServiceModel, serviceInstallTask.ProductAcronym,
                                       args.Error.Message);
            }
        }

        private void HandleDeployError(ServiceModel serviceModel, string productAcronym, string reason)
        {
            // The status is set to Failed before the event is raised, so the event carries Failed
            // as its current status.
            serviceModel.UpdateCurrentStatus(ServiceModel.Status.Failed);
            this.logger.Value.Warn("Installation of {0} for Internet Explorer failed.{1}{2}",
                                   serviceModel.ServiceIdentifier, Environment.NewLine,
                                   reason);

            // The reason is prefixed with the browser name; a reason "timeout" becomes "<browser
            // name>: timeout".
            string errorMessage = string.Format("{0}: {1}", internetExplorerProductInfo.GetBrowserName(), reason);

            this.InvokeServiceDeploymentStateChanged(serviceModel.CurrentStatus,
                                                     serviceModel.ServiceIdentifier, productAcronym,
                                                     false, errorMessage);
        }

        private void InvokeServiceDeploymentStateChanged(ServiceModel.Status currentStatus,
                                                         string serviceIdentifier, string productAcronym,
                                                         bool deploymentFinishedSuccessfully, string errorMessage)
        {
            // Set before the event fires, so handlers already see the installation as finished,
            // and it is reset to false only when Deploy starts again.
            this.IsInstallationFinished = true;
            this.ServiceDeploymentStateChanged.SafeInvoke(this,
                                                          new ServiceDeploymentStateChangeEventArgs(currentStatus,
                                                                                                    serviceIdentifier,
                                                                                                    productAcronym,
                                                                                                    deploymentFinishedSuccessfully,
                                                                                                    errorMessage));
        }
    }
}
