/*
 * Keeps a set of browser extension status monitors for each Windows user, keyed by user SID, and
 * reports whether the service's extension is installed for the active session's user. Logon
 * handling builds the monitors through the subclass's CreateExtensionMonitors, starts them, and
 * raises both status events. Logoff handling stops and drops them. The shared
 * userExtensionsMonitors map is read and changed only under a lock on itself, and GetBrowserInfo
 * works from a copy taken under that lock. Changes reported by a monitor pass through
 * OnExtensionStatusChangedEventHandler and are raised as events only while the desktop
 * applications are started.
 */
namespace Dalrotia.OE.BrowserExtensionConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WinCore;
    using WinCore.Extensions;
    using WinCore.Interface;
    using WinCore.Utility;

    using ServiceStatus = Dalrotia.OE.WinCore.ServiceStatus;
    public abstract partial class BrowserExtensionConnector : IDisposable
    {
        private readonly IDesktopApplications desktopApplications;
        private readonly TimeSpan monitoringInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Outer key is the user SID and inner key is the browser; an inner value may be null, so
        /// every reader filters nulls before use.
        /// </summary>
        private readonly Dictionary<string, Dictionary<Browser, IExtensionStatusMonitor>> userExtensionsMonitors = new Dictionary<string, Dictionary<Browser, IExtensionStatusMonitor>>();
        private readonly string serviceIdentifier;
        private readonly ISessionManager sessionManager;
        private readonly Dictionary<string, IFirefoxProductInfo> firefoxProductInfos = new Dictionary<string, IFirefoxProductInfo>();
        private readonly Dictionary<string, IChromeProductInfo> chromeProductInfos = new Dictionary<string, IChromeProductInfo>();
        private readonly IProductInfoFactory productInfoFactory;
        private readonly IManifestReader manifestReader;

        /// <summary>
        /// The logger is created on first use through the class logger lookup, not when the
        /// connector is constructed.
        /// </summary>
        protected readonly WinCore.Lazy<ILogger> Logger =
            new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Set once by Dispose(bool) so that a second dispose call does nothing.
        /// </summary>
        private bool disposed;

        protected BrowserExtensionConnector(IDesktopApplications desktopApplications, string serviceIdentifier,
            ISessionManager sessionManager, IProductInfoFactory productInfoFactory, IManifestReader manifestReader)
        {
            this.manifestReader = manifestReader;
            this.serviceIdentifier = serviceIdentifier;
            this.sessionManager = sessionManager;
            this.productInfoFactory = productInfoFactory;

            // These two handlers are what create, start, stop and remove the per-user monitors; no
            // other code path adds entries to userExtensionsMonitors.
            this.sessionManager.LogOn += this.OnLogOn;
            this.sessionManager.LogOff += this.OnLogoff;

            this.desktopApplications = desktopApplications;
        }

        public event EventHandler<EventArgs> DeviceStatusChanged;

        public event EventHandler<StatusChangedEventArgs<ServiceModel.Status>> DeviceStateChanged;

        /// <summary>
        /// The empty add and remove accessors drop every handler, so subscribers to this event are
        /// never called.
        /// </summary>
        public event EventHandler<ServiceNameChangedEventArgs> ServiceNameChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// Like ServiceNameChanged, handlers given to this event are discarded by the empty
        /// accessors.
        /// </summary>
        public event EventHandler<InstallLocationChangedEventArgs> InstallLocationChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public ServiceModel.Status DeviceState
        {
            get
            {
                // Always evaluated for the user of the session that is active at call time, not
                // for the user a caller may have in mind.
                return this.GetStateByUser(this.sessionManager.GetActiveSession().UserSid);
            }
        }

        /// <summary>
        /// Determines whether the extension is installed in any of the supported browsers
        /// </summary>
        /// <returns>boolean result: true if the extension is installed in any of the supported browsers, false otherwise</returns>
        public bool IsInstalled()
        {
            return this.IsInstalled(this.sessionManager.GetActiveSession().UserSid);
        }

        /// <summary>
        /// Gets the Service Identifier.
        /// </summary>
        /// <returns>The extensions service identifier</returns>
        public string GetServiceIdentifier()
        {
            return this.serviceIdentifier;
        }

        /// <summary>
        /// Determines whether the extension is installed in any of the supported browsers for the specific user sid
        /// </summary>
        /// <param name="userSid">the user sid</param>
        /// <returns>boolean result: true if the extension is installed in any of the supported browsers, false otherwise</returns>
        private bool IsInstalled(string userSid)
        {
            Dictionary<Browser, IExtensionStatusMonitor> extensionMonitors;
            lock (this.userExtensionsMonitors)
            {
                // An unknown SID gets a fresh empty map, so the Any check below yields false
                // instead of throwing.
                extensionMonitors = this.userExtensionsMonitors.GetValueOrDefault(userSid, new Dictionary<Browser, IExtensionStatusMonitor>());
            }

            return extensionMonitors.Any(element => element.Value != null && element.Value.ExtensionIsInstalled);
        }

        /// <summary>
        /// Returns device state for a specific user session
        /// </summary>
        /// <param name="userSid">windows user sid</param>
        /// <returns>OK if any of the browsers has the extension installed, MissingImplementation otherwise</returns>
        private ServiceModel.Status GetStateByUser(string userSid)
        {
            // The state has only two outcomes: Ok when at least one non-null monitor reports the
            // extension installed, MissingImplementation in every other case, including a user
            // with no monitors.
            if (!this.IsInstalled(userSid))
            {
                return ServiceModel.Status.MissingImplementation;
            }

            return ServiceModel.Status.Ok;
        }

        public IServiceStatus GetServiceStatus()
        {
            var status = this.GetBrowserInfo();
            // An empty browser list gives null rather than a status object wrapping an empty list.
            if (!status.Any())
            {
                return null;
            }
            return ServiceStatus.Create(new ExtensionDataList(status));
        }

        public virtual List<ExtensionData> GetBrowserInfo()
        {
            Dictionary<Browser, IExtensionStatusMonitor> browserInfoListCopy;
            lock (this.userExtensionsMonitors)
            {
                var browserInfoList = this.userExtensionsMonitors.GetValueOrDefault(this.sessionManager.GetActiveSession().UserSid, new Dictionary<Browser, IExtensionStatusMonitor>());
                // The copy lets the browser query below run without holding the lock.
                browserInfoListCopy = new Dictionary<Browser, IExtensionStatusMonitor>(browserInfoList);
            }

            // Each key is converted with ToAcpBrowser and matched against the browser being asked
            // about; with no match, FirstOrDefault returns a default pair whose Value is null, so
            // the null-conditional yields null, the comparison with true is false, and that
            // browser counts as not having the extension.
            return BrowserInfo.Instance
                .GetBrowsersData(browser => browserInfoListCopy.FirstOrDefault(element => element.Key.ToAcpBrowser() == browser).Value?.ExtensionIsInstalled == true).Select(
                    browserData => new ExtensionData
                    {
                        Browser = browserData.Browser,
                        Name = browserData.Name,
                        Version = browserData.Version
                    })
                .ToList();
        }

        private void OnLogoff(object sender, SessionChangedEventArgs e)
        {
            this.StopAndRemoveAllMonitors(e.UserSession);
        }

        private void StopAndRemoveAllMonitors(Session session)
        {
            // Monitors are stopped first, then removed from the map (RemoveMonitor stops them once
            // more), and then the subclass clears its own data for the SID.
            this.StopMonitoring(session);
            this.RemoveMonitor(session.UserSid);
            this.RemoveExtensionInfo(session.UserSid);
        }

        protected abstract void RemoveExtensionInfo(string userSid);

        protected void OnLogOn(object sender, SessionChangedEventArgs e)
        {
            this.InitializeAndCreateMonitors(e.UserSession);
        }

        private void InitializeAndCreateMonitors(Session session)
        {
            // An invalid session creates no monitors and raises no events.
            if (session.IsValid == false)
            {
                return;
            }
            this.InitializeMonitors(session);
            this.StartMonitoring(session);
            // Both events are raised after the monitors start; DeviceState here reflects the
            // active session's user, which may differ from the session just logged on.
            this.DeviceStateChanged.SafeInvoke(this, new StatusChangedEventArgs<ServiceModel.Status>(this.DeviceState));
            this.DeviceStatusChanged.SafeInvoke(this, EventArgs.Empty);
        }

        private void InitializeMonitors(Session userSession)
        {
            lock (this.userExtensionsMonitors)
            {
                // A SID that already has monitors keeps them, so a repeated logon does not build a
                // second set.
                if (this.userExtensionsMonitors.ContainsKey(userSession.UserSid))
                {
                    return;
                }

                // If the manifest has no entry for this service identifier, no map is stored;
                // StartMonitoring then finds nothing, and the user's state stays
                // MissingImplementation.
                if (this.manifestReader.GetServiceModelDictionary().TryGetValue(this.serviceIdentifier, out ServiceModel serviceModel))
                {
                    this.userExtensionsMonitors[userSession.UserSid] = this.CreateExtensionMonitors(serviceModel, userSession);
                }
            }
        }

        protected abstract Dictionary<Browser, IExtensionStatusMonitor> CreateExtensionMonitors(ServiceModel serviceModel, Session userSession);

        private void StartMonitoring(Session userSession)
        {
            lock (this.userExtensionsMonitors)
            {
                if (!this.userExtensionsMonitors.ContainsKey(userSession.UserSid))
                {
                    return;
                }

                foreach (var extensionMonitorPair in this.userExtensionsMonitors[userSession.UserSid]
                    .Where(extensionMonitorPair => extensionMonitorPair.Value != null))
                {
                    // Every non-null monitor is started with the fixed ten-second interval held in
                    // monitoringInterval.
                    extensionMonitorPair.Value.Start(this.monitoringInterval);
                }
            }
        }

        private void StopMonitoring(Session userSession)
        {
            lock (this.userExtensionsMonitors)
            {
                if (!this.userExtensionsMonitors.ContainsKey(userSession.UserSid))
                {
                    return;
                }

                foreach (var extensionMonitorPair in this.userExtensionsMonitors[userSession.UserSid]
                    .Where(extensionMonitorPair => extensionMonitorPair.Value != null))
                {
                    extensionMonitorPair.Value.Stop();
                }
            }
        }

        protected IExtensionStatusMonitor CreateExtensionMonitor(IEnumerable<InstallCheck> installChecks, string typeName, IBrowserProductInfo productInfo, Session userSession)
        {
            // Only install checks whose Type equals typeName contribute IDs, so a monitor may be
            // created with an empty ID list.
            var extensionIds = this.GetExtensionIds(installChecks, typeName);
            var monitor = new ExtensionStatusMonitor(productInfo, extensionIds, new OneShotTimer(),
                 Dalrotia.OE.WinCore.Utility.OeMixpanelEventTracker.Instance,
                this.serviceIdentifier, userSession);
            // The sender is dropped, and only the event arguments, which carry the user session,
            // are forwarded to the overridable handler.
            monitor.OnExtensionStatusChanged += (sender, args) => this.OnExtensionStatusChangedEventHandler(args);
            return monitor;
        }

        private void RemoveMonitor(string userSid)
        {
            lock (this.userExtensionsMonitors)
            {
                if (this.userExtensionsMonitors.TryGetValue(userSid, out Dictionary<Browser, IExtensionStatusMonitor> extensionStatus))
                {
                    foreach (KeyValuePair<Browser, IExtensionStatusMonitor> pair in extensionStatus)
                    {
                        // Null monitors are skipped, as in StopMonitoring.
                        pair.Value?.Stop();
                    }
                    // The entry is removed only after its monitors have been stopped, so a removed
                    // monitor is not left running from this code.
                    this.userExtensionsMonitors.Remove(userSid);
                }
            }
        }

        protected List<string> GetExtensionIds(Browser browser)
        {
            // With an invalid active session, or with no manifest entry for the service, the
            // result is an empty list rather than an error.
            if (this.sessionManager.GetActiveSession().IsValid == false)
            {
                return new List<string>();
            }

            if (!this.manifestReader.GetServiceModelDictionary().TryGetValue(this.serviceIdentifier, out ServiceModel serviceModel))
            {
                return new List<string>();
            }

            // Chrome, Internet Explorer and Firefox each map to their own install check type name;
            // any other browser value yields an empty list.
            switch (browser)
            {
                case Browser.Chrome:
                    return this.GetExtensionIds(serviceModel.InstallChecks, "chromeExtension");
                case Browser.InternetExplorer:
                    return this.GetExtensionIds(serviceModel.InstallChecks, "ieExtension");
                case Browser.Firefox:
                    return this.GetExtensionIds(serviceModel.InstallChecks, "firefoxExtension");
                default:
                    return new List<string>();
            }
        }

        protected List<string> GetExtensionIds(IEnumerable<InstallCheck> installChecks, string typeName)
        {
            if (installChecks == null)
            {
                return new List<string>();
            }
            // The match is an exact string comparison; for example, checks of types
            // "chromeExtension", "firefoxExtension" and "chromeExtension" with typeName
            // "chromeExtension" give the ToString of the first and third values, in order, with
            // duplicates kept.
            return installChecks.Where(i => i.Type == typeName).Select(i => i.Value.ToString()).ToList();
        }

        protected bool CompatibleBrowserIsInstalled()
        {
            lock (this.userExtensionsMonitors)
            {
                // A user with no monitors gets an empty map, so the result is false; null monitors
                // are skipped.
                return
                    this.userExtensionsMonitors.GetValueOrDefault(this.sessionManager.GetActiveSession().UserSid, new Dictionary<Browser, IExtensionStatusMonitor>()).Any(
                        element => element.Value != null && element.Value.CompatibleBrowserIsInstalled);
            }
        }

        protected virtual void OnExtensionStatusChangedEventHandler(ExtensionStatusChangedEventArgs eventArgs)
        {
            // While the desktop applications are not started, the change is dropped without
            // raising either event.
            if (this.desktopApplications.IsStarted)
            {
                this.DeviceStatusChanged.SafeInvoke(this, eventArgs);
                // Unlike the DeviceState property, the state here is computed for the user of the
                // session carried in the event arguments.
                this.DeviceStateChanged.SafeInvoke(this, new StatusChangedEventArgs<ServiceModel.Status>(this.GetStateByUser(eventArgs.UserSession.UserSid)));
            }
        }

        protected IFirefoxProductInfo GetFirefoxProductInfo(string userSid)
        {
            IFirefoxProductInfo productInfo;
            // The product info is created once per SID through the factory and reused on later
            // calls; entries are never removed in this class.
            if (!this.firefoxProductInfos.TryGetValue(userSid, out productInfo))
            {
                productInfo = this.productInfoFactory.Create<IFirefoxProductInfo>(userSid);
                this.firefoxProductInfos.Add(userSid, productInfo);
            }
            return productInfo;
        }

        protected IChromeProductInfo GetChromeProductInfo(string userSid)
        {
            IChromeProductInfo productInfo;
            if (!this.chromeProductInfos.TryGetValue(userSid, out productInfo))
            {
                productInfo = this.productInfoFactory.Create<IChromeProductInfo>(userSid);
                this.chromeProductInfos.Add(userSid, productInfo);
            }
            return productInfo;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed because the explicit dispose has already run.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    lock (this.userExtensionsMonitors)
                    {
                        foreach (var monitorList in this.userExtensionsMonitors.Values)
                        {
                            // OfType passes over null values as well as monitors that do not
                            // implement IDisposable, so only disposable monitors are disposed.
                            foreach (var monitor in monitorList.Values.OfType<IDisposable>())
                            {
                                monitor.Dispose();
                            }
                        }
                    }
                }
                // The flag is set even when disposing is false, so later calls skip the monitor
                // cleanup.
                this.disposed = true;
            }
        }
    }
}
