/*
 * Keeps the backend app-instance records for this device in step with the status of locally
 * monitored services. Start queues Initialize, which needs a valid active session and a device id,
 * then moves the status from ReadyToInitialize to Initializing, loads the device's backend app
 * instances into a prototype-keyed map, subscribes to backend resource events and local
 * service-status events, and runs a full sync that creates, updates or deletes backend records.
 * The event handlers block in WaitUntilInitialized until a manual-reset event is set, then change
 * the shared map and send asynchronous requests whose callbacks correct the map. Failures schedule
 * a retry through a lazily created one-shot timer, and device-id changes, session changes and
 * reconnects start another initialization pass.
 */
using DeploymentState = Dalrotia.OE.ServiceHost.Deploy.DeploymentCompletedStates;
using Dalrotia.Acp.Caching.LiteDb;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.ServiceHost.RemoteResources.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Lazy = Dalrotia.OE.WinCore.Lazy<Dalrotia.OE.WinCore.Interface.ILogger>;

namespace Dalrotia.OE.ServiceHost
{
    using LicenseType = Dalrotia.Acp.Resources.ConnectServices.LicenseType;
    /// <summary>
    /// Synchronizes the service status of the local services with the app instances which are 
    /// registered in the Dalrotia POMS infrastructure for the current device.
    /// </summary>
    [Export(typeof(IServiceModule))]
    public class AppInstanceSynchronizer : IServiceModule, IDisposable
    {
        /// <summary>
        /// Chosen in Start: Synchronous runs Initialize on the caller's thread, Asynchronous queues
        /// it on the thread pool. The public Start always uses Asynchronous; only the internal
        /// overload can ask for Synchronous.
        /// </summary>
        internal enum InitializationMode
        {
            Synchronous,
            Asynchronous
        }

        /// <summary>
        /// The numeric order of these members is relied on: TrySetInitializationStatus(status) only
        /// succeeds when the current value is status - 1, so moving to Initializing requires
        /// ReadyToInitialize. Reordering or inserting members changes which transitions are
        /// allowed.
        /// </summary>
        private enum InitializationStatus
        {
            NotInitialized,
            ReadyToInitialize,
            Initializing,
            /// <summary>
            /// Set when a re-initialization has to wait for a running pass; WaitUntilInitialized
            /// keeps waiting as long as this value holds.
            /// </summary>
            Pending,
            Initialized
        }

        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;
        private readonly IRemoteResource<AppInstance> backendAppInstances;
        private readonly IRemoteResource<License> backendLicenses;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;
        private readonly IAppResolver appResolver;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly WinCore.Lazy<IOneShotTimer> initializeRetryTimer;
        private readonly IRemoteResource<App> backendApps;
        private readonly IDeploymentManager deploymentManager;
        private readonly Lazy logger = new Lazy(LoggerFacade.GetCurrentClassLogger);
        /// <summary>
        /// Status changes seen while a create request for the same service is still outstanding, so
        /// the record has no Id yet; the create callback replays the entry and a successful update
        /// removes it.
        /// </summary>
        private readonly Dictionary<string, IServiceStatus> pendingUpdates = new Dictionary<string, IServiceStatus>();
        /// <summary>
        /// Local view of the backend records keyed by prototype, which is also the local service
        /// identifier; entries are written before each request and restored or removed by the
        /// request callbacks.
        /// </summary>
        private readonly PrototypeToAppInstance synchronizedAppInstances = new PrototypeToAppInstance();
        /// <summary>
        /// Set when Initialize succeeds and reset when it fails; event handlers block on it through
        /// WaitUntilInitialized.
        /// </summary>
        private readonly EventWaitHandle initializationFinished = new ManualResetEvent(false);

        /// <summary>
        /// Holds an InitializationStatus as an int so Interlocked can change it atomically;
        /// WaitUntilInitialized and the connection handler read it directly.
        /// </summary>
        private int initializationStatus;
        /// <summary>
        /// Set by device-id changes and failed requests; Initialize reads and clears it to decide
        /// whether it may push past a pass that is already running.
        /// </summary>
        private bool reinitializePending;
        private bool disposed = false;

        private ISessionManager sessionManager;

        /// <summary>
        /// Delay before a retry; each failed initialization doubles it, for example 10, 20, then 40
        /// seconds, and nothing in this class lowers it again.
        /// </summary>
        internal TimeSpan InitializeRetryTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Length of each wait in WaitUntilInitialized before it checks for Pending again or gives
        /// up.
        /// </summary>
        internal TimeSpan InitializationWaitTimeout { get; set; } = TimeSpan.FromSeconds(15);

