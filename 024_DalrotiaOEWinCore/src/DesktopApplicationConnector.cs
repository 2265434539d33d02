/*
 * Reports whether one desktop application, named by its service identifier, is installed and which
 * version it has, using the AppInfo that IDesktopApplications returns. AppInfo is fetched lazily
 * for the active session's user and refreshed whenever the application dictionary changes.
 * Assigning a non-null AppInfo raises InstallLocationChanged. DeviceState is recomputed on every
 * read and raises the two status events only when the stored state object changes.
 * GetServiceStatus turns the display version into a service status.
 */
using System;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    public class DesktopApplicationConnector : IServiceStatusProvider
    {
        protected readonly Lazy<ILogger> Logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly string serviceIdentifier;
        private readonly ISessionManager sessionManager;
        /// <summary>
        /// This cached value is null until a lookup succeeds, so the getter keeps querying while it
        /// stays null.
        /// </summary>
        private AppInfo appInfo;

        public DesktopApplicationConnector(IDesktopApplications desktopApplications, string serviceIdentifier, ISessionManager sessionManager)
        {
            // Starting as Unknown makes the first AppInfo assignment always announce itself, even
            // if the value is unchanged.
            DeviceStateInternal = StatusData.Unknown;
            this.serviceIdentifier = serviceIdentifier;
            this.sessionManager = sessionManager;
            DesktopApplications = desktopApplications;
            // Dictionary changes push new AppInfo values through OnApplicationDictionaryChanged.
            DesktopApplications.ApplicationDictionaryChanged += OnApplicationDictionaryChanged;
        }

        protected IDesktopApplications DesktopApplications { get; }
        protected StatusData DeviceStateInternal { get; set; }

        public AppInfo AppInfo
        {
           
            get
            {
                if (appInfo == null)
                {
                    // Queries for the user of the currently active session. A null result is not
                    // cached, so later reads query again.
                    AppInfo appInfoFromCore = DesktopApplications.GetAppInfo(serviceIdentifier, sessionManager.GetActiveSession().UserSid);
                    if (appInfoFromCore != null)
                    {
                        // The assignment goes through the setter so that the change event fires
                        // for the first value found.
                        AppInfo = appInfoFromCore;
                    }
                }
                return appInfo;
            }
            set
            {
                AppInfo oldValue = appInfo;
                appInfo = value;
                // The notification is skipped only when the value is unchanged and the state is
                // already known. While the state is Unknown, even a repeated value is announced
                // again.
                if (value == oldValue && DeviceStateInternal.Status != Interface.ServiceModel.Status.Unknown)
                {
                    return;
                }

                Logger.Value.Debug("new app info for {0}: {1} : state{2}", serviceIdentifier, value?.ToString() ?? "<null>", DeviceStateInternal.Status);
                if (value != null)
                {
                    
                    // A null value is stored but not announced, so listeners receive only non-null
                    // AppInfo values.
                    InstallLocationChanged.SafeInvoke(this, new InstallLocationChangedEventArgs(serviceIdentifier, value));
                }
            }
        }

        public string InstallLocation
        {
            get
            {
                return AppInfo?.InstallLocation;
            }
        }

        public event EventHandler<InstallLocationChangedEventArgs> InstallLocationChanged;

        public virtual StatusData DeviceState
        {
            get
            {
                // Every read recomputes the state and may raise DeviceStatusChanged and
                // DeviceStateChanged as a side effect.
                RefreshDeviceState();
                return DeviceStateInternal;
            }
            protected set
            {
                // The comparison is by reference, so the events fire only when a different
                // StatusData object is assigned. DeviceStatusChanged is raised before
                // DeviceStateChanged.
                if (ReferenceEquals(DeviceStateInternal, value))
                {
                    return;
                }

                DeviceStateInternal = value;
                OnDeviceStatusChanged(EventArgs.Empty);
                OnDeviceStateChanged(new StatusChangedEventArgs<StatusData>(value));
            }
        }

        public string GetServiceIdentifier()
        {
            return serviceIdentifier;
        }

        public string GetInstallLocation()
        {
            return InstallLocation;
        }

        public bool IsInstalled()
        {
            return AppInfo != null;
        }

        public event EventHandler<EventArgs> DeviceStatusChanged;
        public event EventHandler<StatusChangedEventArgs<StatusData>> DeviceStateChanged;
        public virtual IServiceStatus GetServiceStatus()
        {
            try
            {
                // GetDisplayVersion throws when AppInfo or its version is missing, which sends
                // control to the catch block.
                var statusData = new DesktopApplicationStatusData<DesktopApplicationGeneralStatusData>(new DesktopApplicationGeneralStatusData(GetDisplayVersion()));
                return ServiceStatus.Create(statusData);
            }
            catch
            {
                // On failure this returns NoChangeServiceStatus while the state is still Unknown,
                // and null once the state is known.
                if (DeviceStateInternal.Status == Interface.ServiceModel.Status.Unknown)
                {
                    return new NoChangeServiceStatus();
                }
                return null;
            }
        }

        protected virtual StatusData GetDeviceState()
        {
            try
            {
                // Until DesktopApplications reports it has started, the state stays Unknown. After
                // that it is Idle when AppInfo is found, NotInstalled when it is not, and Unknown
                // on any exception.
                if (!DesktopApplications.IsStarted)
                {
                    return StatusData.Unknown;
                }
                return IsInstalled() ? StatusData.Idle : StatusData.NotInstalled;
            }
            catch (Exception e)
            {
                Logger.Value.Warn("Unable to retreive information, if '{0}' is installed: {1}", serviceIdentifier, e);
                return StatusData.Unknown;
            }
        }

        protected virtual void OnDeviceStatusChanged(EventArgs eventArgs)
        {
            DeviceStatusChanged.SafeInvoke(this, eventArgs);
        }

        protected virtual void OnDeviceStateChanged(StatusChangedEventArgs<StatusData> eventArgs)
        {
            DeviceStateChanged.SafeInvoke(this, eventArgs);
        }

        protected string GetDisplayVersion()
        {
            VerifyDisplayVersion();
            return AppInfo.DisplayVersion;
        }

        private void VerifyDisplayVersion()
        {
            if (AppInfo == null)
            {
                throw new ArgumentException(
                    "AppInfo", "Not possible to get version of product " + serviceIdentifier + ". App info is not set.");
            }

            if (string.IsNullOrEmpty(AppInfo.DisplayVersion))
            {
                throw new ArgumentException(
                    "AppInfo.DisplayVersion", "Not possible to get version of product " + serviceIdentifier + ". Version of app info is not set.");
            }
        }

        private void OnApplicationDictionaryChanged(object sender, DesktopApplicationDictionaryChangedEventArgs eventArgs)
        {
            // An event without a user session looks up the application with an empty user SID.
            string userSid = eventArgs.UserSession != null ? eventArgs.UserSession.UserSid : string.Empty;
            AppInfo newValue = DesktopApplications.GetAppInfo(serviceIdentifier, userSid);

            // This compares with the backing field, not the property, so no lazy lookup is
            // triggered. An equal value leaves the state and events untouched.
            if (appInfo != newValue)
            {
                AppInfo = newValue;
                
                // The state is recomputed after the new AppInfo is stored, because GetDeviceState
                // depends on IsInstalled.
                RefreshDeviceState();
            }
        }

        protected virtual void RefreshDeviceState()
        {
            DeviceState = GetDeviceState();
        }
    }
}
