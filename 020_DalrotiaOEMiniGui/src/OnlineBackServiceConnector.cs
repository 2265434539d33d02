/*
 * Connects the backup service's row in the mini GUI to its actions and keeps that row's status in
 * step with whether the backup product is installed. Each click handler checks for the local
 * installation and then starts the local client, opens a dashboard page in the browser, or asks
 * for the service to be installed. The wrapped service view model is the shared state. Its status
 * is corrected once at construction and again whenever its CurrentStatus or Active property
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    public class OnlineBackServiceConnector : ServiceConnectorBase, IServiceConnector
    {
        /// <summary>
        /// Created on first use and shared by every instance, so only the error path in
        /// StartSecureBackupClient pays for building the logger.
        /// </summary>
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly ServiceViewModel service;

        public OnlineBackServiceConnector(ServiceViewModel service)
        {
            this.service = service;
            // Runs before the subscription below, so a model that starts as Unknown is corrected
            // once at construction. Later changes are caught by ServiceModelOnPropertyChanged.
            UpdateNotInstalledStatus();

            if (this.service != null)
            {
                this.service.ServiceModel.PropertyChanged += ServiceModelOnPropertyChanged;
            }
        }

        public static string ServiceIdentifier { get { return "backup"; } }
        public string ActiveServiceRowClickTrackingEventName { get { return "MiniGUI Click Active SB"; } }
        public string InactiveServiceRowClickTrackingEventName { get { return "MiniGUI Click Inactive SB"; } }
        public string ActionButtonClickTrackingEventName { get { return "MiniGUI Click View Files"; } }

        public Dictionary<string, string> CancelDownloadClickAdditionalProperties
        {
            get { return new Dictionary<string, string> { { "service", ServiceIdentifier } }; }
        }

        public Dictionary<string, string> OnActiveServiceRowClickAdditionalProperties()
        {
            return null;
        }

        public Dictionary<string, string> OnInactiveServiceRowClickAdditionalProperties()
        {
            return null;
        }

        public Dictionary<string, string> OnActionButtonClickGetAdditionalProperties()
        {
            return null;
        }

        /// <summary>
        /// When the product is installed, the local client is launched; otherwise the same click
        /// falls back to the web dashboard.
        /// </summary>
        public void OnActiveServiceRowClick(object parameter)
        {
            if (OnlineBackupProductInfo.IsInstalled())
            {
                StartSecureBackupClient();
            }
            else
            {
                OpenSecureBackupDashboardInBrowser();
            }
        }

        public bool IsActiveServiceRowClickable(object parameter)
        {
            return true;
        }

        public void OnInactiveServiceRowClick(object parameter)
        {
            OpenSecureBackupActivationInBrowser();
        }

        public bool IsInactiveServiceRowClickable(object parameter)
        {
            return true;
        }

        public void OnActionButtonClick(object parameter)
        {
            // A missing installation turns the button into an install request, which needs the
            // wrapped service for its identifier. With a null service, the click does nothing.
            if (OnlineBackupProductInfo.IsInstalled())
            {
                OpenSecureBackupFilesInBrowser();
            }
            else if (service != null)
            {
                RequestInstallingTheService(@"https://www.vendor.example/windows/download-sb", service.ServiceIdentifier);
            }
        }

        public bool IsActionButtonClickable(object parameter)
        {
            return true;
        }
        internal void StartSecureBackupClient()
        {
            try
            {
                // Start failures are logged and not rethrown, so a missing executable never
                // escapes the click handler.
                Process.Start(OnlineBackupProductInfo.ExeSecureBackup);
            }
            catch (Exception exception)
            {
                Logger.Value.Error(exception, "Starting {0} failed!", OnlineBackupProductInfo.ExeSecureBackup);
            }
        }

        private void OpenSecureBackupActivationInBrowser()
        {
            // The three dashboard helpers differ only in the third and fourth arguments: this one
            // passes "activate" as the last one.
            DashboardAccessor.Instance.OpenDashboard("dashboard", ServiceIdentifier, null, "activate");
        }

        internal void OpenSecureBackupDashboardInBrowser()
        {
            DashboardAccessor.Instance.OpenDashboard("dashboard", ServiceIdentifier, null, null);
        }
        private void OpenSecureBackupFilesInBrowser()
        {
            DashboardAccessor.Instance.OpenDashboard("dashboard", ServiceIdentifier, "default", null);
        }
        
        private void UpdateNotInstalledStatus()
        {
            if (service == null)
            {
                return;
            }

            // Only Unknown is promoted, and only for services not marked NotAvailable. For
            // example, Active set to any other state, status Unknown and no installation gives
            // NotInstalled. Any other status is left as it is.
            if (service.ServiceModel.Active != ServiceModel.OfflineOnlyState.NotAvailable
                && service.ServiceModel.CurrentStatus == ServiceModel.Status.Unknown
                && !OnlineBackupProductInfo.IsInstalled())
            {
                // If this assignment raises PropertyChanged, the handler calls back in here, but
                // the status is no longer Unknown, so the check fails and the recursion ends.
                service.ServiceModel.CurrentStatus = ServiceModel.Status.NotInstalled;
            }
        }

        private void ServiceModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName.Equals("CurrentStatus")
                || propertyChangedEventArgs.PropertyName.Equals("Active"))
            {
                UpdateNotInstalledStatus();
            }
        }

        /// <summary>
        /// Returns a new dictionary on each call, so callers may change it without affecting other
        /// calls.
        /// </summary>
        public Dictionary<string, string> OnCancelDownloadClickAdditionalProperties()
        {
            return new Dictionary<string, string> { { "service", ServiceIdentifier } };
        }
    }
}
