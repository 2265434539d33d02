/*
 * Keeps per-user ServiceModel objects from IServiceModelListStorage in step with deployment
 * progress; it is one of the notifiers that DeploymentManager calls. Each notification first finds
 * the affected models through TryGetServiceModel and then sets their status through
 * UpdateCurrentStatus, which logs and swallows any failure. For a message asking for
 * StartInUserSession, only the active user's model is chosen if one exists. Otherwise every user's
 * model with that identifier is updated. When no model is found, a warning is logged and the
 * notification changes nothing.
 */
namespace Dalrotia.OE.ServiceHost.Deploy
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Dalrotia.OE.WinCore;
    using Dalrotia.FileDownloader;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(IServiceDeployNotifier))]
    public class ServiceModelNotifier : IServiceDeployNotifier
    {
        private readonly IServiceModelListStorage serviceModelList;
        private readonly ISessionManager sessionManager;
        /// <summary>
        /// The logger is created only on first use, when a warning is logged.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);


        [ImportingConstructor]
        public ServiceModelNotifier(IServiceModelListStorage serviceModelList, ISessionManager sessionManager)
        {
            this.serviceModelList = serviceModelList;
            this.sessionManager = sessionManager;
        }

        public void NotifyDeployStarted(ServiceDeployMessage deployMessage)
        {
            List<ServiceModel> serviceModel;
            if (!TryGetServiceModel(deployMessage.ServiceIdentifier, "deploy started", deployMessage, out serviceModel))
            {
                return;
            }

            // A started deployment shows as Active until a download or install notification
            // replaces the status.
            UpdateCurrentStatus(serviceModel, ServiceModel.Status.Active);
        }

        public void NotifyDeploySkipped(ServiceDeployMessage deployMessage, DeploymentResult reason)
        {
            List<ServiceModel> serviceModel;
            if (!TryGetServiceModel(deployMessage.ServiceIdentifier, "deploy skipped", deployMessage, out serviceModel))
            {
                return;
            }

            // A skipped deployment is shown as Ok.
            UpdateCurrentStatus(serviceModel, ServiceModel.Status.Ok);
        }

        public void NotifyDeployCanceled(string serviceIdentifier)
        {
            List<ServiceModel> serviceModel;
            // Cancellation brings no message, so the lookup cannot take the active-user path and
            // updates every user's model for the identifier.
            if (!TryGetServiceModel(serviceIdentifier, "deploy canceled", deployMessage: null, serviceModels: out serviceModel))
            {
                return;
            }

            UpdateCurrentStatus(serviceModel, ServiceModel.Status.Error);
        }

        public void NotifyDownloadStarted(ServiceDeployMessage deployMessage, TimeSpan downloadProgressUpdateInterval)
        {
            List<ServiceModel> serviceModel;
            if (!TryGetServiceModel(deployMessage.ServiceIdentifier, "download started", deployMessage, out serviceModel))
            {
                return;
            }

            UpdateCurrentStatus(serviceModel, ServiceModel.Status.Download);
            // The progress reset comes after the status change, so a new download starts from zero
            // instead of showing an earlier run's values.
            serviceModel.ForEach(m => m.ResetDownloadProgress());
        }

        public void NotifyDownloadProgressChanged(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo)
        {
            List<ServiceModel> serviceModel;
            if (!TryGetServiceModel(deployMessage.ServiceIdentifier, "download progress changed", deployMessage, out serviceModel))
            {
                return;
            }

            // Only progress and the byte counts reach the model; speed and remaining time are not
            // passed on.
            serviceModel.ForEach(m => m.SetDownloadProgress(downloadInfo.Progress, downloadInfo.BytesReceived, downloadInfo.TotalBytesToReceive));
        }

        public void NotifyDownloadCompleted(ServiceDeployMessage deployMessage, DownloadInfo downloadInfo, CompletedState completedState, Exception error)
        {
            List<ServiceModel> serviceModel;
            if (!TryGetServiceModel(deployMessage.ServiceIdentifier, "download completed", deployMessage, out serviceModel))
            {
                return;
            }

            // A successful download moves to Checking after being marked complete. Failed becomes
            // DownloadError and Canceled becomes Error. Any other state leaves the status as it
            // was.
            switch (completedState)
            {
                case CompletedState.Successful:
                    serviceModel.ForEach(m => m.SetDownloadCompleted());
                    UpdateCurrentStatus(serviceModel, ServiceModel.Status.Checking);
                    break;
                case CompletedState.Failed:
                    UpdateCurrentStatus(serviceModel, ServiceModel.Status.DownloadError);
                    break;
                case CompletedState.Canceled:
                    UpdateCurrentStatus(serviceModel, ServiceModel.Status.Error);
                    break;
            }
        }

        public void NotifyInstallStarted(ServiceDeployMessage deployMessage)
        {
            List<ServiceModel> serviceModel;
            if (!TryGetServiceModel(deployMessage.ServiceIdentifier, "install started", deployMessage, out serviceModel))
            {
                return;
            }

            UpdateCurrentStatus(serviceModel, ServiceModel.Status.Install);
        }

        public void NotifyInstallProgressChanged(ServiceDeployMessage deployMessage, int progress)
        {
        }

        public void NotifyInstallCompleted(ServiceDeployMessage deployMessage, DeploymentResult deploymentResult, int exitErrorCode, InstallPackage installPackage)
        {
            List<ServiceModel> serviceModel;
            if (!TryGetServiceModel(deployMessage.ServiceIdentifier, "install completed", deployMessage, out serviceModel))
            {
                return;
            }

            ServiceModel.Status serviceModelStatus;
            // Success and ServiceAlreadyInstalled become Ok, the two restart results become
            // Reboot, and the side-loaded results become Installed. Every other result becomes
            // InstallError.
            switch (deploymentResult)
            {
                case DeploymentResult.Success:
                case DeploymentResult.ServiceAlreadyInstalled:
                    serviceModelStatus = ServiceModel.Status.Ok;
                    break;
                case DeploymentResult.NeedsRestart:
                case DeploymentResult.RestartAndRetry:
                    serviceModelStatus = ServiceModel.Status.Reboot;
                    break;
                case DeploymentResult.SideLoaded:
                case DeploymentResult.AlreadySideLoaded:
                    serviceModelStatus = ServiceModel.Status.Installed;
                    break;
                default:
                    serviceModelStatus = ServiceModel.Status.InstallError;
                    break;
            }

            UpdateCurrentStatus(serviceModel, serviceModelStatus);
        }

        public void NotifyDeployCompleted(ServiceDeployMessage deployMessage, DeploymentResult result, int exitcode)
        {
        }

        /// <summary>
        /// Wrapped in a try so that a model that throws only produces a warning; any model after
        /// the failing one in the list is not updated.
        /// </summary>
        private void UpdateCurrentStatus(List<ServiceModel> serviceModel, ServiceModel.Status serviceModelStatus)
        {
            try
            {
                serviceModel.ForEach(m => m.UpdateCurrentStatus(serviceModelStatus, true));
            }
            catch (Exception e)
            {
                logger.Value.Warn(string.Format("Updating service model state failed. Service: Status: '{0}' Reason: {1}", serviceModelStatus, e));
            }
        }

        private bool TryGetServiceModel(string serviceIdentifier, string method, ServiceDeployMessage deployMessage, out List<ServiceModel> serviceModels)
        {
            // The out list is set to an empty list first, so it is assigned even when the method
            // returns false.
            serviceModels = new List<ServiceModel>();
            try
            {
                if (deployMessage?.ProcessStartContext != null)
                {
                    if (deployMessage.ProcessStartContext.Value == ProcessStartBehavior.StartInUserSession)
                    {
                        ServiceModel serviceModel = null;
                        // A null dictionary makes the comparison false rather than throwing, and a
                        // null entry is rejected too. Either case falls through to the all-users
                        // lookup below.
                        if (serviceModelList.GetServiceModelDictionary(sessionManager.GetActiveSession().UserSid)?.TryGetValue(serviceIdentifier, out serviceModel) == true && serviceModel != null)
                        {
                            serviceModels.Add(serviceModel);
                            return true;
                        }
                    }
                }

                // Otherwise every user's model for this identifier is updated. A dictionary that
                // lacks the key is skipped.
                serviceModels = serviceModelList.GetAllServiceModels().Values.Where(serviceModelDictionary => serviceModelDictionary.ContainsKey(serviceIdentifier)).Select(serviceModelDictionary => serviceModelDictionary[serviceIdentifier]).ToList();
            }
            catch (Exception e)
            {
                // Any failure in the lookup, for example from the session manager or the storage,
                // gives false with the exception message logged.
                logger.Value.Warn($"No service model found. Ui is not updated for {method} of {serviceIdentifier}. Reason: {e.Message}");
                return false;
            }

            // An identifier that no user dictionary contains leaves the list empty, so the
            // notification is dropped with a warning.
            if (serviceModels.Any())
            {
                return true;
            }

            logger.Value.Warn($"No service model found. Ui is not updated for {method} of {serviceIdentifier}.");
            return false;
        }
    }
}
