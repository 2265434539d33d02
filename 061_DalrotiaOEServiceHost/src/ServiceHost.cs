/*
 * Runs a Windows service's lifetime: on start it builds a MEF composition container from five
 * assemblies, exports hand-built objects into it (an ACP message broker with optional response and
 * smart caches, a browser monitor, browser extension tracking), resolves many parts, starts
 * service modules and registers resource repositories under the "launcher" host. The stop,
 * shutdown, session change and power callbacks and Dispose all work on fields that Initialize
 * fills. The initialized event is the gate that session changes wait on. Timers drive the
 * background work: bundle id reporting retries every ten seconds until a token and a valid session
 * exist, and a rollout workflow starts after a delay once a session is valid. A nested stopwatch
 * logger records how long each startup step took, so a timeout can show how far startup got.
 */
using License = Dalrotia.Acp.Resources.ConnectServices.License;
using BrowserExtensions = Dalrotia.OE.BrowserExtension.BrowserExtensions;
using IDeviceInformation = Dalrotia.OE.WinCore.Interface.IDeviceInformation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Caching;
using Dalrotia.Acp.Caching.Configuration;
using Dalrotia.Acp.Caching.LiteDb;
using Dalrotia.Acp.Caching.SmartCache;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.Common.Core.Networking;
using Dalrotia.OE.AvConnector;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.BrowserExtension;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.Communicator;
using Dalrotia.OE.Communicator.Interface.Speedup;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.ServiceHost.AcpSubstitute;
using Dalrotia.OE.ServiceHost.DataBaseMappers;
using Dalrotia.OE.ServiceHost.Deploy;
using Dalrotia.OE.ServiceHost.Speedup;
using Dalrotia.OE.ServiceHost.SpotlightRollout;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.Proxy;
using Dalrotia.OE.WinCore.Utility;
using Microsoft.Win32;
using LoginUrls = Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.LoginUrls;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Owned by the service process; its public On* methods are the service control callbacks, and
    /// Dispose releases what Initialize created.
    /// </summary>
    [DesignerCategory("Code")]
    public class ServiceHost : IDisposable
    {
        /// <summary>
        /// Created on first use, so the constructor's culture setup can already log through it.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger =
            new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IAssemblyLoadVerifier assemblyLoadVerifier;
        /// <summary>
        /// Starts unset. Initialize sets it as its last startup step, OnStop, OnShutdown and
        /// Dispose reset it, and OnSessionChange blocks on it for up to five minutes before it
        /// touches any module.
        /// </summary>
        private readonly ManualResetEvent initialized = new ManualResetEvent(false);

        private IUpdateManager updateManager;
        private IEnumerable<IServiceModule> serviceModules;
        private AvServiceStatusMessageHandler avServiceStatusMessageHandler;
        private IServicesListManager servicesListManager;
        /// <summary>
        /// Pause between attempts of SendBundleId while no valid token or no valid active session
        /// is available.
        /// </summary>
        private readonly TimeSpan retryCheckBundlesDelay = TimeSpan.FromSeconds(10);

        private IServiceModelListStorage serviceModelListStorage;
        private BundleIdReporter bundleIdReporter;
        private ISpeedupTrialScan speedupTrialScan;
        private ISystrayStartHandler systrayStartHandler;
        private IDataStorage dataStorage;
        private IUpdatePreconditionChecker updatePreconditionChecker;
        private EventTrackerSwitchMessageReceiver eventTrackerSwitch;
        private DeviceIdTypeHandler deviceIdTypeHandler;
        private CleanInstallationMessageHandler cleanInstallationMessageHandler;
        private IRestartComputerMessageHandler restartComputerHandler;

        /// <summary>
        /// Created by SendBundleIdDelayed on the first retry and reused for every later retry.
        /// </summary>
        private IOneShotTimer bundleIdDelayedTimer;
        private IOneShotTimer checkForUpdatesDelayedTimer;

        private ICommunicator communicator;
        private ConfigSetMultiHandler configSetMultiHandler;

        /// <summary>
        /// Resolved from DiContainer on the first Value access, so it must not be read before
        /// Initialize has assigned CompositionContainer; every handler that uses it is attached
        /// after that point.
        /// </summary>
        private readonly WinCore.Lazy<IManifestUpdateSender> manifestUpdateSender =
            new WinCore.Lazy<IManifestUpdateSender>(() => DiContainer.CompositionContainer.GetExportedValue<IManifestUpdateSender>());

        private ILicenseUpdateHandler licenseUpdateHandler;
        private ISessionManager sessionManager;
        private IBlockLauncherUninstallChecker blockLauncherUninstallChecker;
        private IRegistryAccess registryAccess;
        private IBackendConnectionHandler backendConnectionHandler;
        /// <summary>
        /// Resolved the same deferred way; Dispose checks IsValueCreated so that it never resolves
        /// the timer only to dispose it.
        /// </summary>
        private readonly WinCore.Lazy<IOnlineRecurrentTimer> recurrentTimer =
            new WinCore.Lazy<IOnlineRecurrentTimer>(
                   () => DiContainer.CompositionContainer.GetExportedValue<IOnlineRecurrentTimer>());
        private ICommunicatorMessageReceiver communicatorMessageReceiver;
        private IConnectionStateNotifier connectionStateNotifier;
        private IBackendConnectionStateProvider backendConnectionStateProvider;
        private IMessageBroker messageBroker;
        /// <summary>
        /// Collects the elapsed time of each startup step; its text becomes the exception message
        /// when a session change times out waiting for initialization.
        /// </summary>
        private readonly StopWatchEventLogger stopWatchEventLogger;

        private Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.AppDetailInformation>
            serviceModelListRepository;

        private List<Dalrotia.Acp.IResourceRepository<ApplicationUserRelationInformation>> deploymentRepository;
        private List<Dalrotia.Acp.IResourceRepository<OpenActionData>> specialActionsRepository;
        private Dalrotia.Acp.IResourceRepository<DeviceData> devicesInfo;
        private Dalrotia.Acp.IResourceRepository<OeSettingsData> oeSettingsRepository;
        private Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.StatusInformation>
            statusInformationRepository;

        private Dalrotia.Acp.IResourceRepository<Dalrotia.Acp.Resources.ConnectClient.LicenseInformation>
            licensesRepository;

        private Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.WindowsServiceState>
            windowsServiceRepository;

        private Dalrotia.Acp.IResourceRepository<ProfileInfoData> profileInfoRepository;

        private Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.BannerInformation>
            bannersRepository;

        private Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.Actions>
            actionsRepository;

        private Dalrotia.Acp.IResourceRepository<ExpiredLicenseInformation> expiringLicensesRepository;
        private Dalrotia.Acp.IResourceRepository<UiTabData> uiTabsRepository;
        private IRenewalNotifier renewalNotifier;
        private IUpgradeNotifier upgradeNotifier;

        private Dalrotia.Acp.IResourceRepository<LoginUrls>
            loginUrlsRepository;

        private Dalrotia.Acp.IResourceRepository<MarketingCardData>
            marketingCardsRepository;

        private Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.DeviceInformationData>
            deviceInformationRepository;

        private Dalrotia.Acp.IResourceRepositoryAsync<Dalrotia.OE.WinCore.RemoteResources.AppEvents>
            appEventsRepository;

        private IAppNotInstalledPrerequisiteApplier appNotInstalledPrerequisiteApplier;

        private IAvAvailabiliyProvider avAvailabiliyProvider;
        private IWelcomeNotificationHandler welcomeNotificationHandler;

        private IAppNotifier appNotifier;
        private IConnectionManager connectionManager;
        private IIpmRepository ipmRepository;
        private IBrowserMonitor browserMonitor;

        /// <summary>
        /// Only set when ACP caching is enabled; Dispose releases it first.
        /// </summary>
        private ICacheDataAccess cacheDataAccess;
        private ICache simpleCache;
        private bool disposed;
        /// <summary>
        /// Id of the session whose login last triggered a proxy refresh. It starts at 0, so a login
        /// to any other session id refreshes the proxy.
        /// </summary>
        private int proxySettingsUserSessionId = 0;
        private IAcpMessageBroker acpMessageBroker;
        private Dalrotia.Acp.Endpoints.IEndpointRepository acpEndpointRepository;
        private IDevicesNotifier devicesNotifier;
        private IAcpOauthValidator acpOAuthvalidator;
        private IBackendDeviceUpdater backendDeviceUpdater;
        private IAcpCommunicatorAdapter acpCommunicatorAdapter;
        private IRemoteResourceRegistrator remoteResourceRegistrator;
        private IServiceModelStatusUpdater serviceModelStatusUpdater;
        private AvAppStatusProxy avAvAppStatusProxy;

        /// <summary>
        /// Only the culture and the stopwatch are set up here; all container work happens later in
        /// OnStart through Initialize.
        /// </summary>
        public ServiceHost(IAssemblyLoadVerifier assemblyLoadVerifier)
        {
            SetDefaultCulture();
            this.assemblyLoadVerifier = assemblyLoadVerifier;
            this.stopWatchEventLogger = new StopWatchEventLogger();
        }

        /// <summary>
        /// Created on first read if none was assigned; the internal setter lets another
        /// IRegistryAccess be supplied before DoSystemPreparationAction reads it.
        /// </summary>
        internal IRegistryAccess RegistryAccess
        {
            get { return this.registryAccess ?? (this.registryAccess = new RegistryAccess()); }
            set { this.registryAccess = value; }
        }

        /// <summary>
        /// Relative names are resolved against the application base directory, not the process
        /// working directory, which for a Windows service is generally not the install folder.
        /// Example: "X.dll" becomes BaseDirectory combined with "X.dll", while a rooted path passes
        /// through unchanged.
        /// </summary>
        private static AssemblyCatalog CreateAssemblyCatalog(string assemblyPath)
        {
            if (!Path.IsPathRooted(assemblyPath))
            {
                assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyPath);
            }

            return new AssemblyCatalog(assemblyPath);
        }

        /// <summary>
        /// The true argument makes the container thread-safe. That matters here because parts are
        /// resolved from timer callbacks and service control events as well as from Initialize.
        /// </summary>
        private static CompositionContainer CreateCompositionContainer()
        {
            var aggregateCatalog = new AggregateCatalog
            {
                Catalogs =
                    {
                        CreateAssemblyCatalog("Dalrotia.OE.Communicator.dll"),
                        CreateAssemblyCatalog("Dalrotia.OE.WinCore.dll"),
                        CreateAssemblyCatalog("Dalrotia.OE.AvConnector.dll"),
                        CreateAssemblyCatalog("Dalrotia.OE.BrowserExtension.dll"),
                        CreateAssemblyCatalog("Dalrotia.ServiceHost.exe")
                    }
            };

            return new CompositionContainer(aggregateCatalog, true);
        }

        /// <summary>
        /// Service start callback; all startup runs synchronously inside Initialize on this call.
        /// </summary>
        public void OnStart(object sender, ServiceStartEventArgs args)
        {
            this.Initialize();
        }

        /// <summary>
        /// Order matters throughout. The container must exist before any GetExportedValue, and the
        /// session manager is resolved before ComposeExportedValues because the browser extensions
        /// built there take it. The ACP message broker created there is needed by
        /// CreateRepositories. Initialized is set only after repositories, substitutes and bundle
        /// id reporting are in place, so OnSessionChange never reaches half-built modules.
        /// </summary>
        private void Initialize()
        {
            // Done first, so the raised thread pool minimum applies to all work started during
            // startup.
            SetMinThreadsOfThreadPool();
            this.TryEnableTls12Support();

            this.stopWatchEventLogger.Start();

            this.logger.Value.Debug("Initializing service...");

            this.stopWatchEventLogger.LogEvent("ProtectCurrentProcess");

            InitializeSerializer();

            this.logger.Value.Debug("Language used: " + OeProductInfo.Instance.Culture.GetShortLanguageWithDash());

            // Every later resolve, including the lazy fields and the event handlers, goes through
            // this static container, so it is assigned here before any part is requested.
            DiContainer.CompositionContainer = CreateCompositionContainer();
            // Resolved ahead of ComposeExportedValues because the BrowserExtensions object built
            // there takes this.sessionManager directly.
            this.sessionManager = DiContainer.CompositionContainer.GetExportedValue<ISessionManager>();
            this.ComposeExportedValues();
            this.UpdateDefaultWebProxy();
            this.stopWatchEventLogger.LogEvent("UpdateDefaultWebProxy");
            this.acpCommunicatorAdapter = DiContainer.CompositionContainer.GetExportedValue<IAcpCommunicatorAdapter>();
            this.welcomeNotificationHandler = DiContainer.CompositionContainer.GetExportedValue<IWelcomeNotificationHandler>();
            this.systrayStartHandler = DiContainer.CompositionContainer.GetExportedValue<ISystrayStartHandler>();
            this.dataStorage = DiContainer.CompositionContainer.GetExportedValue<IDataStorage>();
            this.communicator = DiContainer.CompositionContainer.GetExportedValue<ICommunicator>();
            this.acpOAuthvalidator = DiContainer.CompositionContainer.GetExportedValue<IAcpOauthValidator>();
            this.backendConnectionStateProvider = DiContainer.CompositionContainer.GetExportedValue<Dalrotia.OE.WinCore.IBackendConnectionStateProvider>();
            this.communicatorMessageReceiver = DiContainer.CompositionContainer.GetExportedValue<ICommunicatorMessageReceiver>();
            this.connectionStateNotifier = DiContainer.CompositionContainer.GetExportedValue<IConnectionStateNotifier>();
            this.backendDeviceUpdater = DiContainer.CompositionContainer.GetExportedValue<IBackendDeviceUpdater>();
            this.messageBroker = DiContainer.CompositionContainer.GetExportedValue<IMessageBroker>();

            this.serviceModelListStorage = DiContainer.CompositionContainer.GetExportedValue<IServiceModelListStorage>();
            // The service model dictionary is keyed by the active session's user SID;
            // OnSessionChange repeats this for each new session.
            this.serviceModelListStorage.InitializeServiceModelDictionary(sessionManager.GetActiveSession().UserSid);
            this.stopWatchEventLogger.LogEvent("InitializeServiceModelDictionary");

            // A manifest validation error sends a manifest update with true as its first argument,
            // whereas every other sender in this class passes false.
            this.serviceModelListStorage.ServiceModelManifestValidationError +=
                this.ServiceModelManifestValidationError;
            this.servicesListManager = DiContainer.CompositionContainer.GetExportedValue<IServicesListManager>();
            this.appNotInstalledPrerequisiteApplier = DiContainer.CompositionContainer.GetExportedValue<IAppNotInstalledPrerequisiteApplier>();
            var statusesRepositoryBuilder = DiContainer.CompositionContainer.GetExportedValue<IBrowserExtensionStatusesRepositoryBuilder>();
            this.avServiceStatusMessageHandler = this.CreateAvServiceStatusMessageHandler();
            // All IServiceModule exports. StartServiceModules starts them after the connection
            // manager and the desktop applications module, and they are later stopped and, where
            // disposable, disposed.
            this.serviceModules = DiContainer.CompositionContainer.GetExportedValues<IServiceModule>();
            this.eventTrackerSwitch = new EventTrackerSwitchMessageReceiver(this.messageBroker);
            // The tray's device id type and clean installation queries (handlers of the older host, 021).
            this.deviceIdTypeHandler = new DeviceIdTypeHandler(this.messageBroker);
            this.cleanInstallationMessageHandler = new CleanInstallationMessageHandler(this.messageBroker, this.dataStorage);
            // Started here and started again after a resume from suspend in OnPowerEvent.
            this.recurrentTimer.Value.Start();
            var serviceStatusProviderContainer =
                DiContainer.CompositionContainer.GetExportedValue<IServiceStatusProviderContainer>();
            // When the OAuth validator reports a switch from anonymous to registered, a manifest
            // update is sent with false as its first argument.
            this.acpOAuthvalidator.AnonymousToRegistered +=
                (sender, args) => { this.manifestUpdateSender.Value.SendManifestUpdate(false, "Anonymous to registered"); };

            this.connectionManager = DiContainer.CompositionContainer.GetExportedValue<IConnectionManager>();
            // The connection manager is started on its own before all other modules, and
            // StopServiceModules stops it after them.
            this.StartServiceModule(this.connectionManager);
            this.stopWatchEventLogger.LogEvent("StartConnectionManager");

            this.StartDesktopApplicationsService();
            this.stopWatchEventLogger.LogEvent("StartDesktopApplicationsService");
            this.StartServiceModules();
            this.stopWatchEventLogger.LogEvent("StartServiceModules");

            this.updateManager = DiContainer.CompositionContainer.GetExportedValue<IUpdateManager>();
            // A language change refreshes the backend device record and drops "/v2/apps" from both
            // the smart cache and the simple cache. A version change drops only the smart cache's
            // "/v2/app-instances". Each clear sits in its own try block, so a failure is logged as
            // a warning and does not block the next clear.
            this.updateManager.ProductChanged += (sender, args) =>
                {
                    if (args.CurrentLanguageName != args.PreviousLanguageName)
                    {
                        this.backendDeviceUpdater.Update();

                        // Reset ACP caches
                        try
                        {
                            // smartCacheFactory is null when ACP caching is disabled, hence the
                            // first null-conditional; the second one skips the clear when
                            // GetByPath returns null. Host and path must match the registration in
                            // CreateSmartCacheFactory.
                            this.smartCacheFactory?.GetByPath("backend", "/v2/apps")?.Clear();
                            this.logger.Value.Debug("'apps' in smartcache deleted because of language change.");
                        }
                        catch (Exception exception)
                        {
                            this.logger.Value.Warn("Clearing 'apps' smartcache failed. {0}", exception);
                        }

                        try
                        {
                            // Clears the same location in the simple response cache; any exception
                            // is caught below and logged.
                            this.simpleCache.Clear(new ResourceLocation("backend", "/v2/apps"));
                            this.logger.Value.Debug("'apps' in simplecache deleted because of language change.");
                        }
                        catch (Exception exception)
                        {
                            this.logger.Value.Warn("Clearing 'apps' simplecache failed. {0}", exception);
                        }
                    }

                    // Checked independently of the language test, so an update that changes both
                    // clears all three cache entries.
                    if (args.CurrentVersion != args.PreviousVersion)
                    {
                        try
                        {
                            this.smartCacheFactory?.GetByPath("backend", "/v2/app-instances")?.Clear();
                            this.logger.Value.Debug("'app-instances' deleted because of update.");
                        }
                        catch (Exception exception)
                        {
                            this.logger.Value.Warn("Clearing 'apps-instances' in smartcache failed. {0}", exception);
                        }
                    }
                };
            // A second, independent handler: any product change, of language or of version, sends
            // a manifest update with false as its first argument.
            this.updateManager.ProductChanged += (sender, args) =>
            {
                this.manifestUpdateSender.Value.SendManifestUpdate(false, "Product changed");
            };
            // Called after both handlers are attached, so any ProductChanged event it raises
            // reaches them.
            this.updateManager.UpgradeVersionAndLanguage();

            this.updatePreconditionChecker = DiContainer.CompositionContainer.GetExportedValue<IUpdatePreconditionChecker>();
            this.restartComputerHandler = DiContainer.CompositionContainer.GetExportedValue<IRestartComputerMessageHandler>();
            this.configSetMultiHandler = new ConfigSetMultiHandler(this.messageBroker);
            this.licenseUpdateHandler = DiContainer.CompositionContainer.GetExportedValue<ILicenseUpdateHandler>();
            this.blockLauncherUninstallChecker = DiContainer.CompositionContainer.GetExportedValue<IBlockLauncherUninstallChecker>();

            // Must follow ComposeExportedValues, which created the acpMessageBroker that the AV
            // app status proxy built there needs.
            this.CreateRepositories();
            this.stopWatchEventLogger.LogEvent("CreateRepositories");

            this.InitializeSubstitutes();
            this.stopWatchEventLogger.LogEvent("InitializeSubstitutes");

            // Either starts the reporter now or arms a ten-second retry timer; startup continues
            // either way.
            this.SendBundleId();
            this.stopWatchEventLogger.LogEvent("SendBundleId");

            this.speedupTrialScan = DiContainer.CompositionContainer.GetExportedValue<ISpeedupTrialScan>();
            this.backendConnectionHandler = DiContainer.CompositionContainer.GetExportedValue<IBackendConnectionHandler>();
            this.serviceModelStatusUpdater = DiContainer.CompositionContainer.GetExportedValue<IServiceModelStatusUpdater>();
            this.permanentConnectionManager = DiContainer.CompositionContainer.GetExportedValue<IPermanentConnectionManager>();
            this.sessionManager.Initialize();
            // Releases any OnSessionChange calls waiting on this event; everything above is
            // complete by this point.
            this.initialized.Set();
            this.stopWatchEventLogger.LogEvent("Initialized");
            this.stopWatchEventLogger.Stop();

            // The browser extension statuses repository is enabled only after the host is marked
            // initialized.
            statusesRepositoryBuilder.Enable();

            ServiceInitializationIndicator.SetInitialized();

            // Installing or removing a browser refreshes the backend device record and rebuilds
            // the service model dictionaries. The monitor raising these events is the one
            // ComposeExportedValues created and exported.
            this.browserMonitor.BrowserInstalled += (sender, args) =>
                {
                    this.backendDeviceUpdater.Update();
                    this.serviceModelListStorage.RefreshServiceModelDictionaries();
                };
            this.browserMonitor.BrowserUninstalled += (sender, args) =>
                {
                    this.backendDeviceUpdater.Update();
                    this.serviceModelListStorage.RefreshServiceModelDictionaries();
                };
            // Resolved now but started only by the delayed timer below.
            this.spotlightRolloutWorkflow = DiContainer.CompositionContainer.GetExportedValue<ISpotlightRolloutWorkflow>();
            this.StartSpotlightRolloutWorkflowDelayed();

            this.logger.Value.Debug("Service initialized.");
        }

        /// <summary>
        /// Starts a delayed timer with spans of 10 and 20 minutes. The timer is not kept in a
        /// field; OnDelayedTimeElapsed gets it back from its sender argument.
        /// </summary>
        private void StartSpotlightRolloutWorkflowDelayed()
        {
            var delayedTimer = new DelayedTimer(new PeriodicTimer(), new OneShotTimer());

            delayedTimer.Elapsed += this.OnDelayedTimeElapsed;

            this.logger.Value.Debug("Starting spotlight rollout workflow delayed.");
            delayedTimer.Start(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(20));
        }

        private void OnDelayedTimeElapsed(object sender, EventArgs args)
        {
            // A sender that is not a DelayedTimer is ignored.
            var delayedTimer = (sender as DelayedTimer);

            if (delayedTimer == null)
            {
                return;
            }

            // Without a valid active session the handler stays attached and the timer is not
            // stopped, so the check runs again if the timer raises Elapsed again.
            if (!this.sessionManager.GetActiveSession().IsValid)
            {
                return;
            }

            // Detaching and stopping before Start means this timer starts the workflow at most
            // once.
            delayedTimer.Elapsed -= this.OnDelayedTimeElapsed;
            delayedTimer.Stop();

            this.spotlightRolloutWorkflow.Start();
        }

        /// <summary>
        /// Fields assigned during startup; smartCacheFactory stays null when ACP caching is
        /// disabled.
        /// </summary>
        private ISpotlightRolloutWorkflow spotlightRolloutWorkflow;
        private IPermanentConnectionManager permanentConnectionManager;
        private ISmartCacheFactory smartCacheFactory;

        /// <summary>
        /// The current minimums and maximums are read only for the log line. The method then raises
        /// the minimum worker threads to 50 and keeps the completion port minimum as it was.
        /// Example: minimums of 8 and 8 become 50 and 8. workerThreadsDummy holds the maximum
        /// completion port threads.
        /// </summary>
        private void SetMinThreadsOfThreadPool()
        {
            int workerThreadsMin;
            int completionPortThreads;
            ThreadPool.GetMinThreads(out workerThreadsMin, out completionPortThreads);

            int workerThreadsMax;
            int workerThreadsDummy;
            ThreadPool.GetMaxThreads(out workerThreadsMax, out workerThreadsDummy);

            this.logger.Value.Info($"MinWorkerThreads: {workerThreadsMin}, MinCompletionPortThreads: {completionPortThreads}, MaxWorkerThreads: {workerThreadsMax}, MaxCompletionPortThreads: {workerThreadsDummy}");

            ThreadPool.SetMinThreads(50, completionPortThreads);
        }

        /// <summary>
        /// Passes null as the select function, unlike the watcher below, which keeps one event per
        /// path.
        /// </summary>
        private IFileWatcher CreateFileWatcherForFirefoxPreferences()
        {
            return this.CreateFileWatcher(null);
        }

        /// <summary>
        /// Within each aggregated batch, events are grouped by FullPath and only the last of each
        /// group is kept, with groups in order of first appearance. Example: [A changed, B changed,
        /// A renamed] becomes [A renamed, B changed].
        /// </summary>
        private IFileWatcher CreateFileWatcherForChromePreferences()
        {
            return this.CreateFileWatcher((list) => list
                .GroupBy((e) => e.FullPath)
                .Select((e) => e.Last()));
        }

        /// <summary>
        /// Events are gathered over a 10-second one-shot window before the select function is
        /// applied. The watcher listens for file name, last write and security changes, with false
        /// as its last argument.
        /// </summary>
        private FileWatcher CreateFileWatcher(Func<IEnumerable<FileSystemEventArgs>, IEnumerable<FileSystemEventArgs>> selectFunc)
        {
            var eventAggregator = new EventAggregator<FileSystemEventArgs>(
                new OneShotTimer(),
                TimeSpan.FromSeconds(10),
                selectFunc);

            return new FileWatcher(eventAggregator, ListenFileEnum.FileName | ListenFileEnum.LastWrite | ListenFileEnum.Security, false);
        }

        /// <summary>
        /// Built by hand from container parts; Initialize calls it after messageBroker has been
        /// resolved, and the handler needs that broker.
        /// </summary>
        private AvServiceStatusMessageHandler CreateAvServiceStatusMessageHandler()
        {
            return new AvServiceStatusMessageHandler(
                this.messageBroker, DiContainer.CompositionContainer.GetExportedValue<IAvConnector>(), DiContainer.CompositionContainer.GetExportedValue<ISessionManager>());
        }

        /// <summary>
        /// Runs after CreateRepositories, so the substitutes are registered once the repositories
        /// exist.
        /// </summary>
        private void InitializeSubstitutes()
        {
            var substituteRegistrator = DiContainer.CompositionContainer.GetExportedValue<ISubstituteRegistrator>();
            substituteRegistrator.RegisterSubstitutes();
        }

        /// <summary>
        /// Reading AcpMessageSerializer.Instance forces that singleton to be created during startup
        /// rather than on the first message; the variable serves no other purpose.
        /// </summary>
        private static void InitializeSerializer()
        {
            MessageSerializer.Initialize();

            // ReSharper disable once UnusedVariable
            AcpMessageSerializer serializer = AcpMessageSerializer.Instance;
        }

        /// <summary>
        /// Null modules are skipped. A false return from Start is logged as an error, and the
        /// caller still goes on to the next module.
        /// </summary>
        private void StartServiceModule(IServiceModule serviceModule)
        {
            if (serviceModule == null)
            {
                return;
            }

            this.logger.Value.Debug("Starting service module {0}...", serviceModule.Name);
            if (!serviceModule.Start())
            {
                this.logger.Value.Error("Starting service module {0} failed.", serviceModule.Name);
            }
            else
            {
                this.logger.Value.Debug("Starting service module {0} succeeded.", serviceModule.Name);
            }
        }

        private void StartDesktopApplicationsService()
        {
            this.StartServiceModule(DiContainer.CompositionContainer.GetExportedValue<IDesktopApplications>());
        }

        /// <summary>
        /// Also called from UpdateDefaultProxyOnSessionChange, so the process-wide default proxy is
        /// detected again when a new login session appears.
        /// </summary>
        private void UpdateDefaultWebProxy()
        {
            ProxyDetector.Instance.UpdateDefaultWebProxy();
        }

        /// <summary>
        /// Resolving each export brings the repository into being, and the fields hold on to it for
        /// the host's lifetime.
        /// </summary>
        private void CreateRepositories()
        {
            this.serviceModelListRepository =
                DiContainer.CompositionContainer.GetExportedValue<Dalrotia.Acp.IResourceRepository
                    <Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.AppDetailInformation>>();

            // GetExportedValues returns every export of the contract, so several repositories of
            // the same type may exist; ToList resolves them all now.
            this.deploymentRepository = DiContainer.CompositionContainer.GetExportedValues<IResourceRepository<ApplicationUserRelationInformation>>().ToList();

            this.specialActionsRepository = DiContainer.CompositionContainer.GetExportedValues<IResourceRepository<OpenActionData>>().ToList();

            this.devicesInfo = DiContainer.CompositionContainer.GetExportedValue<IResourceRepository<DeviceData>>();

            this.windowsServiceRepository =
                DiContainer.CompositionContainer.GetExportedValue
                    <Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.WindowsServiceState>>();

            this.appNotifier = DiContainer.CompositionContainer.GetExportedValue<IAppNotifier>();
            this.oeSettingsRepository = DiContainer.CompositionContainer.GetExportedValue<IResourceRepository<OeSettingsData>>();

            this.statusInformationRepository =
                DiContainer.CompositionContainer.GetExportedValue
                    <Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.StatusInformation>>();

            this.licensesRepository =
                DiContainer.CompositionContainer.GetExportedValue<Dalrotia.Acp.IResourceRepository<Dalrotia.Acp.Resources.ConnectClient.LicenseInformation>>();

            this.profileInfoRepository =
                DiContainer.CompositionContainer.GetExportedValue<Dalrotia.Acp.IResourceRepository<ProfileInfoData>>();

            this.bannersRepository = DiContainer.CompositionContainer.GetExportedValue<IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.BannerInformation>>();

            // Like the repositories above, these register themselves (under "launcher") when created; the notifiers
            // keep the expiring-licence and upgrade state they serve up to date.
            this.expiringLicensesRepository = DiContainer.CompositionContainer.GetExportedValue<IResourceRepository<ExpiredLicenseInformation>>();
            this.uiTabsRepository = DiContainer.CompositionContainer.GetExportedValue<IResourceRepository<UiTabData>>();
            this.renewalNotifier = DiContainer.CompositionContainer.GetExportedValue<IRenewalNotifier>();
            this.upgradeNotifier = DiContainer.CompositionContainer.GetExportedValue<IUpgradeNotifier>();

            this.actionsRepository = DiContainer.CompositionContainer.GetExportedValue<IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.Actions>>();
            this.loginUrlsRepository = DiContainer.CompositionContainer.GetExportedValue<IResourceRepository<LoginUrls>>();
            this.marketingCardsRepository = DiContainer.CompositionContainer.GetExportedValue<IResourceRepository<MarketingCardData>>();

            this.deviceInformationRepository =
                DiContainer.CompositionContainer
                    .GetExportedValue<Dalrotia.Acp.IResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.DeviceInformationData>>();

            this.appEventsRepository =
                DiContainer.CompositionContainer
                    .GetExportedValue<Dalrotia.Acp.IResourceRepositoryAsync<Dalrotia.OE.WinCore.RemoteResources.AppEvents>>();

            this.acpEndpointRepository = DiContainer.CompositionContainer.GetExportedValue<Dalrotia.Acp.Endpoints.IEndpointRepository>();
            this.avAvailabiliyProvider = DiContainer.CompositionContainer.GetExportedValue<IAvAvailabiliyProvider>();
            this.devicesNotifier = DiContainer.CompositionContainer.GetExportedValue<IDevicesNotifier>();
            this.ipmRepository = DiContainer.CompositionContainer.GetExportedValue<IIpmRepository>();

            // The IPM repository is registered by hand at launcher "/ipms", in the same way as the
            // endpoint repository in ComposeExportedValues.
            this.RegisterResourceRepository<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.Ipm>(this.ipmRepository, "/ipms");

            // The AV app status proxy uses acpMessageBroker both directly and through a
            // SynchronizedAcpRequester. Composing it into the container afterwards lets parts
            // resolved later import it as IAvAppStatusProxy.
            this.avAvAppStatusProxy = new AvAppStatusProxy(
                this.acpMessageBroker,
                new OneShotTimer(),
                new TimeoutTimer(new PeriodicTimer(), new OneShotTimer()),
                DiContainer.CompositionContainer.GetExportedValue<IErrorCodeLocalizedStringMapper>(),
                this.avAvailabiliyProvider,
                new SynchronizedAcpRequester(this.acpMessageBroker));

            DiContainer.CompositionContainer.ComposeExportedValue(this.avAvAppStatusProxy as IAvAppStatusProxy);
        }

        /// <summary>
        /// Puts hand-built objects into the container before the rest of startup resolves parts
        /// that import them. It also picks the ACP proxy: with caching disabled, messages pass
        /// through a TransparentProxy and simpleCache and smartCacheFactory stay null. Otherwise a
        /// SmartCacheProxy wraps a CacheProxy over the response cache.
        /// </summary>
        private void ComposeExportedValues()
        {
            DiContainer.CompositionContainer.ComposeExportedValue(DeviceInformation.Instance as IDeviceInformation);
            DiContainer.CompositionContainer.ComposeExportedValue<INamedPipeAuthTokenExtractor>(new NamedPipeAuthTokenExtractor());
            // Exported as a lazy wrapper, so the WiFi monitor is only constructed when an importer
            // reads Value.
            var wifiNetworkMonitorLazy = new WinCore.Lazy<IWifiNetworkMonitor>(() => new WifiNetworkMonitor());
            DiContainer.CompositionContainer.ComposeExportedValue(wifiNetworkMonitorLazy);
            // Named exports: importers asking for these contract names receive 100 and "launcher".
            // "launcher" is also the host used by the message broker and by
            // RegisterResourceRepository.
            DiContainer.CompositionContainer.ComposeExportedValue("MessageQueueMaxCapacity", 100);
            DiContainer.CompositionContainer.ComposeExportedValue("LauncherHost", "launcher");

            IProxy proxy;
            if (OeSharedSettings.Acp.Launcher.Caching.Disabled)
            {
                this.logger.Value.Info("ACP caching: disabled.");
                proxy = new Dalrotia.Acp.TransparentProxy();
            }
            else
            {
                this.logger.Value.Info("ACP caching: enabled.");
                IConfiguration configuration = this.CreateCacheConfiguration();
                this.simpleCache = this.CreateCache(configuration);
                DiContainer.CompositionContainer.ComposeExportedValue(this.simpleCache);
                // Smart cache data lives in its own file in the app data directory, separate from
                // the response cache's LiteDB file.
                this.cacheDataAccess = new CacheDataAccess(
                    OeProductInfo.Instance.MakeFullPathInAppDataDirectory("launcher.smartCache.litedb"));
                this.smartCacheFactory = this.CreateSmartCacheFactory(this.cacheDataAccess);
                DiContainer.CompositionContainer.ComposeExportedValue(this.smartCacheFactory);
                proxy = new Dalrotia.Acp.Caching.SmartCache.SmartCacheProxy(this.CreateCacheProxy(configuration, this.simpleCache), this.smartCacheFactory);
            }

            // A single broker for the "launcher" host is exported so other parts share it; the
            // remote resource registrator below is built on it.
            this.acpMessageBroker = this.CreateMessageBroker(proxy);
            DiContainer.CompositionContainer.ComposeExportedValue(this.acpMessageBroker);
            this.remoteResourceRegistrator = new RemoteResourceRegistrator(this.acpMessageBroker);
            DiContainer.CompositionContainer.ComposeExportedValue(this.remoteResourceRegistrator);
            var endpointRepository = new EndpointRepository();
            // Registered at launcher "/endpoints" before being exported as IEndpointRepository.
            this.RegisterResourceRepository(endpointRepository, "/endpoints");
            DiContainer.CompositionContainer.ComposeExportedValue<IEndpointRepository>(endpointRepository);
            DiContainer.CompositionContainer.ComposeExportedValue(this.assemblyLoadVerifier);

            // Created before BrowserExtensions, which passes this same monitor to both of its
            // repositories; Initialize later subscribes to its install and uninstall events.
            this.browserMonitor = this.CreateBrowserMonitor();
            DiContainer.CompositionContainer.ComposeExportedValue(this.browserMonitor);

            // Two browser extension repositories, each with its own extension monitor and
            // preferences file watcher, are combined with the matcher, the manifest reader and the
            // session manager. The session manager must already be resolved, and Initialize does
            // that before calling this method.
            var browserExtensions = new BrowserExtensions(
                new BrowserExtensionsRepository(
                    new ChromeBrowserExtensionMonitor(
                        DiContainer.CompositionContainer.GetExportedValue<IChromeInfo>(),
                        this.CreateFileWatcherForChromePreferences(),
                        SystemIOWrapper.Instance),
                    this.browserMonitor,
                    BrowserInfo.Instance),
                new BrowserExtensionsRepository(
                    new FirefoxBrowserExtensionMonitor(
                        DiContainer.CompositionContainer.GetExportedValue<IFirefoxInfo>(),
                        this.CreateFileWatcherForFirefoxPreferences(),
                        SystemIOWrapper.Instance),
                    this.browserMonitor,
                    BrowserInfo.Instance),
                DiContainer.CompositionContainer.GetExportedValue<IBrowserExtensionInfoMatcher>(),
                BrowserInfo.Instance,
                DiContainer.CompositionContainer.GetExportedValue<IManifestReader>(),
                this.sessionManager);

            DiContainer.CompositionContainer.ComposeExportedValue<IBrowserExtensions>(browserExtensions);
        }

        /// <summary>
        /// Watches the same StartMenuInternet clients key in both the 64-bit and the 32-bit
        /// registry view, so a browser registered in either view is seen.
        /// </summary>
        private IBrowserMonitor CreateBrowserMonitor()
        {
            return new BrowserMonitor(
                BrowserInfo.Instance,
                new RegistryKeyWatcher(
                    RegistryHive.LocalMachine,
                    @"SOFTWARE\Clients\StartMenuInternet\",
                    WinCore.Interface.RegistryView.Registry64,
                    true,
                    true),
                new RegistryKeyWatcher(
                    RegistryHive.LocalMachine,
                    @"SOFTWARE\Clients\StartMenuInternet\",
                    WinCore.Interface.RegistryView.Registry32,
                    true,
                    true));
        }

        /// <summary>
        /// Maps each backend "/v2" path to a database mapper and a name. The ProductChanged handler
        /// looks up "/v2/apps" and "/v2/app-instances" by the same host and path, so changing a
        /// path here changes what that handler clears.
        /// </summary>
        private ISmartCacheFactory CreateSmartCacheFactory(ICacheDataAccess cacheDataAccess)
        {
            var smartCacheFactory = new SmartCacheFactory(cacheDataAccess);
            smartCacheFactory.Register(
                new DataBaseMapper<App>(),
                new ResourceLocation("backend", "/v2/apps"),
                "apps");
            smartCacheFactory.Register(
                new DataBaseMapper<ProfileInfoData>(),
                new ResourceLocation("backend", "/v2/users"),
                "users");
            smartCacheFactory.Register(
                new AppInstanceDataBaseMapper(),
                new ResourceLocation("backend", "/v2/app-instances"),
                "app-instances");
            smartCacheFactory.Register(
                new DataBaseMapper<DeviceLicense>(),
                new ResourceLocation("backend", "/v2/device-licenses"),
                "device-licenses");
            smartCacheFactory.Register(
                new DataBaseMapper<License>(),
                new ResourceLocation("backend", "/v2/licenses"),
                "licenses");
            smartCacheFactory.Register(
                new DataBaseMapper<ResourceLocation>(),
                new ResourceLocation("backend", "/v2/resources"),
                "resources");
            smartCacheFactory.Register(
                new DataBaseMapper<Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.AbTest>(),
                new ResourceLocation("backend", "/v2/ab-tests"),
                "ab-tests");
            smartCacheFactory.Register(
                new DataBaseMapper<Device>(),
                new ResourceLocation("backend", "/v2/my-device"),
                "my-devices");

            return smartCacheFactory;
        }

        /// <summary>
        /// Every message goes through the given proxy, so the proxy that ComposeExportedValues
        /// passes in decides all caching.
        /// </summary>
        private IAcpMessageBroker CreateMessageBroker(IProxy proxy)
        {
            return new AcpMessageBroker("launcher", proxy);
        }

        /// <summary>
        /// Storage is a LiteDB file in the app data directory when the LiteDb setting is on, and
        /// memory otherwise. Either way it is wrapped in NonThrowingStorage, and the ResponseCache
        /// rules come from the shared configuration.
        /// </summary>
        private ICache CreateCache(IConfiguration configuration)
        {
            IStorage baseStorage;
            if (OeSharedSettings.Acp.Launcher.Caching.LiteDb)
            {
                this.logger.Value.Info("ACP caching: using litedb storage.");
                baseStorage = new LiteDbStorage(OeProductInfo.Instance.MakeFullPathInAppDataDirectory("launcher.cache.litedb"));
            }
            else
            {
                this.logger.Value.Info("ACP caching: using memory storage.");
                baseStorage = new MemoryStorage();
            }

            return new ResponseCache(new NonThrowingStorage(baseStorage), configuration);
        }

        private IProxy CreateCacheProxy(IConfiguration configuration, ICache cache)
        {
            return new CacheProxy(configuration, cache, "launcher");
        }

        /// <summary>
        /// Cache rules are read from a JSON file in the installation directory; the same
        /// configuration object feeds both ResponseCache and CacheProxy.
        /// </summary>
        private IConfiguration CreateCacheConfiguration()
        {
            return new FileBasedConfigurationProvider(OeProductInfo.Instance.MakeFullPathInInstallationDirectory("launcher.cache.config.json"));
        }

        /// <summary>
        /// Exposes a repository at host "launcher" and the given path through the global resource
        /// provider, which must already be resolvable from the container when this is called.
        /// </summary>
        private void RegisterResourceRepository<T>(Dalrotia.Acp.IResourceRepository<T> resourceRepository, string path) where T : class
        {
            var globalResourceProvider = DiContainer.CompositionContainer.GetExportedValue<IGlobalResourceProvider>();
            globalResourceProvider.RegisterResourceRepository(
                resourceRepository,
                new ResourceLocation
                {
                    Host = "launcher",
                    Path = path
                });
        }

        /// <summary>
        /// Logs the error and sends the update with true as its first argument, the only such call
        /// here.
        /// </summary>
        private void ServiceModelManifestValidationError(object sender, EventArgs e)
        {
            this.logger.Value.Warn("ServiceModelManifestValidationError");
            this.manifestUpdateSender.Value.SendManifestUpdate(true, "ServiceModelManifestValidationError");
        }

        /// <summary>
        /// Does nothing once the host is disposed, which ends the retries. A missing token or an
        /// invalid active session arms the ten-second retry. Otherwise a reporter is created,
        /// started with spans of one minute and one day, and asked to send once straight away.
        /// </summary>
        private void SendBundleId()
        {
            if (this.disposed)
            {
                return;
            }

            if (!this.acpOAuthvalidator.HasValidToken())
            {
                this.SendBundleIdDelayed();
                return;
            }

            if (!this.sessionManager.GetActiveSession().IsValid)
            {
                this.SendBundleIdDelayed();
                return;
            }

            this.bundleIdReporter = this.CreateBundleIdReporter();
            this.bundleIdReporter.StartSendingBundleId(TimeSpan.FromMinutes(1), TimeSpan.FromDays(1));
            this.bundleIdReporter.SendBundleId();
        }

        /// <summary>
        /// The timer and its handler are created only on the first delay, so repeated retries reuse
        /// one timer and never attach the handler twice; each retry restarts it with
        /// retryCheckBundlesDelay.
        /// </summary>
        private void SendBundleIdDelayed()
        {
            if (this.bundleIdDelayedTimer == null)
            {
                this.bundleIdDelayedTimer = new OneShotTimer();
                this.bundleIdDelayedTimer.Elapsed += (sender, args) => { this.SendBundleId(); };
            }

            this.bundleIdDelayedTimer.Start(this.retryCheckBundlesDelay);
        }

        /// <summary>
        /// Each call builds a new reporter with its own timeout timer; SendBundleId stores it so
        /// Dispose can release it.
        /// </summary>
        private BundleIdReporter CreateBundleIdReporter()
        {
            return new BundleIdReporter(
                new TimeoutTimer(new PeriodicTimer(), new OneShotTimer()),
                DiContainer.CompositionContainer.GetExportedValue<IDeployRequestSender>());
        }

        /// <summary>
        /// Modules start in export order, and a module whose Start fails does not stop the others.
        /// </summary>
        private void StartServiceModules()
        {
            foreach (IServiceModule serviceModule in this.serviceModules)
            {
                this.StartServiceModule(serviceModule);
            }
        }

        /// <summary>
        /// Resetting initialized first makes session change notifications that arrive during or
        /// after the stop wait instead of reaching stopped modules.
        /// </summary>
        public void OnStop(object sender, EventArgs args)
        {
            this.logger.Value.Debug("Stopping service...");
            this.initialized.Reset();
            this.StopServiceModules();
            this.logger.Value.Debug("Service stopped.");
        }

        /// <summary>
        /// Works like OnStop, plus the system preparation check, which runs only on shutdown.
        /// </summary>
        public void OnShutdown(object sender, EventArgs args)
        {
            this.logger.Value.Debug("Stopping service (system shutdown)...");
            this.initialized.Reset();
            this.StopServiceModules();
            this.DoSystemPreparationAction();
            this.logger.Value.Debug("Service stopped.");
        }

        /// <summary>
        /// The registry value must read exactly "1", which marks Windows setup's out-of-box stage.
        /// In that case the generated machine and telemetry ids are deleted; any other value, or
        /// none, leaves them in place.
        /// </summary>
        private void DoSystemPreparationAction()
        {
            if (this.RegistryAccess.GetValue(@"HKEY_LOCAL_MACHINE\System\Setup", "OOBEInProgress") == "1")
            {
                this.logger.Value.Info("System preparation is in progress. Deleting machine id.");
                GeneratedDeviceInfo.DeleteMachineId();
                GeneratedDeviceInfo.DeleteTelemetryId();
            }
        }

        /// <summary>
        /// serviceModules is null before Initialize resolves it and after Dispose. The connection
        /// manager is handled separately because it was started separately.
        /// </summary>
        private void StopServiceModules()
        {
            if (this.serviceModules != null)
            {
                foreach (IServiceModule serviceModule in this.serviceModules)
                {
                    this.StopServiceModule(serviceModule);
                }
            }

            this.StopServiceModule(this.connectionManager);
        }

        /// <summary>
        /// Null modules are skipped; Stop runs inside Catch.All, and a false return is logged as a
        /// warning.
        /// </summary>
        private void StopServiceModule(IServiceModule serviceModule)
        {
            if (serviceModule == null)
            {
                return;
            }

            this.logger.Value.Debug("Stopping service module {0}...", serviceModule.Name);
            Catch.All(
                () =>
                {
                    if (serviceModule.Stop())
                    {
                        this.logger.Value.Debug("Stopping service module {0} succeeded.", serviceModule.Name);
                    }
                    else
                    {
                        this.logger.Value.Warn("Stopping service module {0} failed.", serviceModule.Name);
                    }
                });
        }

        /// <summary>
        /// The dictionary is reinitialized for the active session's SID straight away, with null
        /// checks because this callback can arrive before Initialize has assigned these fields. The
        /// rest waits up to five minutes for initialized. On timeout, the stopwatch step log is
        /// attached to the error, so it shows the last startup step reached.
        /// </summary>
        public void OnSessionChange(object sender, SessionChangeEventArgs args)
        {
            this.serviceModelListStorage?.InitializeServiceModelDictionary(this.sessionManager?.GetActiveSession()?.UserSid);
            var timespan = TimeSpan.FromMinutes(5);
            if (this.initialized.WaitOne(timespan))
            {
                this.logger.Value.Debug(
                    "OnSessionChange called. New session id is {0}, sessionChangeReason {1}",
                    args.SessionChangeDescription.SessionId,
                    args.SessionChangeDescription.Reason);

                // The proxy is handled first, then the session manager, then each module in export
                // order.
                this.UpdateDefaultProxyOnSessionChange(args.SessionChangeDescription.Reason, args.SessionChangeDescription.SessionId);
                this.sessionManager?.OnSessionChange(args.SessionChangeDescription.SessionId, args.SessionChangeDescription.Reason);

                foreach (var serviceModule in this.serviceModules)
                {
                    serviceModule.OnSessionChange(args.SessionChangeDescription.SessionId, args.SessionChangeDescription.Reason);
                }
            }
            else
            {
                this.logger.Value.Error(
                    new Exception(this.stopWatchEventLogger.LogMessage),
                    "Time out while waiting for service host to be initialized.");
            }
        }

        private void UpdateDefaultProxyOnSessionChange(SessionChangeReason reason, int sessionId)
        {
            if (this.ShouldUpdateDefaultProxySettings(reason, sessionId))
            {
                this.logger.Value.Debug("Updating default web proxy on session {0}", reason);
                this.proxySettingsUserSessionId = sessionId;
                this.UpdateDefaultWebProxy();
            }
        }

        /// <summary>
        /// True only for a login-type reason in a session other than the one last refreshed.
        /// Example: starting from 0, a logon in session 1 refreshes and stores 1, a second login
        /// event for session 1 is ignored, and a logon in session 2 refreshes again.
        /// </summary>
        private bool ShouldUpdateDefaultProxySettings(SessionChangeReason sessionChangeReason, int sessionId)
        {
            return sessionChangeReason.IsKindOfLogin() && this.proxySettingsUserSessionId != sessionId;
        }

        public void OnPowerEvent(object sender, PowerBroadcastStatusEventArgs e)
        {
            // System may be in hibernate or suspend mode for a very long time.
            // Maybe an online timer needs an update.
            if (e.PowerBroadcastStatus != PowerBroadcastStatus.ResumeSuspend)
            {
                return;
            }

            this.recurrentTimer.Value.Start();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed guard makes repeated calls no-ops. initialized is reset even when disposing
        /// is false. Owned objects are disposed and set to null, and service modules are disposed
        /// only if they implement IDisposable. The event handle is closed last, after everything
        /// else has been released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            this.initialized.Reset();

            if (disposing)
            {
                if (this.cacheDataAccess != null)
                {
                    this.cacheDataAccess.Dispose();
                    this.cacheDataAccess = null;
                }

                if (this.bundleIdReporter != null)
                {
                    this.bundleIdReporter.Dispose();
                    this.bundleIdReporter = null;
                }

                if (this.serviceModules != null)
                {
                    // ReSharper disable SuspiciousTypeConversion.Global
                    foreach (IDisposable serviceModule in this.serviceModules.OfType<IDisposable>())
                    {
                        serviceModule.Dispose();
                    }

                    this.serviceModules = null;
                }

                if (this.updateManager != null)
                {
                    this.updateManager.Dispose();
                    this.updateManager = null;
                }

                // Checked through IsValueCreated, so disposing never resolves the timer from the
                // container.
                if (this.recurrentTimer.IsValueCreated)
                {
                    this.recurrentTimer.Value.Dispose();
                }

                if (this.servicesListManager != null)
                {
                    this.servicesListManager.Dispose();
                    this.servicesListManager = null;
                }

                if (this.bundleIdDelayedTimer != null)
                {
                    this.bundleIdDelayedTimer.Dispose();
                    this.bundleIdDelayedTimer = null;
                }

                if (this.checkForUpdatesDelayedTimer != null)
                {
                    this.checkForUpdatesDelayedTimer.Dispose();
                    this.checkForUpdatesDelayedTimer = null;
                }

                if (this.initialized != null)
                {
                    this.initialized.Close();
                }
            }

            // Set whether or not disposing is true; SendBundleId checks it, so a retry timer that
            // fires afterwards does nothing.
            this.disposed = true;
        }

        /// <summary>
        /// Only a ConfigurationException is caught and logged; any other exception propagates out
        /// of the constructor.
        /// </summary>
        private void SetDefaultCulture()
        {
            try
            {
                CultureSetter.SetDefaultCultureDefinedInAppsettings();
                ResourcePlaceholderInitializer.Initialize(
                    typeof(Properties.ResourcesEvreBexServiceHost),
                    "Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost",
                    typeof(Properties.ResourcesEvreBexServiceHost).Assembly);
            }
            catch (ConfigurationException e)
            {
                this.logger.Value.Error(e, "Unable to set the culture: ");
            }
        }

        /// <summary>
        /// OR-ing adds TLS 1.2 and keeps every protocol already enabled; a failure is only logged
        /// as a warning.
        /// </summary>
        private void TryEnableTls12Support()
        {
            this.TryEnableSecurityProtocol(SecurityProtocolType.Tls12, "TLS 1.2");
        }

        private void TryEnableSecurityProtocol(SecurityProtocolType protocol, string protocolDescription)
        {
            try
            {
                this.logger.Value.Debug($"Trying to enable {protocolDescription} support");

                ServicePointManager.SecurityProtocol |= protocol;

                this.logger.Value.Debug($"Successfully updated SecurityProtocol to use {protocolDescription}");
            }
            catch (Exception ex)
            {
                this.logger.Value.Warn($"Failed to enable {protocolDescription} support: {{0}}", ex.Message);
            }
        }

        /// <summary>
        /// Times one startup run. LogEvent appends the elapsed time and a step name to a growing
        /// text that LogMessage exposes; nothing here writes to the logger.
        /// </summary>
        private class StopWatchEventLogger
        {
            private readonly Stopwatch stopWatch;
            private string logMessage;

            public StopWatchEventLogger()
            {
                this.stopWatch = new Stopwatch();
            }

            public string LogMessage
            {
                get { return this.logMessage; }
            }

            public void Start()
            {
                this.stopWatch.Start();
            }

            public void Stop()
            {
                this.stopWatch.Stop();
            }

            public void LogEvent(string message)
            {
                TimeSpan elapsed = this.stopWatch.Elapsed;
                // Formats minutes, seconds and hundredths. Example: 1 min 5.347 s gives
                // "01:05.34". Only the Minutes component is shown, so a run of an hour or more
                // wraps back to "00".
                string elapsedTime = string.Format("{0:00}:{1:00}.{2:00}", elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds / 10);
                // Each call appends one line, so the text holds every step logged since the
                // stopwatch started.
                this.logMessage = this.logMessage + elapsedTime + "  " + message + " " + Environment.NewLine;
            }
        }
    }
}
