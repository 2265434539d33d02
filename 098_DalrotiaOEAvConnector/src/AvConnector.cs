/*
 * Tracks the state of an installed antivirus product and reports it to the rest of the service.
 * Refreshes are triggered by ACP activity notifications, configuration-file and restart-pending
 * watchers, a one-shot retry timer and reads of DeviceState. All of them go through CanGetAvState
 * and then RefreshDeviceState, which under a lock on this loads status from the cache or the
 * product reporter and stores it. Change events and session notifications are then raised outside
 * that lock. While reading status, GetAvStatusData also forwards new product events to the backend
 * and keeps the last acknowledged event id in data storage. Start must run before refreshes reach
 * the product, because CanGetAvState refuses until the started flag is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Dalrotia.Acp;
using Dalrotia.OE.AvConnector.Extensions;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;
using EventArgs = System.EventArgs;

namespace Dalrotia.OE.AvConnector
{
    /// <summary>
    /// MEF exports the same instance under three contracts, so the service host, status consumers
    /// and connector users all share one state.
    /// </summary>
    [Export(typeof(IServiceModule))]
    [Export(typeof(IServiceStatusProvider))]
    [Export(typeof(IAvConnector))]
    public class AvConnector : DesktopApplicationConnector, IServiceModule, IAvConnector
    {
        /// <summary>
        /// Milliseconds; used both as the retry timer period and as the throttle window in
        /// LastStatusChangeWasTooRecent.
        /// </summary>
        private const int StatusChangedNotificationInterval = 2000; // 2 seconds
        /// <summary>
        /// One-shot timer (AutoReset is false): each time it is enabled it produces exactly one
        /// RefreshDeviceState call, and it is re-armed whenever a refresh is refused.
        /// </summary>
        private readonly System.Timers.Timer statusChangedTimer;
        private readonly IAvStatusReporterFactory avStatusReporterFactory;
        private readonly ISessionManager sessionManager;
        private readonly IMessageBroker messageBroker;
        private readonly FileWatcher configurationMonitor;
        private readonly AvRestartPendingMonitor restartMonitor;
        private readonly IBackendConnectionStateProvider backendConnectionStateProvider;
        private readonly IAcpMessageBroker acpMessageBroker;

        private bool disposed;
        /// <summary>
        /// Environment.TickCount taken at the start of the last refresh; 0 means no throttling
        /// applies (see ResetCheckTimer).
        /// </summary>
        private int lastStatusCheckTickCount;
        /// <summary>
        /// Stays false until the DeviceState setter first runs; while false, CanGetAvState only
        /// requires an active user session.
        /// </summary>
        private bool deviceStateInitialized;
        private ServiceModel.Status deviceState;
        /// <summary>
        /// Status-relevant event last seen by StatusHasChanged; a different event id forces the
        /// reporter to be queried again.
        /// </summary>
        private ServiceEvent lastCheckedEvent;
        private IDataStorage dataStorage;
        /// <summary>
        /// Product id from the latest non-null status, passed to the reporter factory on every
        /// Create call.
        /// </summary>
        private int currentProductId;
        private bool started;

        /// <summary>
        /// -1 means not yet loaded; the LastEventId property lazily fills it from data storage.
        /// </summary>
        private long lastEventId = -1;
        /// <summary>
        /// Guards StartMonitors so the watcher event handlers are attached and started only once.
        /// </summary>
        private bool monitorsStarted;
        private ServiceStatus<AvStatusData> avServiceStatusData;
        /// <summary>
        /// Set by the AvServiceStatusData setter even when null is assigned, so it separates "never
        /// refreshed" from "refreshed with no data".
        /// </summary>
        private bool avServiceStatusDataInitialized;

        [ImportingConstructor]
        public AvConnector(
            IAvStatusReporterFactory avStatusReporterFactory,
            IDesktopApplications desktopApplications,
            ISessionManager sessionManager,
            IMessageBroker messageBroker,
            IBackendConnectionStateProvider backendConnectionStateProvider,
            IAcpMessageBroker acpMessageBroker)
            : base(desktopApplications, "antivirus", sessionManager)
        {
            deviceStateInitialized = false;
            this.avStatusReporterFactory = avStatusReporterFactory;
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            this.backendConnectionStateProvider = backendConnectionStateProvider;
            this.acpMessageBroker = acpMessageBroker;

            // With AutoReset off, a timer that keeps being re-armed yields one attempt every 2
            // seconds, not overlapping periodic ticks.
            statusChangedTimer = new System.Timers.Timer(StatusChangedNotificationInterval) { AutoReset = false };
            statusChangedTimer.Elapsed += StatusChangedTimerOnElapsed;

            // Fires when the watched configuration file is created, modified or changes size.
            configurationMonitor = new FileWatcher (new EventAggregator<FileSystemEventArgs>(), ListenFileEnum.CreatedOrModified | ListenFileEnum.ChangedSize);
            restartMonitor = new AvRestartPendingMonitor(AvProductInfo.ConfigurationDirectory);

            // Activity notifications arrive from the constructor on, but until Start sets started
            // they only re-arm the retry timer, because CanGetAvState refuses.
            this.acpMessageBroker.CreateSubscription<WinAvEvent>(
                new ResourceLocation{Host = "antivirus", Path = "/activities"},
                OnNewStatusEvent);
        }

        internal IDataStorage DataStorage
        {
            // Created lazily on first use; assigning the setter replaces the storage used for the
            // cache and the event id.
            get => dataStorage ?? (dataStorage = new DataStorage());
            set => dataStorage = value;
        }

        public ServiceStatus<AvStatusData> AvServiceStatusData
        {
            get => avServiceStatusData;
            // Assigning also marks the status as initialized, which enables change detection in
            // UpdateStatusData and GetAvStatusData.
            private set
            {
                avServiceStatusData = value;
                avServiceStatusDataInitialized = true;
            }
        }

        private void OnNewStatusEvent(Acp.Messages.JsonApi.Notification<WinAvEvent> winAvEventNotification)
        {
            TryRefreshDeviceState(winAvEventNotification);
        }

        /// <summary>
        /// Returns true when exactly one side is null or both are present with different checksums.
        /// Two nulls count as unchanged, e.g. checksums 17 and 17 give false and 17 and 18 give
        /// true.
        /// </summary>
        private bool HasStatusDataChanged(ServiceStatus<AvStatusData> oldServiceStatusData,
            ServiceStatus<AvStatusData> newServiceStatusData)
        {
            if (oldServiceStatusData == null && newServiceStatusData != null ||
                (oldServiceStatusData != null && newServiceStatusData == null) ||
                ((oldServiceStatusData != null && oldServiceStatusData.CheckSum != newServiceStatusData.CheckSum)))
            {
                return true;
            }

            return false;
        }

        public override ServiceModel.Status DeviceState
        {
            get
            {
                // Reading the property triggers a refresh, which may be throttled or deferred to
                // the timer, so the returned value can be the previous one.
                RefreshDeviceState();
                return deviceState;
            }
            protected set
            {
                Logger.Value.Debug("Set AV DeviceState to {0}", value);
                deviceState = value;
                deviceStateInitialized = true;
            }
        }

        public string Name => nameof(AvConnector);

        /// <summary>
        /// Order matters: handlers are registered and started is set before the first refresh. A
        /// cache hit arms the timer so that live product data follows about 2 seconds later. A
        /// cache miss falls straight through to the product inside RefreshDeviceState, bypassing
        /// CanGetAvState.
        /// </summary>
        public bool Start()
        {
            ProcessProtectionSynchronizer.Update();

            RegisterMessages();

            started = true;
            if (RefreshDeviceState(
                    DeviceStateSource.Cache, false, null) == DeviceStateSource.Cache)
            {
                statusChangedTimer.Enabled = true; // triggers and updates device state
            }

            return true;
        }

        /// <summary>
        /// Clearing the tick count makes the next CanGetAvState skip the "too recent" check.
        /// </summary>
        internal void ResetCheckTimer()
        {
            lastStatusCheckTickCount = 0;
        }

        private void RegisterMessages()
        {
            // Message descriptors are registered before the handlers that receive those messages.
            MessageSerializer.RegisterMessages(AvConnectorMessages.MessageDescriptors);
            messageBroker.RegisterMessageHandler(HandleGetStatus, "AV.SERVICE.GETSTATUS.GET");
            messageBroker.RegisterMessageHandler(HandleSetStatus, "AV.SERVICE.SETSTATUS");
        }

        private void HandleSetStatus(Message message, Session session, MessageAcl messageAcl)
        {
            // Other commands are ignored without any response.
            if (message.Command != "AV.SERVICE.SETSTATUS")
            {
                return;
            }

            string responseCommand;

            // A denied request is answered without creating a reporter or touching the product.
            if (messageAcl == MessageAcl.Denied)
            {
                responseCommand = $"{message.Command}.ACCESS_DENIED";
            }
            else
            {
                // A fresh reporter is created for each call with the current install location and
                // product id, and it is disposed right after use.
                using (var avServiceAdapter = avStatusReporterFactory.Create(InstallLocation, currentProductId))
                {
                    // GetSetStatusData yields null when the message is not the typed form; that
                    // null is passed on to SetStatus unchanged.
                    avServiceAdapter.SetStatus(GetSetStatusData(message));
                }

                responseCommand = $"{message.Command}.SUCCEEDED";
            }

            // Both the denied and the succeeded branch reply with a response bound to the request
            // id.
            var responseMessage = Message.CreateResponse(message.Id, responseCommand);
            messageBroker.DispatchResponseAsync(responseMessage, session);
        }

        private AvServicesStatusData GetSetStatusData(Message message)
        {
            var typedMessage = message as Message<AvServicesStatusData>;

            return typedMessage?.Parameters;
        }

        private void HandleGetStatus(Message message, Session session, MessageAcl messageAcl)
        {
            if (message.Command != "AV.SERVICE.GETSTATUS.GET")
            {
                return;
            }

            // Answers with the stored status and does not refresh first; before any refresh the
            // payload is null.
            DispatchAvServiceStatusMessage(message.Id, AvServiceStatusData, session);
        }

        /// <summary>
        /// A message id turns the status into a response to that request; a null id sends an
        /// unsolicited notification, as ProcessStatusChange does for the active session. The status
        /// payload may be null.
        /// </summary>
        private void DispatchAvServiceStatusMessage(
            string messageId,
            ServiceStatus<AvStatusData> serviceStatusData,
            Session session)
        {
            Logger.Value.Debug("Dispatching new av service status...");
            var statusData = serviceStatusData?.Status;

            if (messageId != null)
            {
                var rs = Message.CreateResponse(messageId, "AV.SERVICE.GETSTATUS.SUCCESS", statusData);
                messageBroker.DispatchResponseAsync(rs, session);
            }
            else
            {
                var m = Message.CreateNotification("AV.SERVICE.GETSTATUS.SUCCESS", statusData);
                messageBroker.DispatchNotificationAsync(m, session);
            }
        }

        private void StartConfigurationMonitor()
        {
            // The handler is attached before Start so no early change is missed.
            configurationMonitor.FileChanged += OnConfigurationFileChanged;
            if (configurationMonitor.Start(AvProductInfo.ConfigurationFilePath))
            {
                Logger.Value.Debug("Av configuration monitor started. Path: {0}, filter: {1}",
                    configurationMonitor.WatchedPath, configurationMonitor.WatchedFilter);
            }
            else
            {
                // A failed start is only logged; monitorsStarted is already true, so no later
                // refresh retries it.
                Logger.Value.Error("Av configuration monitor failed to start. Possibly directory does not exist: \"{0}\".",
                    AvProductInfo.ConfigurationFilePath);
            }
        }

        private void StartRestartMonitor()
        {
            restartMonitor.RestartRequired += OnRestartRequiredStateChanged;
            restartMonitor.StartFileWatcher();
        }

        /// <summary>
        /// Called on every refresh path while the product is installed; only the first call has
        /// effect.
        /// </summary>
        private void StartMonitors()
        {
            if(!monitorsStarted)
            {
                monitorsStarted = true;
                StartConfigurationMonitor();
                StartRestartMonitor();
            }
        }

        /// <summary>
        /// When the product is not installed, the cached status is removed so that a later Start
        /// cannot show stale data from the cache.
        /// </summary>
        protected override void RefreshDeviceState()
        {
            if (IsInstalled())
            {
                StartMonitors();
            }
            else
            {
                DataStorage.RemoveApplicationProperty("LastAvStatus");
            }

            TryRefreshDeviceState(false, null);
        }

        /// <summary>
        /// The notification payload is converted to a ServiceEvent and its message text is filled
        /// in. It is then passed on so GetAvStatusData uses it as the newest event instead of
        /// asking the reporter.
        /// </summary>
        private bool TryRefreshDeviceState(Acp.Messages.JsonApi.Notification<WinAvEvent> newEvent)
        {
            if (IsInstalled())
            {
                StartMonitors();
            }

            var avEvent = newEvent.Payload.Data.Attributes.ToServiceEvent();
            var formatter = new EventMessageFormatter();
            formatter.UpdateServiceEventMessage(avEvent);

            return TryRefreshDeviceState(false, avEvent);
        }


        /// <summary>
        /// Returns true only when the product was queried; otherwise the one-shot timer is armed so
        /// the same refresh is retried about 2 seconds later.
        /// </summary>
        private bool TryRefreshDeviceState(bool configurationFileHasChanged, ServiceEvent avEvent)
        {
            if (CanGetAvState())
            {
                RefreshDeviceState(DeviceStateSource.Product, configurationFileHasChanged, avEvent);
                return true;
            }

            statusChangedTimer.Enabled = true;
            return false;
        }

        private DeviceStateSource RefreshDeviceState(
            DeviceStateSource requestedSource,
            bool configurationFileHasChanged,
            ServiceEvent avEvent)
        {
            bool statusHasChanged;
            bool serviceModelStatusChanged;
            ServiceModel.Status serviceModelStatus;
            ServiceStatus<AvStatusData> newAvStatusData = null;
            DeviceStateSource source;

            // Monitor locks are reentrant, so the nested lock (this) in GetAvStatusData on the
            // same thread does not block.
            lock (this) // update data atomically
            {
                // Stamped before the product is queried, so the throttle window counts from the
                // start of this refresh.
                lastStatusCheckTickCount = Environment.TickCount;

                if (requestedSource == DeviceStateSource.Cache)
                {
                    // The cache is read only when asked for; a null result from it falls through
                    // to the product below.
                    newAvStatusData = GetStatusFromCache();
                }

                if (newAvStatusData != null)
                {
                    source = DeviceStateSource.Cache;
                }
                else
                {
                    newAvStatusData = GetAvStatusData(configurationFileHasChanged, avEvent);
                    source = DeviceStateSource.Product;
                }

                UpdateStatusData(newAvStatusData, out statusHasChanged, out serviceModelStatusChanged, out serviceModelStatus);
            }

            // Events and notifications are raised after the lock is released, using values
            // captured inside it.
            ProcessStatusChange(statusHasChanged, serviceModelStatusChanged, serviceModelStatus, newAvStatusData);
            return source;
        }

        private void UpdateStatusData(ServiceStatus<AvStatusData> newAvStatusData,
            out bool statusHasChanged, out bool serviceModelStatusChanged, out ServiceModel.Status serviceModelStatus)
        {
            // Compared before the property is overwritten. On the very first update the flag is
            // still false, so the first status never counts as a change.
            statusHasChanged = avServiceStatusDataInitialized && HasStatusDataChanged(AvServiceStatusData, newAvStatusData);
            AvServiceStatusData = newAvStatusData;
            serviceModelStatus = GetDeviceStatus(newAvStatusData);
            // Compared against the field before the DeviceState setter replaces it; the setter
            // also marks the device state as initialized.
            serviceModelStatusChanged = serviceModelStatus != deviceState;
            DeviceState = serviceModelStatus;

            UpdateProductInfo(newAvStatusData);
        }

        private void UpdateProductInfo(ServiceStatus<AvStatusData> newAvStatusData)
        {
            // A null status leaves the previous product id in place.
            if (newAvStatusData != null)
            {
                var productId = newAvStatusData.Status.GeneralInfoData.AvProductID;
                currentProductId = productId;
            }
        }

        private void ProcessStatusChange(
            bool statusHasChanged,
            bool serviceModelStatusChanged,
            ServiceModel.Status serviceModelStatus,
            ServiceStatus<AvStatusData> newAvStatusData)
        {
            // A data change raises DeviceStatusChanged and pushes the new status to the active
            // session; a change of the derived state raises DeviceStateChanged separately.
            if (statusHasChanged)
            {
                OnDeviceStatusChanged(EventArgs.Empty);
                DispatchAvServiceStatusMessage(null, newAvStatusData, sessionManager.GetActiveSession());
            }

            if (serviceModelStatusChanged)
            {
                Logger.Value.Debug("DeviceStateChanged to {0}", serviceModelStatus);
                OnDeviceStateChanged(
                    new StatusChangedEventArgs<ServiceModel.Status>(serviceModelStatus));
            }
        }

        /// <summary>
        /// Checks run in order: not started means no. Before the first device state exists, only an
        /// active user session is required, skipping the startup, throttle and update checks. After
        /// that, Windows startup, the throttle window and a running update or uninstallation each
        /// block the query.
        /// </summary>
        private bool CanGetAvState()
        {
            if (!DesktopApplications.IsStarted || !started)
            {
                return false;
            }

            // Without this we are unable to get state when starting the computer because the user is not logged in.
            if (!deviceStateInitialized)
            {
                return SessionUtils.HasActiveUserSession();
            }
            
            if (IsWindowsStarting())
            {
                return false;
            }

            if (LastStatusChangeWasTooRecent())
            {
                return false;
            }

            if (AvProductInfo.IsAvUpdateOrUninstallationRunning())
            {
                Logger.Value.Debug("Uninstallation or update is running.");
                return false;
            }

            return true;
        }

        private bool LastStatusChangeWasTooRecent()
        {
            // For example, a last check at tick 10000 and a current tick of 11500 give 1500, which
            // is at most 2000, so the check is refused; a stored 0 never blocks.
            return (lastStatusCheckTickCount != 0
                    && Environment.TickCount - lastStatusCheckTickCount
                    <= StatusChangedNotificationInterval);
        }

        /// <summary>
        /// Precedence: no status gives Failure, and a pending reboot outranks the systray state.
        /// The systray state alone then decides Secured or Unprotected.
        /// </summary>
        private ServiceModel.Status GetDeviceStatus(ServiceStatus<AvStatusData> serviceStatus)
        {
            if (serviceStatus == null)
            {
                return ServiceModel.Status.Failure;
            }

            if (restartMonitor.IsRebootPending())
            {
                return ServiceModel.Status.ProtectionRebootNeeded;
            }

            if (serviceStatus.Status.Services.SystrayStatus != AvStatusData.ServicesData.SystrayStateEnum.SystrayNotRun)
            {
                return ServiceModel.Status.Secured;
            }

            return ServiceModel.Status.Unprotected;
        }

        private void StatusChangedTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // Takes the full path, including the installed check and the cache cleanup.
            RefreshDeviceState();
        }

        private void OnConfigurationFileChanged(object sender, EventArgs e)
        {
            // The true flag makes GetAvStatusData query the reporter even if no new event was
            // seen.
            ProcessProtectionSynchronizer.Update();
            TryRefreshDeviceState(true, null);
        }

        private void OnRestartRequiredStateChanged(object sender, WinCore.Interface.EventArgs<bool> e)
        {
            TryRefreshDeviceState(false, null);
        }

        /// <summary>
        /// Returns null when the product is not installed or the reporter fails. Otherwise it
        /// returns either the stored status or fresh reporter data, and also publishes new events
        /// and updates the cache as side effects.
        /// </summary>
        public ServiceStatus<AvStatusData> GetAvStatusData(bool configurationFileHasChanged, ServiceEvent avEvent = null)
        {
            if (!IsInstalled())
            {
                return null;
            }

            var wasInEventTimeline = false;

            lock (this)
            {
                using (var avStatusReporter = avStatusReporterFactory.Create(InstallLocation, currentProductId))
                {
                    var lastEvent = avEvent ?? avStatusReporter.GetLastEvent();

                    // With no baseline yet, the newest event becomes the baseline and is treated
                    // as next in line.
                    if (LastEventId == -1)
                    {
                        LastEventId = lastEvent?.EventId ?? -1;
                        wasInEventTimeline = true;
                    }
                    else
                    {
                        // If the stored id is ahead of the product's newest event, e.g. stored 500
                        // and newest 12, the baseline drops to 11. Event 12 then counts as the
                        // next one and is published.
                        if (lastEvent != null && LastEventId > lastEvent.EventId)
                        {
                            LastEventId = lastEvent.EventId - 1;
                        }

                        // Only an incoming event that directly follows the baseline is published
                        // alone; otherwise the reporter is asked for every newer event.
                        if (avEvent != null 
                            && avEvent.EventId == LastEventId + 1)
                        {
                            wasInEventTimeline = true;
                        }
                    }

                    var statusData = AvServiceStatusData;

                    // The reporter is queried only on a configuration change, a new
                    // status-relevant event or an invalid stored status. Because of
                    // short-circuiting, StatusHasChanged (and its lastCheckedEvent update) does
                    // not run when the configuration flag is set.
                    if (configurationFileHasChanged
                        || StatusHasChanged(avStatusReporter, avEvent)
                        || !IsStatusDataValid(statusData))
                    {
                        if (!TryGetAvStatusData(out statusData, avStatusReporter))
                        {
                            // Returning here skips event publishing and the cache write.
                            return null;
                        }
                    }

                    PublishEvents(avStatusReporter, wasInEventTimeline ? avEvent : null);

                    // The fresh data is compared with the stored status, which UpdateStatusData
                    // has not yet replaced. The cache is written only on a real change after the
                    // first initialization.
                    if (avServiceStatusDataInitialized
                        && HasStatusDataChanged(statusData, AvServiceStatusData))
                    {
                        var serializedData = JsonSerializer.SerializeToString(statusData.Status);

                        Logger.Value.Debug("AV status data: {0}", statusData == null ? "null" : serializedData);
                        UpdateStateInCache(serializedData);
                    }

                    return statusData;
                }
            }
        }

        private bool IsStatusDataValid(ServiceStatus<AvStatusData> statusData)
        {
            if (statusData == null 
                || statusData.Status.GeneralInfoData.VDFVersion == "0.0.0.0")
                
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception from the reporter is logged and turned into false with a null status.
        /// </summary>
        private bool TryGetAvStatusData(out ServiceStatus<AvStatusData> statusData,
            IAvStatusReporter statusReporter)
        {
            try
            {
                statusData = statusReporter.GetStatus();
                return true;
            }
            catch (Exception exception)
            {
                Logger.Value.Error(exception, "Not possible to get AvStatusData from AvStatusReporter.");
                statusData = null;
                return false;
            }
        }

        /// <summary>
        /// A missing event, or one with SourceId 5, is replaced by the reporter's last
        /// status-relevant event. With none available, it reports a change only if an event had
        /// been seen before. Otherwise a different event id, e.g. 41 after 40, records the event
        /// and reports a change.
        /// </summary>
        private bool StatusHasChanged(IAvStatusReporter reporter, ServiceEvent lastEvent)
        {
            // There are events not represented by the AvStatusData and updating doesn't
            // produce a different result. Update the status manually in such cases.
            if (lastEvent == null || lastEvent.SourceId == 5)
            {
                lastEvent = reporter.GetLastStatusRelevantEvent();
            }

            if (lastEvent == null)
            {
                return lastCheckedEvent != null;
            }


            if (AvServiceStatusData == null
                || lastCheckedEvent == null
                || lastEvent.EventId != lastCheckedEvent.EventId)
            {
                lastCheckedEvent = lastEvent;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Nothing is sent while the user cannot authenticate or while no baseline id exists. A
        /// single passed event is sent by itself; otherwise all events newer than LastEventId are
        /// read, filtered and sent.
        /// </summary>
        internal void PublishEvents(IAvStatusReporter reporter, ServiceEvent avEvent = null)
        {
            if (!backendConnectionStateProvider.CanUserAuthenticate)
            {
                return;
            }

            if (LastEventId < 0)
            {
                return;
            }

            List<ServiceEvent> events;

            if (avEvent == null)
            {
                events = reporter.GetNewerEvents(LastEventId);
            }
            else
            {
                events = new List<ServiceEvent> { avEvent };
            }

            events = ExtractRelevantEvents(events);

            if (events.Any())
            {
                SendEventsAsync(events);
            }
        }

        private void SendEventsAsync(List<ServiceEvent> events)
        {
            // Runs on a thread pool thread. When offline, these events are dropped and a reconnect
            // handler is attached. LastEventId is not advanced, so a later refresh can read them
            // again from the reporter.
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (backendConnectionStateProvider.ConnectionState != ConnectionState.Connected)
                {
                    // wait for online state
                    backendConnectionStateProvider.ConnectionStateChanged +=
                        RefreshStatusAfterReconnect;
                    return;
                }

                var eventMessage = Message.CreateRequest("EVENT.NEW", events);
                var successMessageHandler = new CallbackMessageHandler((message, session, messageAcl) =>
                {
                    if (message.Command != "EVENT.NEW.SUCCESS")
                    {
                        return;
                    }

                    // The baseline advances only on an acknowledged send, to the highest id in the
                    // batch, and is persisted by the setter.
                    var maxEvent = events.Aggregate((agg, next) => next.EventId > agg.EventId ? next : agg);
                    LastEventId = maxEvent.EventId;
                });

                messageBroker.DispatchRequestAsync(eventMessage, sessionManager.GetActiveSession(), successMessageHandler);
            });
        }

        private List<ServiceEvent> ExtractRelevantEvents(IEnumerable<ServiceEvent> serviceEvents)
        {
            // Keeps events whose TypeId is above 1 or whose SourceId is 4.
            return serviceEvents.Where(e => e.TypeId > 1 
                                            || e.SourceId == 4).ToList();
        }

        private void RefreshStatusAfterReconnect(object sender, StatusChangedEventArgs<ConnectionState> eventArgs)
        {
            // update the status if online again
            if (eventArgs.NewStatus == ConnectionState.Connected)
            {
                // The handler detaches itself on the first Connected state so that one send
                // attempt leads to one refresh.
                backendConnectionStateProvider.ConnectionStateChanged -= RefreshStatusAfterReconnect;
                RefreshDeviceState();
            }
        }

        private ServiceStatus<AvStatusData> GetStatusFromCache()
        {
            // A missing property or a deserialization that yields null both return null, which
            // makes RefreshDeviceState fall back to the product.
            var lastStatus = DataStorage.GetApplicationProperty("LastAvStatus");

            if (lastStatus == null)
            {
                return null;
            }

            var statusData = JsonSerializer.DeserializeFromString<AvStatusData>(lastStatus);

            if (statusData != null)
            {
                return new ServiceStatus<AvStatusData>(statusData);
            }

            return null;
        }

        private void UpdateStateInCache(string serializedStatus)
        {
            DataStorage.SetApplicationProperty("LastAvStatus", serializedStatus);
        }

        /// <summary>
        /// For example, an uptime of 2 minutes with the process started 10 seconds ago returns
        /// true; an uptime of 4 minutes returns false regardless of process age.
        /// </summary>
        private bool IsWindowsStarting()
        {
            // This machine has been started up not later than 3 minutes ago.
            if (WindowsInfo.GetWindowsUpTime() < TimeSpan.FromMinutes(3))
            {
                // The current AV service process started not later than 30 seconds ago during the Windows startup.
                return ProcessUtils.ProcessStartTime.Value.Add(TimeSpan.FromSeconds(30)) > DateTime.Now;
            }
            
            return false;
        }

        public long LastEventId
        {
            // A missing or unparseable stored value leaves -1, so storage is read again on the
            // next access.
            get
            {
                if (lastEventId < 0)
                {
                    // parse last eventid from database
                    if (!long.TryParse(DataStorage.GetApplicationProperty("LastAvEventId"), out lastEventId))
                    {
                        lastEventId = -1;
                    }
                }

                return lastEventId;
            }
            set
            {
                lastEventId = value;
                // Every assignment is written to storage as a decimal string so the baseline
                // survives restarts.
                DataStorage.SetApplicationProperty("LastAvEventId", value.ToString());
            }
        }

        public bool Stop()
        {
            Logger.Value.Debug("AvConnector stopped.");
            return true;
        }

        public void OnSessionChange(int sessionId, System.ServiceProcess.SessionChangeReason reason)
        {
        }

        public override IServiceStatus GetServiceStatus()
        {
            // Before any status has been stored, the default NoChangeServiceStatus is returned
            // instead of null.
            return avServiceStatusDataInitialized ? AvServiceStatusData : (IServiceStatus)default(NoChangeServiceStatus);
        }

        public string GetInstallLocation()
        {
            // Falls back to the product's own path when the base class finds no install location.
            return base.GetInstallLocation() ?? AvProductInfo.Path;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless; the monitors and the timer are released
        /// only when called with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    configurationMonitor?.Dispose();
                    restartMonitor?.Dispose();

                    statusChangedTimer.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Reports where RefreshDeviceState actually got its data; Start compares it with Cache to
        /// decide whether to arm the timer.
        /// </summary>
        private enum DeviceStateSource
        {
            Cache = 0,
            Product = 1
        }
    }
}
