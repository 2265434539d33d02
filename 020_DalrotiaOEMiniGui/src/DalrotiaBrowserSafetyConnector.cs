namespace Dalrotia.OE.MiniGui
{
    using System.Collections.Generic;
    using WinCore;
    using WinCore.Interface;
    using WinCore.Utility;

    using BrowserExtensionConnector;

    using MessageCommand = WinCore.Interface.Message.MessageCommand;
    using System;

    /// <summary>
    /// This class is acting like a shortcut for performing all reaction on the front-end. connector connects the events
    /// on
    /// the GUI with the execution of the events.
    /// </summary>
    public class DalrotiaBrowserSafetyConnector : ServiceConnectorBase, IServiceConnector
    {
        /// <summary>
        /// The service model.
        /// </summary>
        private readonly ServiceViewModel service;
        /// <summary>
        /// Logger instance
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Initializes a new instance of the <see cref="DalrotiaBrowserSafetyConnector"/> class.
        /// </summary>
        /// <param name="service">
        /// The service.
        /// </param>
        public DalrotiaBrowserSafetyConnector(ServiceViewModel service)
        {
            this.service = service;
        }

        /// <summary>
        /// This key is passed to RequestInstallingTheService and used as the "service" value for
        /// cancel-download tracking. Changing it affects both.
        /// </summary>
        public static string ServiceIdentifier
        {
            get
            {
                return "abs";
            }
        }

        /// <summary>
        /// True only when a compatible browser is installed and the status is
        /// NotInstalled. Without a compatible browser it is always false, whatever the status.
        /// </summary>
        private bool CurrentStatusIsInappropriateState
        {
            get
            {
                // The double negation reduces to status == NotInstalled. The returned value,
                // isNotInstalled, therefore means status == NotInstalled.
                var isNotInstalled = (service.ServiceModel.CurrentStatus != ServiceModel.Status.NotInstalled) != true;
                switch (AbsProductInfo.Instance.AbsBrowserSelector.IsCompatibleBrowserInstalled())
                {
                    case true:
                        return isNotInstalled;
                    default:
                        return false;
                }
            }
        }

        public string ActiveServiceRowClickTrackingEventName => "MiniGUI Click Active Service";

        public string InactiveServiceRowClickTrackingEventName => "MiniGUI Click Inactive Service";

        public string ActionButtonClickTrackingEventName => "MiniGUI Click Service Button";

        #region Service specific tracking data

        public Dictionary<string, string> OnActionButtonClickGetAdditionalProperties()
        {
            // Null rather than an empty dictionary means no extra properties are sent for the
            // button click while the state property is true.
            if (CurrentStatusIsInappropriateState) return null;
            var properties = new Dictionary<string, string>();
            properties["service"] = "ABS";
            // This is always reported as "Search", whether the click installs or opens the
            // configuration.
            properties["command"] = "Search";
            // CurrentBrowserName is read at click time, so events reflect the browser the model
            // holds at that moment.
            properties["browser"] = service.ServiceModel.CurrentBrowserName;
            return properties;
        }

        public Dictionary<string, string> OnActiveServiceRowClickAdditionalProperties()
        {
            var properties = new Dictionary<string, string>();
            properties["service"] = "ABS";
            properties["browser"] = service.ServiceModel.CurrentBrowserName;
            return properties;
        }

        public Dictionary<string, string> OnInactiveServiceRowClickAdditionalProperties()
        {
            var properties = new Dictionary<string, string>();
            properties["service"] = "ABS";
            properties["browser"] = service.ServiceModel.CurrentBrowserName;
            return properties;
        }

        #endregion

        #region Active service

        /// <summary>
        ///   Perform action if the user clicks on the service ROW (besides action button)
        /// </summary>
        /// <param name="parameter">
        /// </param>
        public void OnActiveServiceRowClick(object parameter)
        {
            // This applies the same condition as IsActiveServiceRowClickable, so a row shown as
            // not clickable also ignores clicks.
            if (CurrentStatusIsInappropriateState == false)
            {
                OpenConfiguration();
            }
        }

        private void OpenConfiguration()
        {
            var message =
                    new AbsMonitorRunBrowserMessage
                    {
                        Action = RunBrowserAction.CONFIG
                    };

            // The command string must match the one OpenSafeSearch sends. Only the Action field
            // tells the configuration and search requests apart.
            var monitorMessage = new Message<AbsMonitorRunBrowserMessage>(new MessageCommand("ABSMONITOR.RUNBROWSER"), message);
            // The message is dispatched without a callback (null), so no result or failure comes
            // back here.
            ViewModelHost.Instance.CommunicatorProxy.DispatchMessage(monitorMessage, null);
        }

        /// <summary>
        /// Gets true if ROW is clickable.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool IsActiveServiceRowClickable(object parameter)
        {
            return CurrentStatusIsInappropriateState == false;
        }

        #endregion

        #region Inactive Service

        /// <summary>
        /// Perform on service row (NOT button) clicked
        /// </summary>
        /// <param name="parameter">
        /// </param>
        public void OnInactiveServiceRowClick(object parameter)
        {
        }

        /// <summary>
        /// Gets If row is clickable (besides button)
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool IsInactiveServiceRowClickable(object parameter)
        {
            // Inactive rows never react to clicks, which matches the empty
            // OnInactiveServiceRowClick.
            return false;
        }

        #endregion

        #region Action button

        /// <summary>
        /// On button clicked.
        /// </summary>
        /// <param name="parameter">
        /// The callback Parameter.
        /// </param>
        public void OnActionButtonClick(object parameter)
        {
            // With no compatible browser the property is false, so the button opens the
            // configuration instead of installing.
            if (CurrentStatusIsInappropriateState)
            {
                this.InstallAbs();
            }
            else
            {
                this.OpenConfiguration();
            }
        }

        private void InstallAbs()
        {
            // GetCompatibleBrowser is called with false, and the resulting browser chooses which
            // installation link is requested.
            var browser = AbsProductInfo.Instance.AbsBrowserSelector.GetCompatibleBrowser(false);
            var symlinkToDownload = AbsProductInfo.Instance.AbsBrowserSelector.GetInstallationSymlinkForBrowser(browser);
            this.RequestInstallingTheService(symlinkToDownload, ServiceIdentifier);
        }

        private void OpenSafeSearch()
        {
            try
            {
                var message =
                    new AbsMonitorRunBrowserMessage
                    {
                        Action = RunBrowserAction.SEARCH
                    };

                var monitorMessage = new Message<AbsMonitorRunBrowserMessage>(new MessageCommand("ABSMONITOR.RUNBROWSER"), message);
                ViewModelHost.Instance.CommunicatorProxy.DispatchMessage(monitorMessage, null);
            }
            catch (Exception ex)
            {
                // Failures are only logged, never rethrown, so a failed launch leaves the
                // dashboard running without a visible error.
                logger.Value.Error(ex, "Could not start Browser with SafeSearch.");
            }
        }

        /// <summary>
        /// Gets a value indicating whether Button can clicked.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/> true if button shall be clickable.
        /// </returns>
        public bool IsActionButtonClickable(object parameter)
        {
            // The button stays clickable in every state. OnActionButtonClick decides between
            // installing and opening the configuration.
            return true;
        }
        #endregion
        public Dictionary<string, string> OnCancelDownloadClickAdditionalProperties()
        {
            var properties = new Dictionary<string, string>();
            // This uses the lowercase identifier "abs", while the other tracking properties send
            // "ABS".
            properties.Add("service", ServiceIdentifier);
            return properties;
        }
    }
}