        [ImportingConstructor]
        public AppInstanceSynchronizer(IServiceStatusProviderContainer serviceStatusProviderContainer, IRemoteResource<AppInstance> backendAppInstances, IAppResolver appResolver, 
            IBackendDeviceIdProvider backendDeviceIdProvider, IRemoteResource<License> backendLicenses, IInternetConnectionMonitor internetConnectionMonitor, 
            IRemoteResource<App> backendApps, IDeploymentManager deploymentManager, ISessionManager sessionManager)
        {
            this.sessionManager = sessionManager;

            this.serviceStatusProviderContainer = serviceStatusProviderContainer;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.backendLicenses = backendLicenses;
            this.internetConnectionMonitor = internetConnectionMonitor;
            this.backendAppInstances = backendAppInstances;
            this.backendApps = backendApps;
            this.appResolver = appResolver;
            this.deploymentManager = deploymentManager;

            // These three subscriptions are made once here, unlike the backend and status-provider
            // handlers, which Initialize attaches and a failed initialization detaches.
            this.deploymentManager.DeploymentCompleted += OnDeploymentCompleted;
            this.backendDeviceIdProvider.DeviceIdChanged += OnDeviceIdChanged;
            this.internetConnectionMonitor.StatusChanged += OnInternetConnectionMonitorStatusChanged;
            // The retry timer is only built on first use; Dispose disposes it only if it was
            // created.
            initializeRetryTimer = new WinCore.Lazy<IOneShotTimer>(CreateInitializeRetryTimer);
        }

        public string Name
        {
            get { return "AppInstanceSynchronizer"; }
        }

        private void OnDeploymentCompleted(object sender, DeploymentCompletedEventArgs deploymentCompletedEventArgs)
        {
            // An Updated completion keeps the existing record; every other completion state leads
            // to removal of the mapped record.
            if (deploymentCompletedEventArgs.CompletedState == DeploymentState.Updated)
            {
                return;
            }

            Resource<AppInstance> currentAppInstance;

            if (synchronizedAppInstances.TryGetValue(deploymentCompletedEventArgs.ServiceIdentifier, out currentAppInstance))
            {
                // SendDeleteRequest is called directly, so unlike DeleteAppInstance a record in
                // state "pending" is deleted too.
                SendDeleteRequest(deploymentCompletedEventArgs.ServiceIdentifier, currentAppInstance);
            }
        }

        public bool Start()
        {
            return Start(InitializationMode.Asynchronous);
        }

        internal bool Start(InitializationMode initializationMode)
        {
            // The status must be ReadyToInitialize before Initialize runs, because its first
            // transition only succeeds from that value. Start returns true in every case;
            // initialization problems are handled through retries, not reported to the caller.
            SetReadyToInitialize();

            if (initializationMode == InitializationMode.Synchronous)
            {
                Initialize();
            }
            else
            {
                InitializeAsync();
            }

            return true;
        }

        private void SetReadyToInitialize()
        {
            SetInitializationStatus(InitializationStatus.ReadyToInitialize);
        }

        private void InitializeAsync()
        {
            // Callers return at once; several queued runs can overlap, and the status transitions
            // decide which of them does the work.
            ThreadPool.QueueUserWorkItem(o => Initialize());
        }

        private void Initialize()
        {
            // Without a valid active session nothing happens and no retry is scheduled; a later
            // session change queues Initialize again.
            if (!sessionManager.GetActiveSession().IsValid)
            {
                return;
            }

            // The flag is captured and cleared at the start so a re-initialization request
            // arriving during this run sets it again and is not lost.
            bool wasPendingReinitialize = reinitializePending;
            reinitializePending = false;
            logger.Value.Debug((wasPendingReinitialize ? "Re-Initializing" : "Initializing") + " app-instances...");

            // The device id is needed for the request filter; on failure the status is left as it
            // is and the timer retries in the same mode, re-initialization or plain
            // initialization.
            if (!TrySetRequestParameters())
            {
                logger.Value.Debug("Setting request parameters failed.");
                if (wasPendingReinitialize)
                {
                    ReinitializeDelayed();
                }
                else
                {
                    InitializeDelayed();
                }
                
                return;
            }

            // Only one thread wins the ReadyToInitialize to Initializing transition. A plain
            // initialization that loses simply returns; a re-initialization marks Pending and
            // waits for the running pass to finish, then does the work itself.
            if (!TrySetInitializationStatus(InitializationStatus.Initializing))
            {
                if (wasPendingReinitialize)
                {
                    // Note: It is not clear, if this currently waiting for Initialize really finishes before initialization status is set to pending.
                    SetInitializationStatus(InitializationStatus.Pending);
                    WaitForInitializationFinishedAndReset();
                }
                else
                {
                    return;
                }
            }

            try
            {
                // Order matters: the map is filled before handlers that read it are attached, and
                // SyncAll runs last so local state is compared against the complete map.
                BuildAppInstanceDictionary();
                RegisterBackendAppInstances();
                RegisterServiceStatusProvider();
                SyncAll();

                // A re-initialization may have started from Pending or Initialized, so it sets
                // Initialized unconditionally; a first initialization only moves Initializing to
                // Initialized and leaves any other value alone.
                if (wasPendingReinitialize)
                {
                    SetInitializationStatus(InitializationStatus.Initialized);
                }
                else
                {
                    TrySetInitializationStatus(InitializationStatus.Initialized, InitializationStatus.Initializing);
                }
                
                // Releases threads blocked in WaitUntilInitialized and
                // WaitForInitializationFinishedAndReset.
                SetInitializationFinished();
            }
            catch (Exception e)
            {
                logger.Value.Warn($"Could not initialize. {e}");
                // Going back to ReadyToInitialize lets the next retry or reconnect pass the first
                // transition again, and detaching the handlers stops events from being processed
                // against a half-built map.
                SetInitializationStatus(InitializationStatus.ReadyToInitialize);
                UnregisterBackendAppInstances();
                UnregisterServiceStatusProvider();

                // With the default of 10 seconds, the first failure schedules the retry after 20
                // seconds, the second after 40.
                InitializeRetryTimeout += InitializeRetryTimeout; // System.TimeSpans are immutable
                if (wasPendingReinitialize)
                {
                    ReinitializeDelayed();
                }
                else
                {
                    InitializeDelayed();
                }
                // Later waiters then block until a successful pass sets the event again.
                ResetInitializationFinished();
            }
        }

