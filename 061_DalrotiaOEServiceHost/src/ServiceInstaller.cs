/*
 * Runs one service deployment from start to finish. Deploy checks whether the service is already
 * installed and drops prerequisites that need no install. It then starts an asynchronous download
 * of every package item into a per-user temporary directory. Handlers wired in the constructor
 * receive the later download and installer events. They move the shared ServiceInstallTask's model
 * through Downloading, Installing and a final status, raise ServiceDeploymentStateChanged at each
 * step, and send analytics events. A cancel command from the message broker can stop the download
 * while the status is still Downloading. Deploy must run before any handler, since all of them
 * read ServiceInstallTask; the cancel handler is unregistered once a download error, a cancel or
 * an installer result ends the deployment.
 */
using IDeviceInformation = Dalrotia.OE.WinCore.Interface.IDeviceInformation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.FileDownloader;
using WinCoreInterface = Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Service installer used to install a service using a package
    /// </summary>
    public class ServiceInstaller : IServiceInstaller, IMessageHandler
    {
		/// <summary>
		/// The message broker
		/// </summary>
		private readonly IMessageBroker messageBroker;

        /// <summary>
        /// The current downloader instance
        /// </summary>
        private readonly IMultiFileDownloader currentDownloader;

        /// <summary>
        /// The current installer instance
        /// </summary>
        private readonly IBatchInstaller currentInstaller;

		/// <summary>
		/// The desktop applications
		/// </summary>
		private readonly IDesktopApplications desktopApplications;
        
		/// <summary>
		/// The session manager
		/// </summary>
		private readonly ISessionManager sessionManager;

        /// <summary>
        /// Used to provide the device informations
        /// </summary>
        private readonly IDeviceInformation deviceInformation;
        
        /// <summary>
        /// Class to create a secure directory
        /// </summary>
        private readonly ISecureDirectoryCreator secureDirectoryCreator;

		/// <summary>
		/// The logger
		/// </summary>
		private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceInstaller"/> class.
		/// </summary>
		/// <param name="messageBroker">The message broker.</param>
		/// <param name="multiFileDownloader">The multi file downloader.</param>
		/// <param name="batchInstaller">The batch installer.</param>
		/// <param name="desktopApplications">The desktop applications.</param>
		/// <param name="sessionManager">The session manager.</param>
		/// <param name="deviceInformation">The device information.</param>
		/// <param name="secureDirectoryCreator">The secure directory creator.</param>
		internal ServiceInstaller(IMessageBroker messageBroker, IMultiFileDownloader multiFileDownloader, IBatchInstaller batchInstaller,
			IDesktopApplications desktopApplications, ISessionManager sessionManager, IDeviceInformation deviceInformation, ISecureDirectoryCreator secureDirectoryCreator)
        {
			// The broker both delivers the cancel command to HandleMessage and carries error
			// responses back to the active session.
			this.messageBroker = messageBroker;

            currentDownloader = multiFileDownloader;
            // Downloader events are hooked once for the lifetime of the instance, so every later
            // Deploy reuses these handlers, and they read whatever task Deploy stored last.
            currentDownloader.DownloadsCompleted += OnDownloadsCompleted;
            currentDownloader.DownloadsProgressChanged += OnDownloadsProgressChanged;

            currentInstaller = batchInstaller;
            // Installation completion decides the final status, the analytics end event and when
            // the cancel handler is unregistered.
            currentInstaller.InstallationFinished += OnInstallationFinished;
            // Installer progress is forwarded as a state change that is not finished, using the
            // same progress argument that download progress uses.
            currentInstaller.InstallationProgressChanged += delegate(object sender, InstallationProgressEventArgs overallProgress)
                {
                    InvokeServiceDeploymentStateChanged(false, overallProgress.CurrentInstallationProgressValue);
                };

			this.desktopApplications = desktopApplications;
            this.sessionManager = sessionManager;
            this.deviceInformation = deviceInformation;
            this.secureDirectoryCreator = secureDirectoryCreator;

            // The cancel descriptor is registered with the serializer so that HandleMessage can
            // deserialize the raw cancel command into a Message<CancelDownloadMessage>.
            MessageSerializer.RegisterMessage(ServiceInstallerMessages.CancelDownloadDescriptor);
            MessageSerializer.RegisterMessages(ServicesInfoMessages.MessageDescriptors);

            // subscribe to messages
            messageBroker.RegisterMessageHandler(this, "INSTALLSERVICE.CANCELDOWNLOAD", null);
        }


        /// <summary>
        /// Occurs when [service deployment state changed].
        /// </summary>
        public event EventHandler<ServiceDeploymentStateChangeEventArgs> ServiceDeploymentStateChanged;

        /// <summary>
        /// The service install task the instance was created for.
        /// </summary>
        private Dictionary<Guid, IPackageItem> downloadIds;

        /// <summary>
        /// Holds the task of the current deployment. Deploy sets it, and every handler, tracking
        /// method and state event reads its service model, so nothing here works before Deploy. A
        /// second Deploy replaces the task for all later events.
        /// </summary>
        private ServiceInstallTask ServiceInstallTask
        {
            get;
            set;
        }

        /// <summary>
        /// Deploys the specified service install task.
        /// </summary>
        /// <param name="serviceInstallTask">The service install task.</param>
        public void Deploy(ServiceInstallTask serviceInstallTask)
        {
            // Stored first because the tracking call and every later step read the task through
            // this property.
            ServiceInstallTask = serviceInstallTask;
            TrackDeployStarted();

            var existingService = IsServiceAlreadyInstalled(ServiceInstallTask.ServiceModel.ServiceIdentifier, ServiceInstallTask.UserSid);
			// An installed service is skipped unless ForceDeployment is set. The skip path marks
			// the model AlreadyInstalled and raises a finished event with ServiceAlreadyInstalled.
			// It sends the error response whatever the deploy source, and it returns before any
			// download starts.
			if (!serviceInstallTask.ForceDeployment && existingService)
            {
                // Expects at least one package item, since First throws on an empty list; only
                // that first item's URI appears in the skip log.
                SkipInstallation(serviceInstallTask.Package.First(), DeploymentResult.ServiceAlreadyInstalled);
                SendDeploymentErrorResponse(DeploymentResult.ServiceAlreadyInstalled);

                return;
            }

            // Remove all prerequisites which should not be installed
            serviceInstallTask.Package.Where(packageItem => packageItem.IsPrerequisite && !ShouldPrerequisiteBeInstalled(packageItem.PrerequisiteData)).ToList().ForEach(p => serviceInstallTask.Package.Remove(p));

            // The download uses only the filtered Package list. The filter above builds its
            // removal list with ToList first, because removing from a List while a query still
            // enumerates it throws. The filter changes the task's own list, which the later
            // download, install and cache steps all read.
            StartDownload();
        }

        private bool ShouldPrerequisiteBeInstalled(PrerequisiteData prerequisiteData)
        {
            // Only prerequisites whose value is application data go to the IPrerequisiteChecker
            // export from the DI container. Any other kind returns false, so Deploy removes it
            // from the package and it is never downloaded or installed.
            var applicationValue = prerequisiteData.Value as ApplicationPrerequisiteValueData;
            if (applicationValue != null)
            {
                return DiContainer.CompositionContainer.GetExportedValue<IPrerequisiteChecker>().ShouldBeInstalled(prerequisiteData);
            }

            return false;
        }
        private bool IsServiceAlreadyInstalled(string serviceId, string userSid)
        {
			// The lookup uses both the service identifier and the task's user SID.
			return desktopApplications.IsApplicationInstalled(serviceId, userSid);
        }

        private void SkipInstallation(IPackageItem package, DeploymentResult deploymentResult)
        {
            // The skip is tracked as a deploy end event of type Skip with the reason's
            // description; it pairs with the start event already sent by Deploy.
            TrackDeploySkipped(deploymentResult);

            logger.Value.Debug("Installation of {0} is being skipped (Package: {1}).",
                ServiceInstallTask.ServiceModel.ServiceIdentifier, package.DownloadUri);

            // The status is set before the event because the event args read CurrentStatus. The
            // event is flagged as finished successfully, yet it carries the skip result.
            ServiceInstallTask.ServiceModel.UpdateCurrentStatus(WinCoreInterface.ServiceModel.Status.AlreadyInstalled);
            InvokeServiceDeploymentStateChanged(true, deploymentResult: deploymentResult);
        }

        private void StartDownload()
        {
            try
            {
                logger.Value.Debug("Start downloading of " + ServiceInstallTask.ServiceModel.ServiceIdentifier);

                // The status must be Downloading before the download starts, because
                // CancelDownload acts only while the model is in this status.
                ServiceInstallTask.ServiceModel.UpdateCurrentStatus(WinCoreInterface.ServiceModel.Status.Downloading);
                InvokeServiceDeploymentStateChanged(false);

                // Progress is reset before the download, so the values that
                // OnDownloadsProgressChanged stores apply to this download only.
                ServiceInstallTask.ServiceModel.ResetDownloadProgress();

                TrackDownloadStarted();

                // Each call creates a fresh directory for the task's user, named "deployment"
                // followed by a new hyphenated GUID, and every package item of this deployment
                // uses it as its download path.
                var temporaryDirectory = CreateSecureTempDirectory();
				// DownloadAsync returns at once; completion continues in OnDownloadsCompleted.
				// Each package is downloaded under its own id; OnDownloadsSucceeded sets its installer path from that id's file.
				downloadIds = ServiceInstallTask.Package.ToDictionary(p => Guid.NewGuid());
				// The task's progress update interval is passed on as the rate for progress
				// events. Any exception thrown while this setup runs lands in the catch below and
				// is reported as a download error with zero statistics.
				currentDownloader.DownloadAsync(downloadIds.Select(d => new Deploy.DownloadPackage { InstallId = d.Key, ServiceIdentifier = d.Value.RelatedServiceIdentifier, DownloadUri = d.Value.DownloadUri, DownloadPath = temporaryDirectory }).ToList(), ServiceInstallTask.DownloadProgressUpdateInterval);
            }
            catch (Exception error)
            {
                OnDownloadError(error);
            }
        }

        private string CreateSecureTempDirectory()
        {
			return secureDirectoryCreator.CreateForUser(ServiceInstallTask.UserSid, "deployment" + Guid.NewGuid()).FullName;
        }

        /// <summary>
        /// Called when the download progress changed.
        /// </summary>
        /// <param name="args">The <see cref="MultiDownloadFileProgressChangedArgs"/> instance containing the event data.</param>
        private void OnDownloadsProgressChanged(object sender, MultiDownloadFileProgressChangedArgs args)
        {
            // The model keeps the batch-wide percentage and byte counts, so its state matches what
            // the event below reports.
            ServiceInstallTask.ServiceModel.SetDownloadProgress(
                args.ProgressPercentage,
                args.BytesReceived,
                args.TotalBytesToReceive);

            // Create DownloadInfo object
            var newDownloadInfo = new DownloadInfo
            {
                Progress = args.ProgressPercentage,
                BytesReceived = args.BytesReceived,
                TotalBytesToReceive = args.TotalBytesToReceive,
                SecondsRemaining = (args.RemainingTime == null) ? null as double? : args.RemainingTime.Value.TotalSeconds,
                DownloadSpeed = args.Speed
            };

            // Progress events are never flagged as finished. The percentage goes both into
            // DownloadInfo and into the progress argument, and SecondsRemaining stays null when
            // the downloader gives no time estimate.
            InvokeServiceDeploymentStateChanged(false, downloadInfo: newDownloadInfo, progress: args.ProgressPercentage);
        }
		
        /// <summary>
        /// Called when [all downloads completed].
        /// </summary>
        /// <param name="args">The <see cref="MultiDownloadFileCompletedArgs"/> instance containing the event data.</param>
        private void OnDownloadsCompleted(object sender, MultiDownloadFileCompletedArgs args)
        {
            // The tests run in order: all succeeded, then any error, then any cancel. A batch with
            // one error and one cancel is therefore handled as an error. An empty result set
            // passes the All test and takes the success path.
            var downloadResults = args.Downloads.Values;

            // If all downloads are completed successfully
            if (downloadResults.All(d => d.State == CompletedState.Success))
            {
                OnDownloadsSucceeded(args);
            }
            // If at least one download has an error
            else if (downloadResults.Any(d => d.State == CompletedState.Error))
            {
                OnDownloadError(args);
            }
            // If at least one download was canceled
            else if (downloadResults.Any(d => d.State == CompletedState.Canceled))
            {
                OnDownloadCanceled(args);
            }
        }

        private void OnDownloadsSucceeded(MultiDownloadFileCompletedArgs args)
        {
            // Download completion is raised as its own event before the status switches to
            // Installing and a second event is raised, so listeners see both steps.
            ServiceInstallTask.ServiceModel.SetDownloadCompleted();
            InvokeServiceDeploymentStateChanged(false);

			// Success tracking uses the batch totals from the completion args; the total progress
			// is truncated to int.
			TrackDownloadFinished(MixPanelEndActionEventType.Success,
                args.TotalDownloadSpeedInKiloBytes, (int)args.TotalProgress, 
                args.TotalBytesReceived, args.TotalBytes);

            ServiceInstallTask.ServiceModel.UpdateCurrentStatus(WinCoreInterface.ServiceModel.Status.Installing);
            InvokeServiceDeploymentStateChanged(false);

            TrackInstallationStarted();

            // Each result key is one of the ids created in StartDownload, which maps it back to
            // its package item and records the downloaded file as that item's installer path.
            // Results must use those same ids, because the indexer throws on an unknown key.
            foreach (var download in args.Downloads)
            {
                downloadIds[download.Key].InstallerPath = download.Value.FileName;
            }

            // Install receives the same Package list, whose items now carry installer paths; its
            // result comes back through OnInstallationFinished.
            currentInstaller.Install(ServiceInstallTask.Package);
        }

        private void OnDownloadError(int downloadSpeedInKiloBytes, int totalProgress, int totalBytesReceived, int totalBytes, Exception downloadError)
        {
            // Every download failure ends here, whether it comes from the completion args or from
            // an exception during setup.
            ServiceInstallTask.ServiceModel.UpdateCurrentStatus(WinCoreInterface.ServiceModel.Status.DownloadError);

            ReportDownloadError(downloadSpeedInKiloBytes, totalProgress, totalBytesReceived, totalBytes, downloadError);

            // A WebException with an HTTP response yields its status, for example 404; anything
            // else yields -1. That code goes into the state event and becomes the exit code
            // tracked for the deploy end.
            int errorCode = GetErrorCodeFromWebException(downloadError as WebException);

            InvokeServiceDeploymentStateChanged(false, errorCode: errorCode);

            OnDeploymentFinished(DeploymentResult.DownloadError, exitCode: errorCode);
        }

        private void OnDownloadError(MultiDownloadFileCompletedArgs args)
        {
            // Only the exception of the first failed result is reported. If its Error is null,
            // logging skips it, and tracking records -1 with an empty message.
            var exception = args.Downloads.Values.FirstOrDefault(d => d.State == CompletedState.Error)?.Error;

            OnDownloadError(args.TotalDownloadSpeedInKiloBytes, (int)args.TotalProgress, args.TotalBytesReceived, args.TotalBytes, exception);
        }

        private void OnDownloadError(Exception exception)
        {
            // Used when StartDownload throws before any transfer, so speed, progress and byte
            // counts are all reported as zero.
            OnDownloadError(0, 0, 0, 0, exception);
        }

        private void OnDownloadCanceled(MultiDownloadFileCompletedArgs args)
        {
            // A cancel is tracked with its progress and closes the deployment as CancelledByUser
            // with exit code 0. Unlike the error path, it sets no status and raises no state event
            // here.
            ReportDownloadCancel(
                args.TotalDownloadSpeedInKiloBytes, (int)args.TotalProgress, 
                args.TotalBytesReceived, args.TotalBytes);

            OnDeploymentFinished(DeploymentResult.CancelledByUser, exitCode: 0);
        }

        private void OnDeploymentFinished(DeploymentResult result, int exitCode)
        {
            // Download errors, download cancels and finished installations all end here; the skip
            // path in Deploy does not.
            TrackDeployFinished(result, exitCode);

            // The cancel command is no longer handled once the deployment is over.
            messageBroker.UnregisterMessageHandler(this, "INSTALLSERVICE.CANCELDOWNLOAD");
        }

        private void ReportDownloadError(int downloadSpeedInKiloBytes, int downloadProgress, int totalBytesReceived, int totalBytes, Exception error)
        {
            TrackDownloadFinished(MixPanelEndActionEventType.Error, downloadSpeedInKiloBytes,
                downloadProgress, totalBytesReceived, totalBytes, error);

            LogDownloadFailed(error);

            // Only deployments from the backend get an error response. A download failure is
            // always reported to it as ConnectivityIssue, whatever the exception was.
            if (ServiceInstallTask.DeploySource == DeploySource.Backend)
            {
                SendDeploymentErrorResponse(DeploymentResult.ConnectivityIssue);
            }
        }

        private void ReportDownloadCancel(int downloadSpeedInKiloBytes, int downloadProgress, int totalBytesReceived, int totalBytes)
        {
            TrackDownloadFinished(MixPanelEndActionEventType.Cancel,
                downloadSpeedInKiloBytes, downloadProgress, totalBytesReceived, totalBytes);
        }

        private void LogDownloadFailed(Exception error)
        {
            if (error != null)
            {
                // Logs the outer message and, if present, one level of inner exception; a null
                // error logs nothing.
                logger.Value.Warn("Service download failed: " + error.Message);
                if (error.InnerException != null)
                {
                    logger.Value.Warn("Service download failed inner exception: " + error.InnerException.Message);
                }
            }
        }

        private void OnInstallationFinished(object sender, InstallationFinishedEventArgs args)
        {
            // Tracking comes first, then the status derived from the result, so the events that
            // the two branches raise carry the final status.
            TrackInstallationFinished(args);

            ServiceInstallTask.ServiceModel.UpdateCurrentStatus(
                GetAfterInstallServiceStatus(args.Result));

            if (args.InstallationSucceeded)
            {
                ServiceInstallationCompletedSuccessfully(args);
            }
            else
            {
                ServiceInstallationNotCompleted(args);
            }

            // The installer's result and exit code close the deployment for tracking, whichever
            // branch ran.
            OnDeploymentFinished(args.Result, args.ExitErrorCode);
        }

        private static WinCoreInterface.ServiceModel.Status GetAfterInstallServiceStatus(DeploymentResult result)
        {
            // Both restart results count as a required restart, any other failure as a failed installation.
            if (result == DeploymentResult.NeedsRestart || result == DeploymentResult.RestartAndRetry)
                return WinCoreInterface.ServiceModel.Status.RestartRequired;

            // For example, SetupFailed becomes InstallationFailed, and only Success becomes
            // Installed.
            return result != DeploymentResult.Success ? WinCoreInterface.ServiceModel.Status.InstallationFailed : WinCoreInterface.ServiceModel.Status.Installed;
        }

        private int GetErrorCodeFromWebException(WebException webException)
        {
            // Returns the numeric HTTP status, for example 503 for ServiceUnavailable. A null
            // argument yields -1, and a null is what any non-WebException becomes through the
            // callers' as-cast. A WebException without an HTTP response also yields -1.
            if (webException == null) return -1;

            var webResponse = webException.Response as HttpWebResponse;
            return (webResponse != null) ? ((int)webResponse.StatusCode) : -1;
        }

        private void ServiceInstallationNotCompleted(InstallationFinishedEventArgs args)
        {
            // The failure's DeploymentResult is sent as the integer error code of a state event
            // that is not flagged finished.
            InvokeServiceDeploymentStateChanged(false, errorCode: (int)args.Result);

            if (args.Result == DeploymentResult.AuthenticodeSignatureCheckFailed)
            {
                // After a failed signature check, the download cache entry is invalidated for
                // every package URI.
                ServiceInstallTask.Package.ForEach(p => DownloadCache.Instance.Invalidate(p.DownloadUri));
            }

            logger.Value.Warn("Installation of {0} failed: {1} (exit code {2})!",
                ServiceInstallTask.ServiceModel.ServiceIdentifier, args.Result, args.ExitErrorCode);

            // Deployments from the backend also receive the installer result as an error response.
            if (ServiceInstallTask.DeploySource == DeploySource.Backend)
            {
                SendDeploymentErrorResponse(args.Result);
            }
        }

        private void ServiceInstallationCompletedSuccessfully(InstallationFinishedEventArgs args)
        {
            logger.Value.Debug(
                "Installation of {0} succeeded (Exit code {1})!",
                ServiceInstallTask.ServiceModel.ServiceIdentifier,
                args.ExitErrorCode);

            // After success the cache entry is invalidated for every package URI, just as after a
            // failed signature check.
            ServiceInstallTask.Package.ForEach(p => DownloadCache.Instance.Invalidate(p.DownloadUri));

            // Apart from the skip path, this is the only state event flagged as finished
            // successfully.
            InvokeServiceDeploymentStateChanged(true);
        }

        private void InvokeServiceDeploymentStateChanged(bool deploymentFinishedSuccessfully, int? progress = null, int? errorCode = null, DeploymentResult deploymentResult = DeploymentResult.Success, WinCoreInterface.Acp.ResourceTypes.DownloadInfo downloadInfo = null)
        {
            // Each event reads the model's current status, so callers set the status first and
            // raise the event after. Progress, error code and download info stay null unless
            // passed, and the result defaults to Success.
            ServiceDeploymentStateChanged.SafeInvoke(this,
                new ServiceDeploymentStateChangeEventArgs(
                    ServiceInstallTask.ServiceModel.CurrentStatus,
                    ServiceInstallTask.ServiceModel.ServiceIdentifier,
                    ServiceInstallTask.ProductAcronym,
                    deploymentFinishedSuccessfully,
                    downloadInfo,
                    progress,
                    errorCode,
                    deploymentResult));
        }

        private void SendDeploymentErrorResponse(DeploymentResult result)
        {
            // The error code is the enum's integer formatted as decimal, so a value of 7 becomes
            // "7". The device id comes from the device information service, and the app id comes
            // from the product acronym.
            var deploymentResult = new ServiceDeploymentErrorMessage
            {
                UniqueServiceId = ServiceInstallTask.UniqueServiceId,
                Service = ServiceInstallTask.ServiceModel.ServiceIdentifier,
                ErrorCode = ((int) result).ToString("d"),
                BundleId = ServiceInstallTask.BundleId,
                DeviceId = deviceInformation.DeviceId,
                AppId = ServiceInstallTask.ProductAcronym
            };

            // The response is created against the task's DeployMessageId under the
            // SVC.DEPLOY.ERROR command and is dispatched asynchronously to the active session.
            var requestServiceDeploymentStateReponse =
                Message.CreateResponse(ServiceInstallTask.DeployMessageId, "SVC.DEPLOY.ERROR",
                    deploymentResult);

            messageBroker.DispatchResponseAsync(requestServiceDeploymentStateReponse, sessionManager.GetActiveSession());
        }

        #region IMessageHandler Members

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
			// Only the cancel command is handled; any other command is ignored.
			switch (command)
			{
				case "INSTALLSERVICE.CANCELDOWNLOAD":
					// The as-cast yields null if deserialization produces some other type, and
					// CancelDownload then does nothing.
					var cancelDownloadMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<CancelDownloadMessage>;
					CancelDownload(cancelDownloadMessage);
					break;
			}
        }

        #endregion

        /// <summary>
        /// Cancels the download.
        /// </summary>
        /// <param name="cancelDownloadMessage">The cancel download message.</param>
        private void CancelDownload(Message<CancelDownloadMessage> cancelDownloadMessage)
        {
            // A cancel is acted on only when a task exists, the message names this task's service
            // and the model is still Downloading. A late cancel, sent after the status moved on,
            // is ignored.
            if (cancelDownloadMessage != null &&
                ServiceInstallTask != null &&
                cancelDownloadMessage.Parameters.Service == ServiceInstallTask.ServiceModel.ServiceIdentifier &&
                ServiceInstallTask.ServiceModel.CurrentStatus == WinCoreInterface.ServiceModel.Status.Downloading)
            {
                logger.Value.Info("Cancel download of {0}", ServiceInstallTask.ServiceModel.ServiceIdentifier);
                // The status changes to DownloadCanceled before Cancel is called, so a repeated
                // cancel message fails the Downloading check.
                ServiceInstallTask.ServiceModel.UpdateCurrentStatus(WinCoreInterface.ServiceModel.Status.DownloadCanceled);
                currentDownloader.Cancel();
                InvokeServiceDeploymentStateChanged(false);

				// The handler is removed here as well as in OnDeploymentFinished.
				messageBroker.UnregisterMessageHandler(this, "INSTALLSERVICE.CANCELDOWNLOAD");
            }
        }

        private void TrackDeployStarted()
        {
            var trackingInformation = new Dictionary<string, object>
            {
                {"App", ServiceInstallTask.ServiceModel.ServiceIdentifier}
            };
            // Tracking calls return a task that is never awaited here, so sending analytics does
            // not hold up the deployment steps.
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Deploy Start", trackingInformation);
        }

        private void TrackDeploySkipped(DeploymentResult reason)
        {
            var trackingInformation = new Dictionary<string, object>
            {
                {"App", ServiceInstallTask.ServiceModel.ServiceIdentifier},
				{"Type", MixPanelEndActionEventType.Skip.ToString()},
                {"Error Reason", EnumUtils<DeploymentResult>.GetDescription(reason)}
            };
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Deploy End", trackingInformation);
        }

        private void TrackDeployFinished(DeploymentResult result, int exitcode)
        {
            var trackingInformation = new Dictionary<string, object>
            {
                {"App", ServiceInstallTask.ServiceModel.ServiceIdentifier}
            };

            // The error reason is added only when the result maps to Error. The exit code is added
            // only for SetupFailed with a nonzero code, so the HTTP code or -1 that download
            // errors pass in is not recorded here.
            var mixPanelEndActionEventType = GetMixPanelEventTypeFromDeploymentResult(result);
            trackingInformation.Add("Type", mixPanelEndActionEventType.ToString());
            if (mixPanelEndActionEventType == MixPanelEndActionEventType.Error)
            {
                // Add error specific key-value pairs
                trackingInformation.Add("Error Reason", EnumUtils<DeploymentResult>.GetDescription(result));

                if (result == DeploymentResult.SetupFailed && exitcode != 0)
                {
                    trackingInformation.Add("Error Code", exitcode.ToString());
                }
            }
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Deploy End", trackingInformation);
        }

        private void TrackDownloadStarted()
        {
            var trackingInformation = new Dictionary<string, object>
            {
                {"App", ServiceInstallTask.ServiceModel.ServiceIdentifier}
            };

            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Download Start", trackingInformation);
        }

 
        private void TrackDownloadFinished(MixPanelEndActionEventType actionEventType, int downloadSpeedInKiloBytes, int downloadProgress,
          int totalBytesReceived, int totalBytes, Exception error = null)
        {
            Dictionary<string, object> additionalTrackingInformation = 
                CreateDownloadEndAdditionalTrackingInformation(ServiceInstallTask.ServiceModel.ServiceIdentifier, actionEventType, downloadSpeedInKiloBytes, downloadProgress, 
                totalBytesReceived, totalBytes, error);

            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Download End", additionalTrackingInformation);
        }

        private Dictionary<string, object> CreateDownloadEndAdditionalTrackingInformation(string serviceId, MixPanelEndActionEventType actionEventType, int downloadSpeedInKiloBytes, int downloadProgress,
           int totalBytesReceived, int totalBytes, Exception error = null)
        {
            Dictionary<string, object> additionalTrackingInformation =
                new Dictionary<string, object>
                {
                    {"App", serviceId},
                    {"Type", actionEventType.ToString()},
                    {"Download Speed", downloadSpeedInKiloBytes.ToString()},
                    {"Total Bytes Received", totalBytesReceived.ToString()},
                    {"Total Bytes", totalBytes.ToString()}
                };

            // Progress is included only for error and cancel ends, and error details only for
            // errors; speed and byte counts are always included as strings.
            if (actionEventType == MixPanelEndActionEventType.Error 
                || actionEventType == MixPanelEndActionEventType.Cancel)
            {
                additionalTrackingInformation.Add("Download Progress", downloadProgress.ToString());
            }

            if (actionEventType == MixPanelEndActionEventType.Error)
            {
                AddDownloadErrorTrackingInformation(additionalTrackingInformation, error);
            }

            return additionalTrackingInformation;
        }

        private void AddDownloadErrorTrackingInformation(Dictionary<string, object> additionalTrackingInformation, Exception error)
        {
            var errorCode = GetErrorCodeFromWebException(error as WebException);

            // Each tracked download error resolves a public host name and records whether name
            // resolution succeeded.
            var dnsResolver = new DnsResolver();
            bool googleReachable = dnsResolver.CanBeResolved("google.com");
            additionalTrackingInformation.Add("Google Reachable", googleReachable.ToString());
            
            additionalTrackingInformation.Add("Error Code", errorCode.ToString());
            // Message text is added only when no HTTP status was available. An HTTP 404 records
            // just "404", while a timeout with no response records "-1" plus the type and message.
            if (errorCode == -1)
            {
                additionalTrackingInformation.Add("Error Message", GetErrorMessage(error));
            }
        }

        private string GetErrorMessage(Exception error)
        {
            if (error == null)
            {
                return string.Empty;
            }

            // The format is type, colon, message, plus one inner exception level, for example
            // "System.Net.WebException: The operation has timed out".
            var errorMessage = error.GetType() + ": " + error.Message;
            if (error.InnerException != null)
            {
                errorMessage += " InnerException: " + error.InnerException.GetType() + ": " + error.InnerException.Message;
            }
            return errorMessage;
        }

        private void TrackInstallationStarted()
        {
            var trackingInformation = new Dictionary<string, object>
            {
                {"App", ServiceInstallTask.ServiceModel.ServiceIdentifier},
                {"License", ServiceInstallTask.Package.Any(p => !string.IsNullOrEmpty(p.LicenseKey))}
            };

            // License is true when any package item carries a non-empty license key.
            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Install Start",trackingInformation);
        }

        private void TrackInstallationFinished(InstallationFinishedEventArgs args)
        {
            var trackingInformation = new Dictionary<string, object>
            {
                {"App", ServiceInstallTask.ServiceModel.ServiceIdentifier}
            };

            var mixPanelEndActionEventType = GetMixPanelEventTypeFromDeploymentResult(args.Result);
            trackingInformation.Add("Type", mixPanelEndActionEventType.ToString());
            if (mixPanelEndActionEventType == MixPanelEndActionEventType.Error)
            {
                // Add error specific key-value pairs
                trackingInformation.Add("Error Reason", EnumUtils<DeploymentResult>.GetDescription(args.Result));

                if (args.Result == DeploymentResult.SetupFailed && args.ExitErrorCode != 0)
                {
                    trackingInformation.Add("Error Code", args.ExitErrorCode.ToString());
                }

                // Installer details come from the package that the installer reports. Only the
                // file name of its path is recorded, such as setup.exe, along with whether the
                // package is a prerequisite.
                if (args.Package != null)
                {
                    if (!string.IsNullOrEmpty(args.Package.InstallerPath))
                    {
                        trackingInformation.Add("Installer File Name", Path.GetFileName(args.Package.InstallerPath));
                    }
                    trackingInformation.Add("Prerequisite", args.Package.IsPrerequisite);
                }
             }

            OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher App Install End", trackingInformation);
        }

        private MixPanelEndActionEventType GetMixPanelEventTypeFromDeploymentResult(DeploymentResult deploymentResult)
        {
            // The analytics end type is whatever the MixPanelDeploymentResultAttribute on the
            // result's enum member declares, so each DeploymentResult passed here is expected to
            // carry that attribute.
            MixPanelDeploymentResultAttribute mixPanelResult = deploymentResult.GetAttributeOfType<MixPanelDeploymentResultAttribute>();
            return mixPanelResult.EndActionEventType;
        }
    }
}
