namespace Dalrotia.OE.BrowserExtension
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    using ServiceStatus = Dalrotia.OE.WinCore.ServiceStatus;
    /// <summary>
    /// Encapsulates mechanism that queries the system for the status of the browser extensions.
    /// </summary>
    public class BrowserExtensionConnector : IServiceStatusProvider
    {
        private readonly string serviceIdentifier;
        private readonly IBrowserExtensions browserExtensions;
        private readonly ISessionManager sessionManager;
        private readonly IBrowserExtensionEventTracker eventTracker;
        /// <summary>
        /// Starts as Unknown so DeviceState has a value before any session or extension event has
        /// been handled.
        /// </summary>
        private StatusData lastStatusData = StatusData.Unknown;
        /// <summary>
        /// Starts as a non-null placeholder, so the first ProcessStatusChange always counts as a
        /// change because the cast in HasServiceStatusChanged yields null.
        /// </summary>
        private IServiceStatus lastServiceStatus = new NoChangeServiceStatus();

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserExtensionConnector" /> class.
        /// </summary>
        /// <param name="serviceIdentifier">The service identifier.</param>
        /// <param name="browserExtensions">The browser extensions manager</param>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="eventTracker">The event tracker</param>
        public BrowserExtensionConnector(string serviceIdentifier, IBrowserExtensions browserExtensions, ISessionManager sessionManager, IBrowserExtensionEventTracker eventTracker)
        {
            this.serviceIdentifier = serviceIdentifier;
            this.browserExtensions = browserExtensions;
            // Handlers are attached before the session subscription, so a Started or
            // ExtensionsChanged event raised from here on is already handled.
            this.browserExtensions.ExtensionsChanged += this.OnExtensionsChanged;
            this.browserExtensions.Started += this.OnBrowserExtensionsStarted;
            this.sessionManager = sessionManager;
            this.eventTracker = eventTracker;
            this.sessionManager.ActiveSessionChanged += this.ActiveSessionChanged;
        }

        /// <summary>
        /// Thrown when device status will change
        /// </summary>
        public event EventHandler<EventArgs> DeviceStatusChanged;

        /// <summary>
        /// Thrown when device state will change
        /// </summary>
        public event EventHandler<StatusChangedEventArgs<StatusData>> DeviceStateChanged;

        /// <summary>
        /// Event will not be fired (but must be implemented as explained in this <a href="http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx">document</a>).
        /// </summary>
        public event EventHandler<InstallLocationChangedEventArgs> InstallLocationChanged
        {
            // ReSharper disable once RedundantAssignment
            add { }
            // ReSharper disable once RedundantAssignment
            remove { }
        }

        /// <summary>
        /// Gets the status of the service.
        /// </summary>
        /// <value>
        /// The status of the service; the value is never <c>null</c>, if there are recorded errors.
        /// </value>
        public StatusData DeviceState
        {
            get
            {
                return this.lastStatusData;
            }
        }

        /// <summary>
        /// Gets the status of the service.
        /// </summary>
        /// <returns>
        /// The status of the service; the value is never <c>null</c>, if there are recorded errors.
        /// </returns>
        public IServiceStatus GetServiceStatus()
        {
            return this.lastServiceStatus;
        }

        /// <summary>
        /// Gets all the installed browsers for this service
        /// </summary>
        /// <returns>
        /// Returns a list of browser extension data or NULL if no browser information was found
        /// </returns>
        public List<ExtensionData> GetBrowserInfo()
        {
            var sessionInfo = this.sessionManager.GetActiveSession();
            if (!sessionInfo.IsValid)
            {
                // With no valid session an empty list is returned rather than null, so
                // RefreshStatus sees no browsers and reports no service status.
                return new List<ExtensionData>();
            }

            var browsersInfo = this.browserExtensions.GetExtensionInfo(this.serviceIdentifier, sessionInfo.UserSid);
            return this.GetExtensionDataFromExtensionInfo(browsersInfo);
        }

        /// <summary>
        /// Provides the unique identifier of the service for which the object was constructed.
        /// </summary>
        /// <returns>
        /// The unique identifier of the service for which the object was constructed.
        /// </returns>
        public string GetServiceIdentifier()
        {
            return this.serviceIdentifier;
        }

        /// <summary>
        /// Empty string in our case.
        /// </summary>
        /// <returns>Empty string</returns>
        public string GetInstallLocation()
        {
            return string.Empty;
        }

        /// <summary>
        /// Checks if the browser extension is enabled
        /// </summary>
        /// <returns>
        /// true if one of the browser extensions for a service is enabled
        /// </returns>
        public bool IsInstalled()
        {
            // Unlike GetBrowserInfo, this does not check that the active session is valid and
            // passes its UserSid as it is.
            return this.browserExtensions.IsExtensionEnabled(this.serviceIdentifier, this.sessionManager.GetActiveSession().UserSid);
        }

        private void ActiveSessionChanged(
            object sender, 
            ActiveSessionChangedEventArgs activeSessionChangedEventArgs)
        {
            // Switching to an invalid session leaves the last status in place; it is refreshed
            // only once a valid session becomes active.
            if (activeSessionChangedEventArgs.NewActiveSession.IsValid)
            {
                this.RefreshStatus();
            }
        }

        private void OnExtensionsChanged(object sender, BrowserExtensonsChangedEventArgs browserExtensonsChangedEventArgs)
        {
            // Events for other services are ignored, as are events raised before the extensions
            // manager has started; Started triggers a full refresh instead.
            if (this.serviceIdentifier != browserExtensonsChangedEventArgs.ServiceIdentifier ||
                !this.browserExtensions.IsStarted)
            {
                return;
            }

            // Only enabled extensions are reported as browsers, so a browser with the extension
            // disabled drops out of the service status.
            var extensionsData =
                this.GetExtensionDataFromExtensionInfo(
                    browserExtensonsChangedEventArgs.ExtensionInfo.Where(element => element.ExtensionEnabled));
            // No enabled extensions gives a null status rather than an empty list, which
            // HasServiceStatusChanged treats as "nothing to compare".
            var serviceStatus = extensionsData != null && extensionsData.Any()
                                    ? ServiceStatus.Create(new ExtensionDataList(extensionsData))
                                    : null;

            this.ProcessStatusChange(
                browserExtensonsChangedEventArgs.ExtensionInfo.Any(element => element.ExtensionEnabled) ? StatusData.Idle : StatusData.NotInstalled, 
                serviceStatus);

            // Every extension, enabled or not, is passed on so the tracker can see both activation
            // and deactivation.
            this.eventTracker.TrackExtensionChangedEvent(browserExtensonsChangedEventArgs.ExtensionInfo);
        }

        private void OnBrowserExtensionsStarted(object sender, EventArgs e)
        {
            this.RefreshStatus();
        }

        private void RefreshStatus()
        {
            // Both a valid session and a started manager are required; whichever happens second
            // triggers the refresh.
            if (!this.sessionManager.GetActiveSession().IsValid || !this.browserExtensions.IsStarted)
            {
                return;
            }

            var statusData = this.IsInstalled() ? StatusData.Idle : StatusData.NotInstalled;
            ServiceStatus<ExtensionDataList> serviceStatus = null;
            // Browser info is read only when the state is Idle; NotInstalled always yields a null
            // service status.
            if (statusData.Status == ServiceModel.Status.NoError)
            {
                var browsersInfo = this.GetBrowserInfo();
                if (browsersInfo != null && browsersInfo.Any())
                {
                    serviceStatus = ServiceStatus.Create(new ExtensionDataList(browsersInfo));
                }
            }

            this.ProcessStatusChange(statusData, serviceStatus);
        }

        private void ProcessStatusChange(StatusData statusData, ServiceStatus<ExtensionDataList> serviceStatus)
        {
            // The state is stored even when no event fires, so DeviceState can change silently if
            // the browser list is the same.
            this.lastStatusData = statusData;
            // Both events fire only when the browser list changes; a state change alone raises
            // neither.
            if (this.HasServiceStatusChanged(serviceStatus))
            {
                this.lastServiceStatus = serviceStatus;

                this.DeviceStatusChanged.SafeInvoke(this, EventArgs.Empty);
                this.DeviceStateChanged.SafeInvoke(this, new StatusChangedEventArgs<StatusData>(statusData));
            }
        }

        private List<ExtensionData> GetExtensionDataFromExtensionInfo(IEnumerable<ExtensionInfo> extensionsInfo)
        {
            if (extensionsInfo == null)
            {
                // Null input gives null output, which callers check for before building a status.
                return null;
            }

            return extensionsInfo.Select(
                info => new ExtensionData { Browser = info.Browser, Name = info.BrowserName, Version = info.BrowserVersion }).ToList();
        }

        private bool HasServiceStatusChanged(ServiceStatus<ExtensionDataList> serviceStatus)
        {
            var previousServiceStatus = this.lastServiceStatus as ServiceStatus<ExtensionDataList>;
            // Returns true when the previous status is not a browser list, including the initial
            // placeholder, or when only one of the two is null.
            if (previousServiceStatus == null || serviceStatus == null != (this.lastServiceStatus == null))
            {
                return true;
            }

            // at this point both objects are equal and currently there is nothing to compare
            if (serviceStatus == null)
            {
                return false;
            }

            // Order matters: the same browsers reported in a different order count as a change.
            return !serviceStatus.Status.Browsers.SequenceEqual(previousServiceStatus.Status.Browsers);
        }
    }
}