        /// <see cref="WaitForInitializationFinishedAndReset"/>
        private void SetInitializationFinished()
        {
            // The disposed checks keep these helpers from touching the event once Dispose has
            // closed it.
            if (!disposed)
            {
                initializationFinished.Set();
            }
        }

        private void ResetInitializationFinished()
        {
            if (!disposed)
            {
                initializationFinished.Reset();
            }
        }

        /// <summary>
        /// Wait for the called Thread to finish the Initialize algorithm, where the current Thread is waiting and repeat, if another Thread tries to initialize
        /// during waiting.
        /// </summary>
        private void WaitForInitializationFinishedAndReset()
        {
            // WaitOne has no timeout here, so a re-initializing thread blocks until some pass
            // succeeds; the Reset makes other waiters block again until this thread's own pass
            // sets the event.
            if (!disposed)
            {
                initializationFinished.WaitOne();
                initializationFinished.Reset();
            }
        }

        private void OnDeviceIdChanged(object sender, EventArgs e)
        {
            ReinitializeAsync();
        }

        private void ReinitializeAsync()
        {
            // The flag has to be set before queueing so the queued Initialize takes the
            // re-initialization path.
            reinitializePending = true;
            InitializeAsync();
        }

        private void OnInternetConnectionMonitorStatusChanged(object sender, EventArgs e)
        {
            // Only a change to Connected matters; losing the connection is ignored.
            if (!HasConnectionToInternet())
            {
                return;
            }

            // A reconnect starts initialization only when something is outstanding: a requested
            // re-initialization, or an earlier failure that left the status at ReadyToInitialize.
            if (reinitializePending || initializationStatus == (int)InitializationStatus.ReadyToInitialize)
            {
                InitializeAsync();
            }
        }

        private void BuildAppInstanceDictionary()
        {
            // TrySetRequestParameters has already set the device filter on backendAppInstances
            // before this runs; Populate replaces the whole map.
            var appInstances = backendAppInstances.GetAll();
            synchronizedAppInstances.Populate(appInstances, backendApps);
        }

        private void SyncAll()
        {
            // Each non-null local status is synced and struck from a copy of the map; whatever is
            // left has no local counterpart and goes to DeleteAppInstance. Example: local services
            // A and B, map entries B and C: A is created, B updated if it differs, C deleted
            // unless pending.
            DeviceStatus localDeviceStatus = serviceStatusProviderContainer.GetDeviceStatus();
            // A copy is used because Sync and DeleteAppInstance change synchronizedAppInstances
            // during both loops.
            IDictionary<string, Resource<AppInstance>> backendAppInstanceDictionary = synchronizedAppInstances.ToDictionary();

            // Null statuses are skipped here, so their records land in the delete loop below
            // instead of going through Sync.
            foreach (var serviceStatus in localDeviceStatus.Where(serviceStatus => serviceStatus.Value != null))
            {
                Sync(serviceStatus.Key, serviceStatus.Value);
                backendAppInstanceDictionary.Remove(serviceStatus.Key);
            }

            foreach (var backendAppInstance in backendAppInstanceDictionary)
            {
                DeleteAppInstance(backendAppInstance.Key, backendAppInstance.Value);
            }
        }

