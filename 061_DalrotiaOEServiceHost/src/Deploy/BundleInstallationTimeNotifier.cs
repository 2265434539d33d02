/*
 * Measures how long one bundle installation takes and sends the result as a Mixpanel event. The
 * first successful deploy request whose source is "bundle" starts the measurement. It records the
 * request time and fills ServicesToBeDeployed with one timing record per listed service that the
 * storage knows for the active user's SID. The deploy pipeline's notifier callbacks then stamp
 * start and finish times on those records and ignore services that are not tracked. After each
 * successful deploy completion, the event is sent if every tracked record has both deploy
 * timestamps.
 */
using Dalrotia.OE.WinCore.Extensions;
using IEventTracker = Dalrotia.Mixpanel.IEventTracker;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Dalrotia.Mixpanel;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.ServiceHost.Deploy
{
    [Export(typeof(IServiceDeployNotifier))]
    public class BundleInstallationTimeNotifier : IServiceDeployNotifier
    {
        private readonly IDeployRequestSender deployRequestSender;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly ISessionManager sessionManager;
        private readonly IEventTracker eventTracker;
        /// <summary>
        /// Created on first use, so the logger is only resolved when the first debug line is
        /// written.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Set when the bundle request succeeds and reported as "Bundle ID".
        /// </summary>
        private string bundleId;
        /// <summary>
        /// Start point of the total installation time in SendMixpanelEvent, measured in UTC.
        /// </summary>
        private DateTime deployRequestSendingDateTime;

        /// <summary>
        /// Keyed by service identifier; every access that reads or stamps an entry locks on this
        /// dictionary.
        /// </summary>
        internal Dictionary<string, DeploymentDurationDetails> ServicesToBeDeployed { get; set; } =
            new Dictionary<string, DeploymentDurationDetails>();

        /// <summary>
        /// MEF constructor; it passes the shared Mixpanel tracker instance to the full constructor.
        /// </summary>
        [ImportingConstructor]
        public BundleInstallationTimeNotifier(
            IDeployRequestSender deployRequestSender,
            IServiceModelListStorage serviceModelListStorage,
            ISessionManager sessionManager) :
            this(
                deployRequestSender,
                serviceModelListStorage,
                sessionManager,
                OeMixpanelEventTracker.Instance)
        {
        }

        /// <summary>
        /// Takes the tracker explicitly and subscribes to deploy-request success, which is what
        /// starts a measurement.
        /// </summary>
        public BundleInstallationTimeNotifier(
            IDeployRequestSender deployRequestSender,
            IServiceModelListStorage serviceModelListStorage,
            ISessionManager sessionManager,
            IEventTracker eventTracker)
        {
            this.deployRequestSender = deployRequestSender;
            this.serviceModelListStorage = serviceModelListStorage;
            this.sessionManager = sessionManager;
            this.eventTracker = eventTracker;

            this.deployRequestSender.OnDeploySuccess += this.OnDeployRequestSuccess;
        }

        private void OnDeployRequestSuccess(object sender, DeployRequestSuccessEventArgs e)
        {
            // A null payload yields null, which is not "bundle", so only bundle-sourced requests
            // continue.
            if (e.ServiceDeployRequestSuccessPayload?.DeploySource != "bundle")
            {
                return;
            }

            this.logger.Value.Debug(
                $"Installation time check for bundle: {e.BundleId}. " +
                $"Included apps: {e.ServiceDeployRequestSuccessPayload.Services.ToCsv()}");

            // Unsubscribing after the first bundle request means only one bundle is measured per
            // instance; later bundle requests are not seen.
            this.deployRequestSender.OnDeploySuccess -= this.OnDeployRequestSuccess;

            // Clearing the dictionary drops timing records left from before this request.
            this.ServicesToBeDeployed.Clear();
            this.bundleId = e.BundleId;
            this.deployRequestSendingDateTime = DateTime.UtcNow;
            // Services are looked up for the active session's user SID, so apps without a model
            // for that user are not timed.
            var usersid = this.sessionManager.GetActiveSession().UserSid;

            lock (this.ServicesToBeDeployed)
            {
                foreach (var serviceIdentifier in e.ServiceDeployRequestSuccessPayload.Services)
                {
                    // A service listed twice in the payload gets only one record.
                    if (this.ServicesToBeDeployed.ContainsKey(serviceIdentifier))
                    {
                        continue;
                    }

                    if (this.serviceModelListStorage.GetServiceModel(usersid, serviceIdentifier) == null)
                    {
                        continue;
                    }

                    this.ServicesToBeDeployed.Add(serviceIdentifier, new DeploymentDurationDetails());
                }
            }
        }

        /// <summary>
        /// Deploy start stamp; DeployDuration stays null until both this and the finish stamp
        /// exist.
        /// </summary>
        public void NotifyDeployStarted(ServiceDeployMessage deployMessage)
        {
            lock (this.ServicesToBeDeployed)
            {
                if (!this.ServicesToBeDeployed.ContainsKey(deployMessage.ServiceIdentifier))
                {
                    return;
                }

                this.ServicesToBeDeployed[deployMessage.ServiceIdentifier].DeployStartedDateTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Only Success and SideLoaded stamp a finish time. Any other result leaves DeployDuration
        /// null for that service, so AllServicesAreDeployed stays false and no event is sent for
        /// the bundle.
        /// </summary>
        public void NotifyDeployCompleted(ServiceDeployMessage deployMessage, DeploymentResult result, int exitcode)
        {
            switch (result)
            {
                case DeploymentResult.Success:
                case DeploymentResult.SideLoaded:
                    lock (this.ServicesToBeDeployed)
                    {
                        if (!this.ServicesToBeDeployed.ContainsKey(deployMessage.ServiceIdentifier))
                        {
                            // This break leaves the switch, so an untracked service also skips the
                            // all-deployed check.
                            break;
                        }

                        this.ServicesToBeDeployed[deployMessage.ServiceIdentifier].DeployFinishedDateTime =
                            DateTime.UtcNow;
                    }

                    // This check runs after each tracked completion. With apps A and B, A
                    // finishing gives false because B's DeployDuration is null; B finishing gives
                    // true and the event is sent.
                    if (this.AllServicesAreDeployed())
                    {
                        this.SendMixpanelEvent();
                    }

                    break;
            }
        }

        public void NotifyDeploySkipped(ServiceDeployMessage deployMessage, DeploymentResult reason)
        {
        }

        public void NotifyDeployCanceled(string serviceIdentifier)
        {
        }

        /// <summary>
        /// Download start stamp; together with the finish stamp it gives the per-app "Download
        /// Time".
        /// </summary>
        public void NotifyDownloadStarted(ServiceDeployMessage deployMessage, TimeSpan downloadProgressUpdateInterval)
        {
            lock (this.ServicesToBeDeployed)
            {
                if (!this.ServicesToBeDeployed.ContainsKey(deployMessage.ServiceIdentifier))
                {
                    return;
                }

                this.ServicesToBeDeployed[deployMessage.ServiceIdentifier].DownloadStartedDateTime = DateTime.UtcNow;
            }
        }

        public void NotifyDownloadProgressChanged(
            ServiceDeployMessage deployMessage,
            DownloadInfo downloadInfo)
        {
        }

        /// <summary>
        /// The finish time is stamped whatever completedState or error reports.
        /// </summary>
        public void NotifyDownloadCompleted(
            ServiceDeployMessage deployMessage,
            DownloadInfo downloadInfo,
            FileDownloader.CompletedState completedState,
            Exception error)
        {
            lock (this.ServicesToBeDeployed)
            {
                if (!this.ServicesToBeDeployed.ContainsKey(deployMessage.ServiceIdentifier))
                {
                    return;
                }

                this.ServicesToBeDeployed[deployMessage.ServiceIdentifier].DownloadFinishedDateTime = DateTime.UtcNow;
            }
        }

        public void NotifyInstallStarted(ServiceDeployMessage deployMessage)
        {
            lock (this.ServicesToBeDeployed)
            {
                if (!this.ServicesToBeDeployed.ContainsKey(deployMessage.ServiceIdentifier))
                {
                    return;
                }

                this.ServicesToBeDeployed[deployMessage.ServiceIdentifier].InstallStartedDateTime = DateTime.UtcNow;
            }
        }

        public void NotifyInstallProgressChanged(ServiceDeployMessage deployMessage, int progress)
        {
        }

        /// <summary>
        /// Install completion is stamped only for Success and SideLoaded; other results leave
        /// InstallDuration null, so that app's "Installation Time" property is left out.
        /// </summary>
        public void NotifyInstallCompleted(
            ServiceDeployMessage deployMessage,
            DeploymentResult deploymentResult,
            int exitErrorCode,
            InstallPackage installPackage)
        {
            switch (deploymentResult)
            {
                case DeploymentResult.Success:
                case DeploymentResult.SideLoaded:
                    lock (this.ServicesToBeDeployed)
                    {
                        if (!this.ServicesToBeDeployed.ContainsKey(deployMessage.ServiceIdentifier))
                        {
                            // This break leaves the switch; a service without a record is ignored.
                            break;
                        }

                        this.ServicesToBeDeployed[deployMessage.ServiceIdentifier].InstallCompletedDateTime =
                            DateTime.UtcNow;
                    }

                    break;
            }
        }

        private bool AllServicesAreDeployed()
        {
            lock (this.ServicesToBeDeployed)
            {
                // DeployDuration needs both deploy timestamps, so a service whose deploy-start
                // call never arrived also holds back the event.
                return this.ServicesToBeDeployed.All(s => s.Value.DeployDuration != null);
            }
        }

        private void SendMixpanelEvent()
        {
            // Measured from the bundle request's success, not from the first deploy start. A
            // request at 10:00:00.0 and a send at 10:02:03.4 gives 123.4 seconds.
            var installDuration = DateTime.UtcNow - this.deployRequestSendingDateTime;
            var eventProperties = new Dictionary<string, object>
            {
                { "Bundle ID", this.bundleId },
                { "Installation Time", Math.Round(installDuration.TotalSeconds, 1) },
                { "Apps", this.ServicesToBeDeployed.Keys.ToList() }
            };

            // Each app adds up to three properties, named like "<id> Download Time". A duration is
            // added only when both of its timestamps were set.
            foreach (var item in this.ServicesToBeDeployed)
            {
                if (item.Value.InstallDuration != null)
                {
                    eventProperties.Add(
                        $"{item.Key} Installation Time",
                        Math.Round(item.Value.InstallDuration.Value.TotalSeconds, 1));
                }

                if (item.Value.DownloadDuration != null)
                {
                    eventProperties.Add(
                        $"{item.Key} Download Time",
                        Math.Round(item.Value.DownloadDuration.Value.TotalSeconds, 1));
                }

                if (item.Value.DeployDuration != null)
                {
                    eventProperties.Add(
                        $"{item.Key} Deployment Time",
                        Math.Round(item.Value.DeployDuration.Value.TotalSeconds, 1));
                }
            }

            this.eventTracker.TrackEventAsync("Launcher Bundle Install Finished", eventProperties);
        }

        /// <summary>
        /// Each duration is null until both of its ends are set. For example, an install started at
        /// 10:00:05 and completed at 10:00:35 gives 30 seconds.
        /// </summary>
        internal class DeploymentDurationDetails
        {
            public DateTime? InstallStartedDateTime { get; set; }
            public DateTime? InstallCompletedDateTime { get; set; }
            public DateTime? DownloadStartedDateTime { get; set; }
            public DateTime? DownloadFinishedDateTime { get; set; }
            public DateTime? DeployStartedDateTime { get; set; }
            public DateTime? DeployFinishedDateTime { get; set; }

            public TimeSpan? InstallDuration => this.InstallStartedDateTime == null || this.InstallCompletedDateTime == null
                ? (TimeSpan?)null
                : this.InstallCompletedDateTime - this.InstallStartedDateTime;

            public TimeSpan? DownloadDuration => this.DownloadStartedDateTime == null || this.DownloadFinishedDateTime == null
                ? (TimeSpan?)null
                : this.DownloadFinishedDateTime - this.DownloadStartedDateTime;

            public TimeSpan? DeployDuration => this.DeployStartedDateTime == null || this.DeployFinishedDateTime == null
                ? (TimeSpan?)null
                : this.DeployFinishedDateTime - this.DeployStartedDateTime;
        }
    }
}
