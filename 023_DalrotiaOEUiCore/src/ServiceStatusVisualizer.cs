namespace Dalrotia.OE.UiCore
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;
    using static Dalrotia.OE.WinCore.Interface.ServiceModel;
    using Dalrotia.OE.WinCore.Utility;

    using Status = Dalrotia.OE.WinCore.Interface.ServiceModel.Status;

    /// <summary>
    /// Visualizes the user of service status messages in the notification area of the tray
    /// </summary>
    public class ServiceStatusVisualizer
    {
        /// <summary>
        /// The message broker to dispatch the messages
        /// </summary>
        private readonly IMessageBroker messageBroker;

        /// <summary>
        /// The status per service indicated the last status of the service to show.
        /// </summary>
        private readonly Dictionary<string, Status> lastServiceStatuses = new Dictionary<string, Status>();

        /// <summary>
        /// The logger instance
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceStatusVisualizer"/> class.
        /// </summary>
        /// <param name="messageBroker">The message broker to dispatch messages
        /// </param>
        public ServiceStatusVisualizer(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
        }

        /// <summary>
        /// Shows the service status via HTML notification.
        /// </summary>
        /// <param name="e">Holds the new service status</param>
        public void ShowHtmlNotification(ServiceStatusChangedExtendedEventArgs e)
        {
            if (!this.ValidArgumentValues(e.ServiceIdentifier, e.ServiceName, e.InstallChecks))
            {
                return;
            }

            // Browser extension installs are never announced, and their statuses are not recorded
            // either.
            if (KnownServices.IsBrowserExtension(e.InstallChecks))
            {
                return;
            }

            // Checked before any text is built, so a rejected status leaves the stored last status
            // unchanged.
            if (!this.ValidMessageOrder(e.ServiceIdentifier, e.ServiceStatus))
            {
                return;
            }

            try
            {
                var messageText = this.GetText(e.ServiceIdentifier, e.ServiceStatus, e.ServiceName);
                var icon = GetIconFromStatus(e.ServiceStatus);

                // Saved only after text and icon succeed; if building the text throws, the order
                // state stays as it was and a retry of the same status is judged against the old
                // one.
                this.SaveLastServiceStatus(e.ServiceIdentifier, e.ServiceStatus);

                this.DispatchNotifMessage(messageText, icon);
            }
            catch (Exception ex)
            {
                this.logger.Value.Error(ex, "Cannot show HTML notification for service status.");
            }
        }

        private void DispatchNotifMessage(string messageText, string icon)
        {
            // Opens the mini GUI when clicked, shows after a 1 second delay and expires after one
            // day (86400 seconds).
            var cmd = new NotifMessageCommand(messageText, null, 0)
                          {
                              Action = "aoe://openMiniGui",
                              AgeInSeconds = (int)TimeSpan.FromDays(1).TotalSeconds,
                              DelayInSeconds = 1,
                              Display = "notification",
                              HtmlMessage = messageText,
                              Icon = icon,
                          };

            // Fire-and-forget: a dispatch failure does not undo the status already saved.
            this.messageBroker.DispatchNotificationAsync(Message.CreateNotification("NOTIF.MESSAGE", cmd), null);
        }

        /// <summary>
        /// Checks whether the passed arguments are valid
        /// </summary>
        /// <param name="serviceIdentifier">The identifier of the service</param>
        /// <param name="serviceName">The name of the service</param>
        /// <param name="installChecks">An enumeration of InstallChecks</param>
        /// <returns>Flag, indicating whether the values are valid</returns>
        private bool ValidArgumentValues(string serviceIdentifier, string serviceName, IEnumerable<InstallCheck> installChecks)
        {
            if (string.IsNullOrEmpty(serviceIdentifier))
            {
                this.logger.Value.Error("Not able to show service status message. Serviceidentifier is not set. Stacktrace: {0}.", Environment.StackTrace);
                return false;
            }

            if (string.IsNullOrEmpty(serviceName))
            {
                this.logger.Value.Error("Not able to show service status message. Servicename is not set. Stacktrace: {0}.", Environment.StackTrace);
                return false;
            }

            // A null list is rejected silently, unlike a missing identifier or name, which are
            // logged with a stack trace.
            if (installChecks == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Flag to indicate whether the message status is valid.
        /// </summary>
        /// <param name="serviceIdentifier">The identifier of the service.</param>
        /// <param name="currentStatus">The status to check.</param>
        /// <returns>True, when he status order is valid; else false.</returns>
        private bool ValidMessageOrder(string serviceIdentifier, Status currentStatus)
        {
            // Looking up an unseen service records INSTALLED for it, so its first INSTALLED is
            // suppressed and its errors are rejected until DOWNLOADING or INSTALLING arrives.
            var lastStatus = this.GetLastServiceStatus(serviceIdentifier);
            switch (currentStatus)
            {
                case Status.INSTALLED:
                    // INSTALLED is shown only once in a row
                    return lastStatus != Status.INSTALLED;

                // An error is only meaningful right after the phase that produced it; a repeated
                // error is dropped because the last status is then the error itself.
                case Status.DOWNLOAD_ERROR:
                    // DOWNLOAD_ERROR comes after DOWNLOADING
                    return lastStatus == Status.DOWNLOADING;

                case Status.INSTALLATION_ERROR:
                case Status.RESTART_REQUIRED:
                    // ERRORS come after INSTALLING
                    return lastStatus == Status.INSTALLING;

                case Status.DOWNLOADING:
                case Status.INSTALLING:
                    // DOWNLOADING and INSTALLING come after any other status:
                    return true;

                // Statuses outside this list are never shown, which also keeps GetTextTemplate
                // from reaching its throwing default.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the text for the service status.
        /// </summary>
        /// <param name="serviceIdentifier">The identifier of the service.</param>
        /// <param name="currentStatus">The status to check.</param>
        /// <param name="serviceName">The name of the service</param>
        /// <returns>The formatted text.</returns>
        private string GetText(string serviceIdentifier, Status currentStatus, string serviceName)
        {
            var templateText = this.GetTextTemplate(serviceIdentifier, currentStatus);

            // Templates take the service name as placeholder {0}.
            return string.Format(templateText, serviceName);
        }

        /// <summary>
        /// Gets the status of the last service status.
        /// </summary>
        /// <param name="serviceIdentifier">The identifier of the service.</param>
        /// <returns>The last <see cref="Status"/> of the service</returns>
        private Status GetLastServiceStatus(string serviceIdentifier)
        {
            if (!this.lastServiceStatuses.TryGetValue(serviceIdentifier, out var lastStatus))
            {
                lastStatus = Status.INSTALLED;
                this.lastServiceStatuses[serviceIdentifier] = lastStatus;
            }

            return lastStatus;
        }

        /// <summary>
        /// Saves the status of the service as the last service status.
        /// </summary>
        /// <param name="serviceIdentifier">The identifier of the service.</param>
        /// <param name="status">The status to use as last status.</param>
        private void SaveLastServiceStatus(string serviceIdentifier, Status status)
        {
            this.lastServiceStatuses[serviceIdentifier] = status;
        }

        /// <summary>
        /// Gets the text template for the status.
        /// </summary>
        /// <param name="serviceIdentifier">The identifier of the service.</param>
        /// <param name="currentStatus">The status.</param>
        /// <returns>The template used for this status</returns>
        private string GetTextTemplate(string serviceIdentifier, Status currentStatus)
        {
            switch (currentStatus)
            {
                case Status.INSTALLED:
                    // Only the "antivirus" service gets the wording that the PC is protected.
                    return serviceIdentifier == "antivirus"
                               ? Properties.ResourcesEvreBexUiCore.notifMessageServiceInstalledAndPcIsProtected
                               : Properties.ResourcesEvreBexUiCore.notifMessageServiceInstalled;
                case Status.DOWNLOAD_ERROR:
                    return Properties.ResourcesEvreBexUiCore.notifMessageServiceDownloadError;

                case Status.INSTALLATION_ERROR:
                    return Properties.ResourcesEvreBexUiCore.notifMessageServiceInstallationError;

                case Status.RESTART_REQUIRED:
                    return Properties.ResourcesEvreBexUiCore.notifMessageRestartRequired;

                case Status.DOWNLOADING:
                    return Properties.ResourcesEvreBexUiCore.notifMessageServiceDownloading;

                case Status.INSTALLING:
                    return Properties.ResourcesEvreBexUiCore.notifMessageServiceInstalling;

                default:
                    throw new System.ApplicationException(string.Format("There is no text available for the state {0}", currentStatus));
            }
        }

        /// <summary>
        /// Gets the icon that is used fo the notification from the <see cref="Status" />
        /// </summary>
        /// <param name="status">The <see cref="Status"/> to convert</param>
        /// <returns>The icon string</returns>
        private static string GetIconFromStatus(Status status)
        {
            switch (status)
            {
                case Status.INSTALLED:
                    return "__checkmark";
                case Status.DOWNLOAD_ERROR:
                case Status.INSTALLATION_ERROR:
                case Status.RESTART_REQUIRED:
                    return "__alert";
                // DOWNLOADING and INSTALLING fall through to the launcher logo.
                default:
                    return "__launcherLogo";
            }
        }
    }
}