        private void OnAppInstanceDeleted(object sender, EventArgs<string> eventArgs)
        {
            // The handler continues whatever WaitUntilInitialized returns, including after a
            // timeout.
            WaitUntilInitialized();
            // The event carries an app-instance id, not a prototype, so every prototype mapped to
            // that id is removed.
            synchronizedAppInstances.RemoveAppInstances(eventArgs.Value);
        }

        private void OnAppInstanceCreated(object sender, EventArgs<Resource<AppInstance>> eventArgs)
        {
            WaitUntilInitialized();
            var appInstance = eventArgs.Value;
            // Only the first app relationship is used; a record without an app relationship is
            // ignored.
            string appId = appInstance.GetRelationships("app")?.Data.First().Id;
            if (appId == null)
            {
                return;
            }

            try
            {
                // If the prototype cannot be resolved, a delayed re-initialization rebuilds the
                // map from the backend.
                string prototype = appResolver.GetPrototypeByAppId(appId);
                synchronizedAppInstances[prototype] = appInstance;
            }
            catch (Exception e)
            {
                logger.Value.Warn($"Could not assign app-instance to prototype {appId} Exception: {e}");
                ReinitializeDelayed();
            }
        }

        private void OnAppInstanceUpdated(object sender, EventArgs<Resource<AppInstance>> eventArgs)
        {
            WaitUntilInitialized();
            // Update finds the entry by Id; when no entry has that Id the record is treated as new
            // and mapped by prototype through OnAppInstanceCreated.
            if (synchronizedAppInstances.Update(eventArgs.Value) == PrototypeToAppInstance.UpdateResult.Success)
            {
                return;
            }

            logger.Value.Debug("Updating local app-instance " + eventArgs.Value.Id + " failed. Trying to create app-instance.");
            OnAppInstanceCreated(sender, eventArgs);
        }

        private bool HasConnectionToInternet()
        {
            return internetConnectionMonitor.LastKnownStatus == InternetConnectionStatus.Connected;
        }

        private bool TrySetRequestParameters()
        {
            string deviceId;
            if (!TryGetDeviceId(out deviceId))
            {
                return false;
            }

            // Replaces any earlier filter, so a changed device id applies to the next GetAll.
            backendAppInstances.AdditionalGetRequestParameters =
                "filter[device]=" + deviceId;

            return true;
        }

        private bool TryGetDeviceId(out string deviceId)
        {
            try
            {
                // Any exception becomes false so callers choose a retry path instead of failing.
                deviceId = backendDeviceIdProvider.GetDeviceId();
                return true;
            }
            catch (Exception e)
            {
                logger.Value.Warn($"Getting device id failed: {e}");
                deviceId = null;
                return false;
            }
        }

        private void RegisterServiceStatusProvider()
        {
            // Detaching first keeps repeated initializations from attaching the same handler
            // twice; removing a handler that is not attached has no effect on a .NET event.
            UnregisterServiceStatusProvider();

            serviceStatusProviderContainer.ServiceStatusChanged += OnServiceStatusChanged;
            serviceStatusProviderContainer.ServiceStatusProviderCreated += OnServiceStatusProviderCreated;
            serviceStatusProviderContainer.ServiceStatusProviderRemoved += OnServiceStatusProviderRemoved;
        }

        private void UnregisterServiceStatusProvider()
        {
            serviceStatusProviderContainer.ServiceStatusChanged -= OnServiceStatusChanged;
            serviceStatusProviderContainer.ServiceStatusProviderCreated -= OnServiceStatusProviderCreated;
            serviceStatusProviderContainer.ServiceStatusProviderRemoved -= OnServiceStatusProviderRemoved;
        }

        private void RegisterBackendAppInstances()
        {
            // Detaching first avoids duplicate handlers across repeated initializations, as in
            // RegisterServiceStatusProvider.
            UnregisterBackendAppInstances();
            backendAppInstances.ResourceCreated += OnAppInstanceCreated;
            backendAppInstances.ResourceChanged += OnAppInstanceUpdated;
            backendAppInstances.ResourceDeleted += OnAppInstanceDeleted;
        }

        private void UnregisterBackendAppInstances()
        {
            backendAppInstances.ResourceCreated -= OnAppInstanceCreated;
            backendAppInstances.ResourceChanged -= OnAppInstanceUpdated;
            backendAppInstances.ResourceDeleted -= OnAppInstanceDeleted;
        }

        private void OnServiceStatusProviderRemoved(object sender, EventArgs<string> eventArgs)
        {
            WaitUntilInitialized();
            Resource<AppInstance> appInstance;
            //it's possible that the app has been deleted already, so id is provided instead 
            synchronizedAppInstances.TryGetValue(eventArgs.Value, out appInstance);

            // TryGetValue's result is not used; a null record means there is nothing to delete.
            if (appInstance != null)
            {
                DeleteAppInstance(eventArgs.Value, appInstance);
            }
        }

