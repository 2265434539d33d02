/*
 * Tracks the antivirus app's state for the desktop service layer by combining an install check,
 * ACP requests and notifications from the launcher, a watched configuration file and a persisted
 * cache. A refresh first asks the base class for the install state. It then starts the file
 * monitor once and issues a GET for app statuses. Responses and pushed notifications are merged
 * under statusDataLock into one mutable AvStatusData and a DeviceStateInternal value. Every change
 * then goes through ProcessStatusChange, which raises the status or state events and rewrites the
 * cache, so later reads can fall back on the last known values when the app does not answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Resources.Antivirus;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using static Dalrotia.OE.WinCore.Interface.ServiceModel;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.AvConnector.Interface;

namespace Dalrotia.OE.AvConnector
{
    /// <summary>
    /// Exported under three contracts; the backoff delay, the status data and the device state all
    /// live in instance fields.
    /// </summary>
    [Export(typeof(IServiceStatusProvider))]
    [Export(typeof(IAvConnector))]
    [Export(typeof(IAvInstallLocationProvider))] // the install folder the AV app-statuses repository (Acp/AvAppStatusesRepository) reads; nothing else exports it
    public class AvAcpConnector : DesktopApplicationConnector, IAvConnector, IDisposable, IAvInstallLocationProvider
    {
        /// <summary>
        /// Used by MEF composition; fixes the base refresh delay at 10 seconds, which is also the
        /// step by which the retry delay grows.
        /// </summary>
        [ImportingConstructor]
        public AvAcpConnector(IDesktopApplications desktopApplications, ISessionManager sessionManager, IAcpMessageBroker acpMessageBroker, IDataStorage dataStorage)
            : this(desktopApplications, sessionManager, acpMessageBroker, dataStorage, TimeSpan.FromSeconds(10))
        {
        }

        /// <summary>
        /// Takes the refresh delay as a parameter so it can be set directly; subscriptions are
        /// created last, after every field the notification handlers read has been assigned.
        /// </summary>
        internal AvAcpConnector(IDesktopApplications desktopApplications, ISessionManager sessionManager, IAcpMessageBroker acpMessageBroker, IDataStorage dataStorage, TimeSpan refreshTimeSpan)
            : base(desktopApplications, "antivirus", sessionManager)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.dataStorage = dataStorage;
            // The watcher covers create, delete, change and rename, so a configuration file that
            // is recreated or replaced by a rename also leads to a re-read.
            configurationMonitor = new FileWatcher(new EventAggregator<FileSystemEventArgs>(),
                ListenFileEnum.Created | ListenFileEnum.Deleted | ListenFileEnum.Changed | ListenFileEnum.Renamed);
            defaultRefreshTimeSpan = refreshTimeSpan;
            currentRefreshTimeSpan = refreshTimeSpan;
            // Refreshes are never run directly but through this throttled wrapper, which takes a
            // delay; every caller passes currentRefreshTimeSpan.
            throttledRefreshDeviceStateHandler = new Action(RefreshDeviceState).Throttle();

            CreateSubscriptions();
        }

        /// <summary>
        /// Guards statusData and the DeviceStateInternal updates made while merging responses and
        /// notifications.
        /// </summary>
        private readonly object statusDataLock = new object();

        private readonly FileWatcher configurationMonitor;

        private readonly IAcpMessageBroker acpMessageBroker;

        private readonly IDataStorage dataStorage;

        private readonly Action<TimeSpan> throttledRefreshDeviceStateHandler;

        private readonly TimeSpan defaultRefreshTimeSpan;

        /// <summary>
        /// Grows by defaultRefreshTimeSpan after each failed read that is not a 404 and returns to
        /// the default after a successful one; with the 10-second default, consecutive failures
        /// schedule retries at 10, 20 and then 30 seconds.
        /// </summary>
        private TimeSpan currentRefreshTimeSpan;

        /// <summary>
        /// Set on the first refresh that finds the app installed, so the configuration monitor is
        /// started at most once per instance.
        /// </summary>
        private bool monitorsStarted;

        /// <summary>
        /// Null until a successful read, a cache read or the first notification creates it, and
        /// reset to null when the app is found not installed; the mappers and UpdateConfigData
        /// change it in place.
        /// </summary>
        private AvStatusData statusData;

        public ServiceStatus<AvStatusData> AvServiceStatusData
        {
            get
            {
                // A missing snapshot requests a refresh; the value returned is whatever statusData
                // holds once the lock is taken, which can still be null.
                if (statusData == null)
                {
                    throttledRefreshDeviceStateHandler(currentRefreshTimeSpan);
                }

                lock (statusDataLock)
                {
                    // A clone is handed out so callers do not hold the object that UpdateAppStatus
                    // and UpdateConfigData keep changing in place.
                    return statusData != null ? new ServiceStatus<AvStatusData>(statusData.Clone() as AvStatusData) : null;
                }
            }
        }
        
        public override StatusData DeviceState
        {
            get
            {
                // An uninitialized state triggers a throttled refresh; the current value is
                // returned either way.
                if (DeviceStateInternal.Status == Status.NotInitialized)
                {
                    throttledRefreshDeviceStateHandler(currentRefreshTimeSpan);
                }

                return DeviceStateInternal;
            }
        }

        private void CreateSubscriptions()
        {
            acpMessageBroker.CreateSubscription<AvAppStatus>(new ResourceLocation { Host = "launcher.proxy.antivirus", Path = "/app-statuses" },
                OnReceiveAvStatusNotification);
            acpMessageBroker.CreateSubscription<ResourceLocation>(new ResourceLocation { Host = "launcher", Path = "/resources" }, OnReceiveResourceLocationNotification);
        }

        /// <summary>
        /// Maps the state for the service layer: null when the app is not connected, a no-change
        /// marker while the state or the status data is still unknown, otherwise a cloned snapshot.
        /// </summary>
        public override IServiceStatus GetServiceStatus()
        {
            if (DeviceStateInternal.Status == Status.NotConnected)
            {
                return null;
            }

            if (DeviceStateInternal.Status == Status.NotInitialized)
            {
                return new NoChangeServiceStatus();
            }
            
            var serviceStatus = AvServiceStatusData;
            if (serviceStatus == null)
            {
                return new NoChangeServiceStatus();
            }

            return serviceStatus;
        }

        protected override void RefreshDeviceState()
        {
            var state = GetDeviceState();
            // An inconclusive install check leaves the status data, the state and the cache as
            // they are.
            if (state.Status == Status.NotInitialized)
            {
                return;
            }

            // When the app is not installed, the status data is dropped and the state becomes
            // NotInstalled; the status event and the cache rewrite follow only if status data
            // existed before.
            if (state.Status == Status.NotConnected)
            {
                var wasStatusDataAvailable = statusData != null;

                var oldDeviceStatus = DeviceStateInternal;

                lock (statusDataLock)
                {
                    statusData = null;
                    DeviceStateInternal = StatusData.NotInstalled;
                }

                ProcessStatusChange(!StatusDataEqual(oldDeviceStatus, DeviceStateInternal), wasStatusDataAvailable);

                return;
            }

            // Monitors start only once the app is known to be installed.
            StartMonitors();

            ReadAppStatuses(state);
        }

        private void ReadAppStatuses(StatusData installExtendedStatusData)
        {
            // The callback takes the state before the merge, updates under the lock, and reports
            // changes only after leaving it.
            acpMessageBroker.DispatchRequest<AvAppStatus>(Dalrotia.Acp.Messages.Request.Create("GET", "launcher.proxy.antivirus", "/app-statuses"),
                (appStatusesResponse) =>
                {
                    var deviceStatus = DeviceStateInternal;
                    var appStatusUpdated = false;
                    lock (statusDataLock)
                    {
                        if (appStatusesResponse.StatusCode != HttpStatusCode.OK)
                        {
                            Logger.Value.Warn("Could not read AV status. " + appStatusesResponse.StatusCode);
                        }

                        // Only a 200 response carrying data counts as fresh, and only then is the
                        // retry delay reset to the default.
                        if (appStatusesResponse.Payload?.Data != null && appStatusesResponse.StatusCode == HttpStatusCode.OK)
                        {
                            appStatusUpdated = UpdateFromAppStatuses(appStatusesResponse.Payload.Data);
                            currentRefreshTimeSpan = defaultRefreshTimeSpan;
                        }
                        else
                        {
                            // Fallbacks fill only what is still unknown: cached status data when
                            // none is in memory, and the cached device state when the state is
                            // missing or uninitialized.
                            if (statusData == null)
                            {
                                appStatusUpdated = ReadAvStatusFromCache();
                            }

                            if (DeviceStateInternal == null || DeviceStateInternal.Status == Status.NotInitialized)
                            {
                                appStatusUpdated |= ReadLastDeviceStatusFromCache();
                            }

                            // With neither a response, a cache nor a known state in memory, the
                            // state falls back to what the install check reported.
                            if (!appStatusUpdated && !(statusData != null && DeviceStateInternal is ExtendedStatusData))
                            {
                                DeviceStateInternal = new StatusData(installExtendedStatusData.Status);
                            }

                            // A 404 stops the retry cycle, so the next read waits for the
                            // launcher's resource notification. Other failures schedule a retry
                            // with the current delay and then lengthen it, giving 10 s, then 20 s,
                            // then 30 s with the default.
                            if (appStatusesResponse.StatusCode != HttpStatusCode.NotFound)
                            {
                                throttledRefreshDeviceStateHandler(currentRefreshTimeSpan);
                                currentRefreshTimeSpan = currentRefreshTimeSpan.Add(defaultRefreshTimeSpan);
                                Logger.Value.Debug("Delay reading status data");
                            }
                        }
                    }

                    // Both flags go to ProcessStatusChange outside the lock, so event handlers run
                    // without holding statusDataLock.
                    ProcessStatusChange(!StatusDataEqual(deviceStatus, DeviceStateInternal), appStatusUpdated);
                });
        }

        /// <summary>
        /// The lambda uses |= so every resource is applied even after an earlier one reported a
        /// change; the guard-password flag is re-read from the configuration file on each
        /// successful read.
        /// </summary>
        private bool UpdateFromAppStatuses(List<Dalrotia.Acp.Messages.JsonApi.Resource<AvAppStatus>> appStatuses)
        {
            bool statusUpdated = false;

            appStatuses.ForEach((data) => { statusUpdated |= UpdateAppStatus(data.Attributes); });

            statusUpdated |= UpdateConfigData(AvConfiguration.IsGuardPasswordProtected());
            
            return statusUpdated;
        }

        private bool UpdateAppStatus(AvAppStatus appStatus)
        {
            bool statusUpdated = false;
            // The first section received creates an empty container, and that creation already
            // counts as an update.
            if (statusData == null)
            {
                statusData = new AvStatusData(new AvLastScanResultData(0, new AvScanResultData()), new AvServicesStatusData(),
                    new AvGeneralInfoData(), new AvConfigData());
                statusUpdated = true;
            }

            // Each resource carries one section; section types not listed here are ignored.
            switch (appStatus.SectionValue)
            {
                case ModulesModel _:
                    {
                        statusUpdated |= AvStatusMapper.UpdateModules(statusData.Services, appStatus.SectionValue as ModulesModel);
                    }

                    break;
                case LastScanSection _:
                    {
                        statusUpdated |= AvStatusMapper.UpdateLastScan(statusData.LastScanResult, appStatus.SectionValue as LastScanSection);
                    }
                    break;
                case AboutModel _:
                    {
                        statusUpdated |=
                            AvStatusMapper.UpdateGeneralInfo(statusData.GeneralInfoData, appStatus.SectionValue as AboutModel);
                    }

                    break;
                // App state also replaces DeviceStateInternal; callers detect that change
                // separately by comparing their earlier snapshot with the new value.
                case AppStateModel _:
                    {
                        statusUpdated |= UpdateAppState(appStatus.SectionValue as AppStateModel);
                    }

                    break;
            }

            return statusUpdated;
        }

        /// <summary>
        /// Returns true only when the flag actually flips; without status data or config data
        /// nothing is stored.
        /// </summary>
        private bool UpdateConfigData(bool isGuardPasswordProtected)
        {
            if (statusData?.ConfigData == null)
            {
                return false;
            }

            if (statusData.ConfigData.GuardPasswordProtected != isGuardPasswordProtected)
            {
                statusData.ConfigData.GuardPasswordProtected = isGuardPasswordProtected;
                return true;
            }

            return false;
        }

        /// <summary>
        /// If the systray status changes but the device state does not, this still returns true; if
        /// only the state changes, it returns the result of the state comparison.
        /// </summary>
        private bool UpdateAppState(AppStateModel appStateModel)
        {
            ExtendedStatusData newAppStateData = new ExtendedStatusData(AvStatusConverter.GetServiceModelStatusFromString(appStateModel.Status),
                appStateModel.ActionId);

            // An uninitialized state reported by the app is ignored, which keeps both the previous
            // state and the systray status.
            if (newAppStateData.Status == Status.NotInitialized)
            {
                return false;
            }

            var statusChanged = !StatusDataEqual(DeviceStateInternal, newAppStateData);

            DeviceStateInternal = newAppStateData;

            var newSystrayStatus = AvStatusConverter.GetSystrayStatus(appStateModel);

            if (statusData.Services.SystrayStatus != newSystrayStatus)
            {
                statusData.Services.SystrayStatus = newSystrayStatus;
                return true;
            }

            return statusChanged;
        }

        /// <summary>
        /// Two extended states are equal only when both status and message id match; if either side
        /// is a plain StatusData, only Status is compared and message ids are ignored.
        /// </summary>
        private bool StatusDataEqual(StatusData oldStatusData, StatusData newStatusData)
        {
            var extendedOldStatus = oldStatusData as ExtendedStatusData;
            var extendedNewStatus = newStatusData as ExtendedStatusData;

            if (extendedOldStatus != null && extendedNewStatus != null)
            {
                return extendedOldStatus.Status == extendedNewStatus.Status && extendedOldStatus.StatusMessageId == extendedNewStatus.StatusMessageId;
            }

            return oldStatusData.Status == newStatusData.Status;
        }

        /// <summary>
        /// Restores the persisted device state as a new ExtendedStatusData; returns false when
        /// nothing is stored or the stored text does not deserialize.
        /// </summary>
        private bool ReadLastDeviceStatusFromCache()
        {
            string lastDeviceStatusJson = dataStorage.GetApplicationProperty("LastDeviceStatus");
            if (lastDeviceStatusJson == null)
            {
                return false;
            }

            var lastDeviceStatus = ServiceStack.Text.JsonSerializer.DeserializeFromString<ExtendedStatusData>(lastDeviceStatusJson);
            if (lastDeviceStatus == null)
            {
                return false;
            }

            DeviceStateInternal = new ExtendedStatusData(lastDeviceStatus.Status, lastDeviceStatus.StatusMessageId);

            return true;
        }

        /// <summary>
        /// Replaces statusData with the persisted snapshot; returns false when nothing is stored or
        /// it does not deserialize.
        /// </summary>
        private bool ReadAvStatusFromCache()
        {
            string lastAvStatusJson = dataStorage.GetApplicationProperty("LastAvStatus");
            if (lastAvStatusJson == null) return false;

            var lastStatusData = ServiceStack.Text.JsonSerializer.DeserializeFromString<AvStatusData>(lastAvStatusJson);
            if (lastStatusData == null) return false;

            statusData = lastStatusData;

            return true;
        }

        /// <summary>
        /// Mirrors memory into storage, and an absent value deletes its key so a later fallback
        /// cannot restore it. A plain StatusData is stored with message id -1, and an Initializing
        /// state is not persisted at all.
        /// </summary>
        private void UpdateStateInCache()
        {
            if (statusData != null)
            {
                string statusDataJson = ServiceStack.Text.JsonSerializer.SerializeToString(statusData);
                dataStorage.SetApplicationProperty("LastAvStatus", statusDataJson);
            }
            else
            {
                dataStorage.DeleteApplicationProperty("LastAvStatus");
            }

            if (DeviceStateInternal != null && DeviceStateInternal.Status != Status.Initializing)
            {
                string statusDataJson = ServiceStack.Text.JsonSerializer.SerializeToString(DeviceStateInternal as ExtendedStatusData ??
                                                                              new ExtendedStatusData(DeviceStateInternal.Status, -1));
                dataStorage.SetApplicationProperty("LastDeviceStatus", statusDataJson);
            }
            else
            {
                dataStorage.DeleteApplicationProperty("LastDeviceStatus");
            }
        }

        private void StartMonitors()
        {
            if (monitorsStarted)
            {
                return;
            }

            // The flag is set before the watcher starts, so a failed start is not retried on later
            // refreshes.
            monitorsStarted = true;
            StartConfigurationMonitor();
        }

        private void StartConfigurationMonitor()
        {
            configurationMonitor.FileChanged += OnConfigurationFileChanged;

            var started = configurationMonitor.Start(AvProductInfo.ConfigurationFilePath, null);

            if (started)
            {
                Logger.Value.Debug("Av configuration monitor started. Path: {0}, filter: {1}", configurationMonitor.WatchedPath, configurationMonitor.WatchedFilter);

            }
            else
            {
                Logger.Value.Error("Av configuration monitor failed to start. Possibly directory does not exist: \"{0}\".", AvProductInfo.ConfigurationFilePath);
            }
        }

        /// <summary>
        /// Only the guard-password flag is re-read. A change raises DeviceStatusChanged without
        /// rewriting the cache.
        /// </summary>
        private void OnConfigurationFileChanged(object sender, EventArgs e)
        {
            if (UpdateConfigData(AvConfiguration.IsGuardPasswordProtected()))
            {
                OnDeviceStatusChanged(EventArgs.Empty);
            }
        }

        private void OnReceiveResourceLocationNotification(Dalrotia.Acp.Messages.JsonApi.Notification<ResourceLocation> notification)
        {
            if (notification.Verb != "POST")
            {
                return;
            }

            var resourceLocation = notification.Payload?.Data?.Attributes;
            if (resourceLocation == null)
            {
                return;
            }

            // The launcher announcing the antivirus app-statuses resource triggers a refresh,
            // which restarts reading after a 404 ended the retry cycle.
            if (resourceLocation.Host == "antivirus" && resourceLocation.Path == "/app-statuses")
            {
                throttledRefreshDeviceStateHandler(currentRefreshTimeSpan);
            }
        }

        private void OnReceiveAvStatusNotification(Dalrotia.Acp.Messages.JsonApi.Notification<AvAppStatus> statusNotification)
        {
            // Only creations and updates are merged; other verbs are ignored.
            if (statusNotification.Verb != "POST" && statusNotification.Verb != "PUT")
            {
                return;
            }

            if (statusNotification.Payload?.Data?.Attributes == null)
            {
                return;
            }

            StatusData currentDeviceStatus;
            bool appStatusUpdated;

            // The snapshot and the merge share one lock; the comparison and the events follow
            // outside it.
            lock (statusDataLock)
            {
                currentDeviceStatus = DeviceStateInternal;
                appStatusUpdated = UpdateAppStatus(statusNotification.Payload.Data.Attributes);
            }

            ProcessStatusChange(!StatusDataEqual(currentDeviceStatus, DeviceStateInternal), appStatusUpdated);
        }

        /// <summary>
        /// Changed status data raises DeviceStatusChanged and then persists both values; a changed
        /// state raises DeviceStateChanged with the current state. Both can fire for one update,
        /// the status event first.
        /// </summary>
        private void ProcessStatusChange(bool serviceModelStatusChanged, bool appStatusChanged)
        {

            if (appStatusChanged)
            {
                OnDeviceStatusChanged(EventArgs.Empty);

                UpdateStateInCache();
            }

            if (serviceModelStatusChanged)
            {
                OnDeviceStateChanged(new StatusChangedEventArgs<StatusData>(DeviceStateInternal));
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the configuration file watcher owned by this instance.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                configurationMonitor.Dispose();
            }
        }
    }
}
