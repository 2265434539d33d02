/*
 * Hosts the product's background logic as a Windows service. OnStart only asks the service control
 * manager for extra start time and queues Initialize on the thread pool, so startup returns
 * quickly. Initialize builds the composition container, which is stored globally in DiContainer,
 * and resolves exported services. It then creates handlers and managers, starts every exported
 * service module, checks bundled products and finally marks the host initialized. Session changes
 * are forwarded to modules only while initialized is true; stop and dispose clear that flag.
 * Dispose releases the created components, and a disposed flag stops delayed bundle checks from
 * running afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.OE.Communicator.Interface;
using System.Configuration;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Dalrotia.OE.SpeedupConnector.Interface;


namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Implementation of a windows service.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class ServiceHost : ServiceBase
    {
        private UpdateManager updateManager;
        private IEnumerable<IServiceModule> serviceModules;
        private DeviceStatusHandler deviceStatusHandler;
        private ServicesListManager servicesListManager;
        private BundleIdReporter bundleIdReporter;
        private ISpeedupTrialScan speedupTrialScan;
        private ISystrayStartHandler systrayStartHandler;

        private IManifestUpdateChecker manifestUpdateChecker;
        private UpdatePreconditionChecker updatePreconditionChecker;
        private DeviceIdTypeHandler deviceIdTypeHandler;
        private EventTrackerSwitch eventTrackerSwitch;
        private RestartComputerMessageHandler restartComputerHandler;
        private IOneShotTimer checkBundlesDelayedTimer;
        /// <summary>
        /// Delay before retrying the bundled-products check when no user is logged on; the same
        /// delay is used for every retry.
        /// </summary>
        private readonly TimeSpan retryCheckBundlesDelay = TimeSpan.FromSeconds(10);
        private IOneShotTimer checkForUpdatesDelayedTimer;
        private ICommunicator communicator;
        private IDataStorage dataStorage;
        private ConfigSetMultiHandler configSetMultiHandler;
        private MixPanelComputerProfileUpdater mixPanelComputerProfileUpdater;
        private IAvLicenseUpdateHandler avLicenseUpdateHandler;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private bool disposed;
        /// <summary>
        /// Set only at the end of Initialize and cleared by OnStop and Dispose; OnSessionChange
        /// relies on it because serviceModules is assigned on a worker thread.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceHost"/> class.
        /// </summary>
        public ServiceHost()
        {
            this.ServiceName = Properties.ResourcesEvreBexServiceHost.ServiceHostName;
            this.CanHandleSessionChangeEvent = true;
            this.AutoLog = true;
        }

        /// <summary>
        /// Relative names are resolved against the application base directory rather than the
        /// process working directory, so the plugin assemblies are found next to the executable.
        /// </summary>
        private static AssemblyCatalog CreateAssemblyCatalog(string assemblyPath)
        {
            // Supports relative and absolute path
            if (!Path.IsPathRooted(assemblyPath))
            {
                assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyPath);
            }
            return new AssemblyCatalog(assemblyPath);
        }

        /// <summary>
        /// Every listed assembly is combined into one catalog; each name goes through
        /// CreateAssemblyCatalog, so the files are expected in the application base directory.
        /// </summary>
        private static CompositionContainer CreateCompositionContainer()
        {
            return new CompositionContainer(
                    new AggregateCatalog
                    {
                        Catalogs =
                        {
                            CreateAssemblyCatalog("Dalrotia.OE.Communicator.dll"),
                            CreateAssemblyCatalog("Dalrotia.OE.WinCore.dll"),
                            CreateAssemblyCatalog("Dalrotia.OE.AvConnector.dll"),
                            CreateAssemblyCatalog(@"Dalrotia.OE.BrowserExtensionConnector.dll"),
                            CreateAssemblyCatalog("Dalrotia.OE.SpeedupConnector.dll"),
                            CreateAssemblyCatalog(@"Dalrotia.OE.ServiceHost.exe")
                        }
                    });
        }

        /// <summary>
        /// Initialization runs on a thread-pool thread, so OnStart returns before the service is
        /// ready; callers must not assume modules are running when OnStart completes.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            if (IsInConsoleMode() == false)
            {
                // This is required in case we get a response from the store immediately after startup and it takes some time to initialize the service.
                const int additionalStartTime = 60000;
                // Value is in milliseconds, so 60000 asks for one extra minute.
                this.RequestAdditionalTime(additionalStartTime);
            }

            ThreadPool.QueueUserWorkItem(Initialize);
        }

        /// <summary>
        /// The order matters: the container must be set in DiContainer before any GetExportedValue
        /// call, and service modules start only after the handlers and managers they may rely on
        /// are created.
        /// </summary>
        private void Initialize(object obj)
        {
            this.ProtectCurrentProcess();

            this.SetDefaultCulture();

            // The setting is read as minutes; for example, a value of 60 gives a one-hour
            // interval.
            OeProductInfo.Instance.UpdateInterval = TimeSpan.FromMinutes(Settings.Default.UpdateInterval);

            DiContainer.CompositionContainer = CreateCompositionContainer();
            this.systrayStartHandler = DiContainer.CompositionContainer.GetExportedValue<ISystrayStartHandler>();
            //Needed since IDataStorage is not exported as IServiceModule and is not used otherwise
            this.dataStorage = DiContainer.CompositionContainer.GetExportedValue<IDataStorage>();
            this.communicator = DiContainer.CompositionContainer.GetExportedValue<ICommunicator>();
            IServiceStatusProviderContainer serviceStatusProviderContainer = DiContainer.CompositionContainer.GetExportedValue<IServiceStatusProviderContainer>();

            this.deviceStatusHandler = this.CreateDeviceStatusHandler(serviceStatusProviderContainer);
            this.servicesListManager = this.CreateServicesListManager(serviceStatusProviderContainer);
            this.serviceModules = DiContainer.CompositionContainer.GetExportedValues<IServiceModule>();

            IMessageBroker messageBroker = DiContainer.CompositionContainer.GetExportedValue<IMessageBroker>();
            this.eventTrackerSwitch = new EventTrackerSwitch(messageBroker);

            IProfileInfo profileInfo = DiContainer.CompositionContainer.GetExportedValue<IProfileInfo>();
            // Profile info is refreshed each time authentication succeeds; the subscription is
            // made before later steps that may authenticate.
            this.communicator.Authenticator.OnAuthenticationSucceeded += profileInfo.UpdateProfileInfo;

            // Runs on every start; it does nothing once the stored property is gone.
            this.MigrateSoftAuthenticationId(this.dataStorage);

            AvProductInfo.UpdateProductId();
            this.manifestUpdateChecker = DiContainer.CompositionContainer.GetExportedValue<IManifestUpdateChecker>();

            this.updateManager = this.CreateUpdateManager(this.communicator);
            // Upgrade runs before the recurring manifest check is started.
            this.updateManager.UpgradeVersion();

            this.manifestUpdateChecker.StartRecurrentUpdateCheck(TimeSpan.FromMinutes(Settings.Default.UpdateInterval));

            this.updatePreconditionChecker = new UpdatePreconditionChecker(this.communicator, new WindowsInstallerServiceHelper());

            this.deviceIdTypeHandler = new DeviceIdTypeHandler(this.communicator);
            this.restartComputerHandler = new RestartComputerMessageHandler(this.communicator);
            this.configSetMultiHandler = new ConfigSetMultiHandler(messageBroker);

            // The updater gets its own delayed timer built from a periodic and a one-shot timer,
            // and is started with a one-day period.
            this.mixPanelComputerProfileUpdater = new MixPanelComputerProfileUpdater(dataStorage, EventTracker.Instance, new DelayedTimer(new PeriodicTimer(), new OneShotTimer()));
            this.mixPanelComputerProfileUpdater.StartRecurrentUpdateCheck(TimeSpan.FromDays(1));

            IDesktopApplications desktopApplications = DiContainer.CompositionContainer.GetExportedValue<IDesktopApplications>();
            desktopApplications.Start();

            this.avLicenseUpdateHandler = DiContainer.CompositionContainer.GetExportedValue<IAvLicenseUpdateHandler>();

            // Modules start after every handler above exists; a module whose Start returns false
            // is logged but does not stop the others.
            this.StartServiceModules();

            // Can arrange its own delayed retry, so initialization continues without waiting for a
            // logged-on user.
            this.CheckBundledProducts();

            this.speedupTrialScan = DiContainer.CompositionContainer.GetExportedValue<ISpeedupTrialScan>();

            // Set last, so session changes are forwarded only after all modules have been started.
            this.initialized = true;

            this.logger.Value.Debug("Service initialized.");
        }

        /// <summary>
        /// The registered-user behavior is built here with the communicator, while the
        /// anonymous-user connector is taken from the container.
        /// </summary>
        private DeviceStatusHandler CreateDeviceStatusHandler(IServiceStatusProviderContainer serviceStatusProviderContainer)
        {
            return new DeviceStatusHandler(serviceStatusProviderContainer,
                this.communicator,
                // The behavior for the status change is different for the anonymous and the registered user
                // As a result the class is instantiated here.
                new RegisteredUserDeviceStatusChangeBehavior(this.communicator),
                DiContainer.CompositionContainer.GetExportedValue<IAnonymousUserDeviceStatusConnector>());
        }

        /// <summary>
        /// The list manager receives the install queue, the model list storage, the
        /// bundled-products file in the installation directory and the desktop applications export.
        /// </summary>
        private ServicesListManager CreateServicesListManager(IServiceStatusProviderContainer serviceStatusProviderContainer)
        {
            // Service Install Queue and ServiceModel List Storage are not exported as IServiceModule and are not used otherwise
            var serviceInstallQueue = new ServiceInstallQueue(this.communicator);
            var serviceModelListStorage = DiContainer.CompositionContainer.GetExportedValue<IServiceModelListStorage>();

            // Subscribed here so that a manifest validation failure triggers a forced update check
            // for as long as the storage exists.
            serviceModelListStorage.ServiceModelManifestValidationError += this.ServiceModelManifestValidationError;

            string path = OeProductInfo.Instance.MakeFullPathInInstallationDirectory("BundledProducts.xml");
            var bundledProductsStorage = new BundledProductsStorage(path);

            IDesktopApplications desktopApplications = DiContainer.CompositionContainer.GetExportedValue<IDesktopApplications>();
            return new ServicesListManager(serviceStatusProviderContainer, this.communicator, serviceInstallQueue, serviceModelListStorage, bundledProductsStorage, desktopApplications);
        }

        /// <summary>
        /// Forces an immediate update check, then restarts the logged-on user's recurring timer
        /// with the configured interval, so the next regular check is counted from now.
        /// </summary>
        private void ServiceModelManifestValidationError(object sender, EventArgs e)
        {
            this.logger.Value.Warn("ServiceModelManifestValidationError");
            this.manifestUpdateChecker.CheckForUpdate(true);
            this.manifestUpdateChecker.ResetTimerForUser(SessionUtils.GetLoggedOnUserSid(), TimeSpan.FromMinutes(Settings.Default.UpdateInterval));
        }

        /// <summary>
        /// Also runs from the retry timer, so it first returns if the host has been disposed in the
        /// meantime.
        /// </summary>
        private void CheckBundledProducts()
        {
            if (this.disposed)
            {
                return;
            }

            // Success starts reporting; NoLoggedInUser schedules a retry; any other result ends
            // checking without further action.
            ServicesListManager.CheckBundledProductsResult result = this.servicesListManager.CheckBundledProductsConfiguration();
            if(result == ServicesListManager.CheckBundledProductsResult.Success)
            {
                this.bundleIdReporter = this.CreateBundleIdReporter(this.communicator);
                this.bundleIdReporter.SendBundleId();
                // Sends once right away, then passes one minute as the interval and one day as the
                // timeout to the reporter's timer.
                this.bundleIdReporter.StartSendingBundleId(TimeSpan.FromMinutes(1), TimeSpan.FromDays(1));
            }
            else if(result == ServicesListManager.CheckBundledProductsResult.NoLoggedInUser)
            {
                this.CheckBundledProductsDelayed();
            }
        }

        /// <summary>
        /// The one-shot timer is created and subscribed only once and then restarted on each retry.
        /// Example: at boot with no user logged on, the check repeats every 10 seconds until it
        /// returns something other than NoLoggedInUser.
        /// </summary>
        private void CheckBundledProductsDelayed()
        {
            if (this.checkBundlesDelayedTimer == null)
            {
                this.checkBundlesDelayedTimer = new OneShotTimer();
                this.checkBundlesDelayedTimer.Elapsed += delegate
                {
                    this.CheckBundledProducts();
                };
            }
            this.checkBundlesDelayedTimer.Start(this.retryCheckBundlesDelay);
        }

        /// <summary>
        /// A null property means nothing is left to move, so the registry is not touched.
        /// </summary>
        private void MigrateSoftAuthenticationId(IDataStorage dataStorage)
        {
            string softAuthIdFromDataStorage = dataStorage.GetApplicationProperty("SoftAuthenticationId");
            if(softAuthIdFromDataStorage == null)
            {
                return;
            }

            this.StoreSoftAuthenticationIdAndRemoveFromDataStorage(dataStorage, softAuthIdFromDataStorage);
        }

        /// <summary>
        /// The id is saved for the logged-on user's SID and overwrites any value already there.
        /// </summary>
        private void StoreSoftAuthenticationIdAndRemoveFromDataStorage(IDataStorage dataStorage, string softAuthIdFromDataStorage)
        {
            var softAuthIdStorage = new SoftAuthenticationIdStorage(new RegistryAccess());
            string sid = SessionUtils.GetLoggedOnUserSid();
            try
            {
                softAuthIdStorage.Save(sid, softAuthIdFromDataStorage, AlreadyExistsBehavior.Overwrite);
                // The property is deleted only after Save succeeds; on failure it stays in data
                // storage and the move is attempted again on the next start.
                dataStorage.DeleteApplicationProperty("SoftAuthenticationId");
            }
            catch (Exception ex)
            {
                // ignore
                this.logger.Value.Error(ex, "Could not store soft authentication id.");
            }
        }

        private BundleIdReporter CreateBundleIdReporter(ICommunicator communicator)
        {
            var periodicTimer = new PeriodicTimer();
            var oneShotTimer = new OneShotTimer();
            var timeoutTimer = new TimeoutTimer(periodicTimer, oneShotTimer);
            return new BundleIdReporter(communicator, timeoutTimer);
        }

        /// <summary>
        /// Failures are only logged; there is no rollback of modules already started.
        /// </summary>
        private void StartServiceModules()
        {
            foreach (IServiceModule serviceModule in this.serviceModules)
            {
                bool ok = serviceModule.Start();
                if (!ok)
                {
                    this.logger.Value.Error("Starting service module {0} failed.", serviceModule.Name);
                }
                else
                {
                    this.logger.Value.Debug("Starting service module {0} succeeded.", serviceModule.Name);
                }
            }
        }

        /// <summary>
        /// Each call wires a new downloader, process wrapper, updater, notifier and registry access
        /// into the update manager.
        /// </summary>
        private UpdateManager CreateUpdateManager(ICommunicator communicator)
        {
            var fileDownloader = new FileDownloader();
            var processWrapper = new ProcessWrapper();
            var updater = new Updater(processWrapper);
            var updateAvailibilityNotifier = new UpdateAvailibilityNotifier(communicator);
            var registryAccess = new RegistryAccess();
            return new UpdateManager(communicator, fileDownloader, updater, updateAvailibilityNotifier, registryAccess);
        }

        /// <summary>
        /// Determines whether the service runs in console mode or not.
        /// </summary>
        /// <returns>true, if no arguments were passed in, otherwise it returns false.</returns>
        private bool IsInConsoleMode()
        {
            // ServiceHandle is zero when the process was not started by the service control
            // manager, so a zero handle is treated as console mode.
            return this.ServiceHandle == IntPtr.Zero;
        }

        /// <summary>
        /// Actions executed when the service is stopping.
        /// </summary>
        protected override void OnStop()
        {
            this.logger.Value.Debug("Stopping service...");
            // Cleared before stopping modules, so session changes arriving during shutdown are no
            // longer forwarded.
            this.initialized = false;
            this.StopServiceModules();
            this.logger.Value.Debug("Service stopped.");
        }

        /// <summary>
        /// The null check covers a stop that arrives before the worker thread has assigned
        /// serviceModules.
        /// </summary>
        private void StopServiceModules()
        {
            if (this.serviceModules != null)
            {
                foreach (IServiceModule serviceModule in this.serviceModules)
                {
                    this.logger.Value.Debug("Stopping service module {0}...", serviceModule.Name);
                    // Each module's Stop is called inside its own Catch.All; a true result is
                    // logged at Debug level and false at Warn.
                    Catch.All(() =>
                        {
                            bool ok = serviceModule.Stop();
                            if (ok)
                            {
                                this.logger.Value.Debug("Stopping service module {0} succeeded.", serviceModule.Name);
                            }
                            else
                            {
                                this.logger.Value.Warn("Stopping service module {0} failed.", serviceModule.Name);
                            }
                        });
                }
            }
        }

        /// <summary>
        /// The base handler is always called, whether or not modules were notified.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            if (this.initialized)
            {
                foreach (IServiceModule serviceModule in this.serviceModules)
                {
                    serviceModule.OnSessionChange(changeDescription.SessionId, changeDescription.Reason);
                }
            }

            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// Modules are disposed only if they implement IDisposable. Clearing initialized first
        /// stops session forwarding, and setting disposed makes a pending bundle-check retry return
        /// early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.initialized = false;
                if (disposing)
                {
                    if (this.bundleIdReporter != null)
                    {
                        this.bundleIdReporter.Dispose();
                        this.bundleIdReporter = null;
                    }

                    if(this.serviceModules != null)
                    {
                        foreach(IDisposable disposableServiceModule in this.serviceModules.OfType<IDisposable>())
                        {
                            disposableServiceModule.Dispose();
                        }
                        this.serviceModules = null;
                    }
                            
                    if (this.updateManager != null)
                    {
                        this.updateManager.Dispose();
                        this.updateManager = null;
                    }

                    if (this.manifestUpdateChecker != null)
                    {
                        this.manifestUpdateChecker.Dispose();
                        this.manifestUpdateChecker = null;
                    }

                    if (this.servicesListManager != null)
                    {
                        this.servicesListManager.Dispose();
                        this.servicesListManager = null;
                    }

                    if (this.checkBundlesDelayedTimer != null)
                    {
                        this.checkBundlesDelayedTimer.Dispose();
                        this.checkBundlesDelayedTimer = null;
                    }

                    if (this.deviceStatusHandler != null)
                    {
                        this.deviceStatusHandler.Dispose();
                        this.deviceStatusHandler = null;
                    }
               
                    if (this.checkForUpdatesDelayedTimer != null)
                    {
                        this.checkForUpdatesDelayedTimer.Dispose();
                        this.checkForUpdatesDelayedTimer = null;
                    }
                }

                // The base class is disposed before the flag is set; a repeated call skips the
                // whole block.
                base.Dispose(disposing);
                this.disposed = true;
            }
        }
        
        /// <summary>
        /// Only a ConfigurationException is caught and logged; the service then continues with the
        /// existing culture.
        /// </summary>
        private void SetDefaultCulture()
        {
            // Internally set the CurrentSetDefaultCulture
            // This is required in case a specific culture is defined for the windows service.

            try
            {
                CultureSetter.SetDefaultCultureDefinedInAppsettings();

                //Sets the ressource type so that the refresh does not get confused by the fact that no type is known.
                ResourcePlaceholderInitializer.Initialize(typeof(ResourcesEvreBexServiceHost), "Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost", typeof(ResourcesEvreBexServiceHost).Assembly);
            }
            catch (ConfigurationException ex)
            {
                this.logger.Value.Error(ex, "Unable to set the culture: ");
            }
        }

        /// <summary>
        /// Runs first in Initialize, before any component is created.
        /// </summary>
        private void ProtectCurrentProcess()
        {
            var processProtector = new ProcessProtector();
            processProtector.ProtectCurrentProcess();
        }
    }
}