        private void OnServiceStatusProviderCreated(object sender, EventArgs<IServiceStatusProvider> eventArgs)
        {           
            // A new provider is treated as a status change carrying its current status, so Sync
            // creates or updates its record.
            OnServiceStatusChanged(sender, new ServiceStatusChangedEventArgs(eventArgs.Value.GetServiceIdentifier(),eventArgs.Value.GetServiceStatus()));           
        }

        private void OnServiceStatusChanged(object sender, ServiceStatusChangedEventArgs serviceStatusChangedEventArgs)
        {
            WaitUntilInitialized();
            string serviceIdentifier = serviceStatusChangedEventArgs.ServiceIdentifier;
            var serviceStatus = serviceStatusChangedEventArgs.ServiceStatus;
            Sync(serviceIdentifier, serviceStatus);
        }

        /// <summary>
        /// Decision table: NoChangeServiceStatus does nothing; a record with a null status is
        /// deleted; a status without a record is created; both present leads to an update; neither
        /// present does nothing.
        /// </summary>
        private void Sync(string serviceIdentifier, IServiceStatus serviceStatus)
        {
            if (serviceStatus is NoChangeServiceStatus)
            {
                return;
            }

            Resource<AppInstance> appInstance;
            synchronizedAppInstances.TryGetValue(serviceIdentifier, out appInstance);

            if ((appInstance != null) && (serviceStatus == null))
            {
                DeleteAppInstance(serviceIdentifier, appInstance);
                return;
            }

            if ((appInstance == null) && (serviceStatus != null))
            {
                CreateAppInstance(serviceIdentifier, serviceStatus);
                return;
            }

            if ((appInstance != null) && (serviceStatus != null))
            {
                UpdateAppInstance(serviceIdentifier, appInstance, serviceStatus);
                return;
            }
        }

        private void UpdateAppInstance(string serviceId, Resource<AppInstance> appInstance, 
            IServiceStatus serviceStatus)
        {
            // Skips the request when the backend already matches; a record with null Attributes
            // always counts as needing an update.
            if (!ShouldAppInstanceStatusBeUpdated(appInstance.Attributes, serviceStatus))
            {
                return;
            }

            logger.Value.Info("Updating app-instance " + serviceId + "...");

            // A record without an Id is the placeholder CreateAppInstance stores before its
            // request returns; the status is parked and later changes overwrite it, so only the
            // latest is replayed.
            if (appInstance.Id == null)
            {
                // there is a pending create request. wait for its response and then update
                pendingUpdates[serviceId] = serviceStatus;
                return;
            }

            // The update body carries only state, status and version, not the app, device or
            // license relationships.
            var data = new Resource<AppInstance>
            {
                Id = appInstance.Id,
                Type = typeof(AppInstance).GetAcpTypeName(),
                Attributes = new AppInstance
                {
                    State = "active",
                    AppStatus = GetAppStatus(serviceStatus),
                    AppVersion = GetAppVersion(serviceStatus)
                }
            };

            // The map holds the new values before the response, so further status changes compare
            // against them; on failure the callback restores the previous record and schedules a
            // re-initialization.
            synchronizedAppInstances[serviceId] = data;

            backendAppInstances.UpdateAsync(data, (code, resource) =>
            {
                logger.Value.InfoOrWarn(code, "Updating app-instance " + serviceId + " " + (code.IsSuccess() ? "succeeded" : $"failed: {code}") + ".");
                if (code.IsSuccess())
                {
                    pendingUpdates.Remove(serviceId);
                    synchronizedAppInstances[serviceId] = resource;
                }
                else
                {
                    synchronizedAppInstances[serviceId] = appInstance;
                    ReinitializeDelayed();
                }
            });
        }

        /// <summary>
        /// Desktop-application statuses give their general-status version directly; other statuses
        /// are searched for an "about" entry holding JSON, where "pver" is preferred over
        /// "version". Anything missing yields "unknown", which ShouldAppInstanceStatusBeUpdated
        /// treats as no information.
        /// </summary>
        private string GetAppVersion(IServiceStatus serviceStatus)
        {
            var serviceStatusTyped =
                serviceStatus as ServiceStatus<DesktopApplicationStatusData<DesktopApplicationGeneralStatusData>>;

            if (serviceStatusTyped != null)
            {
                return serviceStatusTyped.Status?.GeneralStatus?.Version ?? "unknown";
            }

            var serviceStatusJson = serviceStatus?.GetStatus();

            string subStatusAbout;
            if (serviceStatusJson != null && serviceStatusJson.TryGetValue("about", out subStatusAbout))
            {
                var subStatusAboutJson = JsonObject.Parse(subStatusAbout);

                if (subStatusAboutJson != null)
                {
                    return subStatusAboutJson["pver"] ?? subStatusAboutJson["version"] ?? "unknown";
                }
            }
            return "unknown";
        }

        private void CreateAppInstance(string prototype, IServiceStatus serviceStatus)
        {
            logger.Value.Info("Creating app-instance " + prototype + "...");

            Resource<License> license;

            string deviceId;

            Resource<App> app;

            try
            {
                // The best license's type steers which app the resolver picks; without a license,
                // LicenseType.Unknown is passed.
                license = backendLicenses.GetBestLicense(prototype);

                app = appResolver.GetApp(prototype, license?.Attributes?.Type ?? LicenseType.Unknown);

                // A resolved app that is missing or has an Unknown license type gets no license
                // relationship.
                if (app?.Attributes == null || app.Attributes.LicenseType == LicenseType.Unknown)
                {
                    license = null;
                }
                // Any exception in these lookups aborts the create and schedules a
                // re-initialization.
                deviceId = backendDeviceIdProvider.GetDeviceId();
            }
            catch (Exception e)
            {
                logger.Value.Warn("Creating app-instance " + prototype + " failed: " + e.Message);
                ReinitializeDelayed();
                return;
            }

            // The new record has no Id; UpdateAppInstance uses that absence to recognise a create
            // still in flight.
            var data = new Resource<AppInstance>
            {
                Type = typeof(AppInstance).GetAcpTypeName(),
                Attributes = new AppInstance
                {
                    State = "active",
                    DownloadSource = OeSharedSettings.DownloadSource,
                    AppStatus = GetAppStatus(serviceStatus),
                    AppVersion = GetAppVersion(serviceStatus),
                    BundleId = OeSharedSettings.BundleId,
                }
            };
            
            data.AddRelationship("app", new Relationship
            {
                Id = app.Id
            });

            data.AddRelationship("device", new Relationship
            {
                Id = deviceId
            });

            if (license != null)
            {
                data.AddRelationship("license", new Relationship { Id = license.Id });
            }

            // Storing the placeholder before the request makes a second status change take the
            // update path in Sync instead of creating a duplicate.
            synchronizedAppInstances[prototype] = data;

            backendAppInstances.CreateAsync(data, (code, createdAppInstance) =>
            {
                logger.Value.InfoOrWarn(code, "Creating app-instance " + prototype + " " + (code.IsSuccess() ? "succeeded" : $"failed: {code}") + ".");
                if (code.IsSuccess())
                {
                    // The server's record, which has an Id, replaces the placeholder, and any
                    // update parked meanwhile is sent now.
                    synchronizedAppInstances[prototype] = createdAppInstance;
                    IServiceStatus pendingUpdate;
                    if (pendingUpdates.TryGetValue(prototype, out pendingUpdate))
                    {
                        UpdateAppInstance(prototype, createdAppInstance, pendingUpdate);
                    }
                }
                else
                {
                    // Removing the placeholder lets the next status change for this prototype try
                    // creating it again; no re-initialization is scheduled here.
                    synchronizedAppInstances.Remove(prototype);
                }
            });
        }

        private string GetAppStatus(IServiceStatus serviceStatus)
        {
            // Only antivirus status data with a SystrayStatus gives an answer: 1 maps to
            // "protected", any other value to "not_protected", and every other status to
            // "unknown".
            var serviceStatusTyped = serviceStatus as ServiceStatus<AvStatusData>;
            if (serviceStatusTyped?.Status?.Services?.SystrayStatus == null)
            {
                return "unknown";
            }

            return serviceStatusTyped.Status.Services.SystrayStatus == 1 ? "protected" : "not_protected";
        }

        private void DeleteAppInstance(string serviceId, Resource<AppInstance> appInstance)
        {
            // Records in state "pending" are kept.
            if (!ShouldAppInstanceBeDeleted(appInstance))
            {
                return;
            }

            SendDeleteRequest(serviceId, appInstance);
        }

        private void SendDeleteRequest(string serviceId, Resource<AppInstance> appInstance)
        {
            logger.Value.Info("Deleting app-instance " + serviceId + "...");

            // The entry is removed before the request so events in between find no record; on
            // failure the callback puts it back and schedules a re-initialization.
            synchronizedAppInstances.Remove(serviceId);

            backendAppInstances.DeleteAsync(appInstance.Id, code =>
            {
                logger.Value.InfoOrWarn(code, "Deleting app-instance " + serviceId + " " + (code.IsSuccess() ? "succeeded" : $"failed: {code}") + ".");
                if (!code.IsSuccess())
                {
                    synchronizedAppInstances[serviceId] = appInstance;
                    ReinitializeDelayed();
                }
            });
        }

        private void InitializeDelayed()
        {
            // After Dispose no retry is scheduled.
            if (disposed)
            {
                return;
            }
            // Unlike ReinitializeDelayed this does not set reinitializePending, so the timer's
            // Initialize takes the plain initialization path.
            initializeRetryTimer.Value.Start(InitializeRetryTimeout);
        }

        private void ReinitializeDelayed()
        {
            if (disposed)
            {
                return;
            }
            reinitializePending = true;
            initializeRetryTimer.Value.Start(InitializeRetryTimeout);
        }

        private bool ShouldAppInstanceStatusBeUpdated(AppInstance backendAppInstance, IServiceStatus localStatus)
        {
            if (backendAppInstance == null)
            {
                return true;
            }

            // A version difference counts only when the local version is known. Example: backend
            // "1.0" and local "1.1" gives an update; local "unknown" gives none.
            if (GetAppVersion(localStatus) != "unknown" && backendAppInstance.AppVersion != GetAppVersion(localStatus))
            {
                return true;
            }

            string appStatus = GetAppStatus(localStatus);
            // The protection status is compared only for records whose Service is "antivirus", and
            // only when the local status is known.
            if (backendAppInstance.Service == "antivirus" && appStatus != "unknown" && backendAppInstance.AppStatus != appStatus)
            {
                return true;
            }

            return false;
        }

        private bool ShouldAppInstanceBeDeleted(Resource<AppInstance> appInstance)
        {
            return appInstance.Attributes.State != "pending";
        }

        private IOneShotTimer CreateInitializeRetryTimer()
        {
            OneShotTimer timer = new OneShotTimer();
            // A timer firing while offline does nothing; the connection monitor's handler starts
            // initialization once Connected is reported, if the status or flag calls for it.
            timer.Elapsed += (sender, e) =>
            {
                if (HasConnectionToInternet())
                {
                    Initialize();
                }
            };
            return timer;
        }

        /// <summary>
        /// Stop does nothing; subscriptions and the timer remain until Dispose.
        /// </summary>
        public bool Stop()
        {
            return true;
        }

        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
            // Any session change queues Initialize, which returns early unless the active session
            // is valid and, without a pending re-initialization, unless the status is
            // ReadyToInitialize.
            InitializeAsync();
        }

        public void Dispose()
        {
            Dispose(true);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Only the disposing path releases resources; disposed is set afterwards so
                    // later calls skip the event and the timer.
                    initializationFinished.Close();

                    if (initializeRetryTimer.IsValueCreated)
                    {
                        initializeRetryTimer.Value.Dispose();
                    }
                    disposed = true;
                }
            }
        }

        private bool TrySetInitializationStatus(InitializationStatus status)
        {
            try
            {
                // Compares with status - 1: asking for Initializing succeeds only when the current
                // value is ReadyToInitialize.
                return Interlocked.CompareExchange(ref initializationStatus, (int)status, (int)(status - 1)) == (int)(status - 1);
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Not possible to set initialization status.");
                return false;
            }
        }

        private bool TrySetInitializationStatus(InitializationStatus status, InitializationStatus expectedStatus)
        {
            try
            {
                // Used where the predecessor is not the enum's previous member, such as
                // Initializing to Initialized.
                return Interlocked.CompareExchange(ref initializationStatus, (int)status, (int)expectedStatus) == (int)expectedStatus;
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Not possible to set initialization status.");
                return false;
            }
        }

        private void SetInitializationStatus(InitializationStatus status)
        {
            try
            {
                Interlocked.Exchange(ref initializationStatus, (int)status);
            }
            catch (Exception e)
            {
                logger.Value.Error(e, "Not possible to set initialization status.");
            }
        }

        /// <summary>
        /// Blocks the thread that calls the function until the AppInstanceSynchronizer has finished initialization. 
        /// </summary>
        /// <remarks>
        /// It may be the case, that not returning means forever.
        /// </remarks>
        /// <returns>
        /// True, if the AppInstanceSynchronizer has been successfully initialized.
        /// False, if the AppInstanceSynchronizer is not initialized, because it was unable to initialize or because the AppInstanceSynchronizer has been disposed.
        /// </returns>
        internal bool WaitUntilInitialized()
        {
            bool initialized;
            // Each pass waits up to InitializationWaitTimeout; while the status is Pending the
            // wait repeats, so a re-initialization in progress can extend it indefinitely.
            do
            {
                if (disposed)
                {
                    return false;
                }
                initialized = initializationFinished.WaitOne(InitializationWaitTimeout);
            } while (initializationStatus == (int)InitializationStatus.Pending);


            if (initialized)
            {
                // The event can be set while the status is something other than Initialized, in
                // which case the caller still gets false.
                return initializationStatus == (int)InitializationStatus.Initialized;
            }

            logger.Value.Warn($"Did not initialize within {InitializationWaitTimeout}.");
            return false;
        }

        /// <summary>
        /// Map from prototype to backend record; every member locks the inner dictionary, so each
        /// call is atomic, but sequences of calls are not. The indexer is write-only; reads go
        /// through TryGetValue or ToDictionary.
        /// </summary>
        private class PrototypeToAppInstance
        {
            private readonly Dictionary<string, Resource<AppInstance>> prototypeToAppInstanceDictionary = new Dictionary<string, Resource<AppInstance>>();
            private readonly Lazy logger = new Lazy(LoggerFacade.GetCurrentClassLogger);

            public Resource<AppInstance> this[string prototype]
            {
                set
                {
                    lock (prototypeToAppInstanceDictionary)
                    {
                        prototypeToAppInstanceDictionary[prototype] = value;
                    }
                }
            }

            public void RemoveAppInstances(string appInstanceId)
            {
                lock (prototypeToAppInstanceDictionary)
                {
                    // Keys are gathered into a list first because a Dictionary cannot be changed
                    // while it is being enumerated.
                    foreach (var prototype in prototypeToAppInstanceDictionary.Where(item => item.Value.Id == appInstanceId).Select(item => item.Key).ToList())
                    {
                        prototypeToAppInstanceDictionary.Remove(prototype);
                    }
                }
            }

            public void Remove(string prototype)
            {
                lock (prototypeToAppInstanceDictionary)
                {
                    prototypeToAppInstanceDictionary.Remove(prototype);
                }
            }

            public bool TryGetValue(string prototype, out Resource<AppInstance> appInstance)
            {
                lock (prototypeToAppInstanceDictionary)
                {
                    return prototypeToAppInstanceDictionary.TryGetValue(prototype, out appInstance);
                }
            }

            public UpdateResult Update(Resource<AppInstance> appInstance)
            {
                lock (prototypeToAppInstanceDictionary)
                {
                    // Linear search by Id; when nothing matches, FirstOrDefault returns a default
                    // pair whose Key is null. If several prototypes share the Id, only the first
                    // found is replaced.
                    var prototype = prototypeToAppInstanceDictionary.FirstOrDefault(k => k.Value.Id == appInstance.Id).Key;
                    if (prototype == null)
                    {
                        logger.Value.Warn("Cannot update information: app-instance " + appInstance.Id + " does not exist.");
                        return UpdateResult.NotExist;
                    }

                    prototypeToAppInstanceDictionary[prototype] = appInstance;
                    return UpdateResult.Success;
                }
            }

            public IDictionary<string, Resource<AppInstance>> ToDictionary()
            {
                lock (prototypeToAppInstanceDictionary)
                {
                    // Returns a copy, so callers can change it without holding the lock or
                    // affecting the map.
                    return prototypeToAppInstanceDictionary.ToDictionary(entry => entry.Key, entry => entry.Value);
                }
            }

            public void Populate(CollectionResourceDocument<AppInstance> appInstances, IRemoteResource<App> backendApps)
            {
                lock (prototypeToAppInstanceDictionary)
                {
                    // The map is rebuilt from scratch; records without an app or prototype are
                    // skipped with a warning, and for duplicate prototypes the last record wins.
                    prototypeToAppInstanceDictionary.Clear();
                    foreach (var appInstance in appInstances.Data)
                    {
                        var app = GetRelatedApp(appInstance, backendApps);
                        if (app == null)
                        {
                            logger.Value.Warn("Unable to populate prototypeToAppInstanceDictionary: app relationship for app instance " + appInstance.Id + " could not be found.");
                            continue;
                        }
                        
                        string prototype = app.Attributes?.Prototype;
                        if (prototype == null)
                        {
                            logger.Value.Warn("Unable to populate prototypeToAppInstanceDictionary: app prototype is null for " + app.Id + ".");
                            continue;
                        }

                        prototypeToAppInstanceDictionary[prototype] = appInstance;
                    }
                }
            }

            private Resource<App> GetRelatedApp(Resource<AppInstance> appInstance, IRemoteResource<App> backendApps)
            {
                // Only the first app relationship counts; the app itself is fetched from
                // backendApps by that id.
                var firstRelationShip = appInstance.GetRelationships("app")?.Data?.FirstOrDefault();
                if (firstRelationShip == null)
                {
                    return null;
                }

                return backendApps.Get(firstRelationShip.Id);
            }

            /// <summary>
            /// Tells OnAppInstanceUpdated whether the record was replaced or must be treated as
            /// new.
            /// </summary>
            public enum UpdateResult
            {
                Success,
                NotExist
            }
        }
    }
}
