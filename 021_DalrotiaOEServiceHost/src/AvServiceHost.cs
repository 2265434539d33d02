/*
 * Runs as a Windows service that hosts the product's service modules. OnStart asks the service
 * control manager for extra start time and hands all work to a thread-pool thread. There
 * Initialize builds the shared composition container from four assemblies beside the executable
 * and resolves the communicator and the modules. It then records first-start state, wires up the
 * update, status and device handlers and finally starts every module. OnStop, OnSessionChange and
 * Dispose work on the module list captured there, and each checks it for null because these calls
 * can come before Initialize has filled it or after Dispose has cleared it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Dalrotia.OE.ServiceHost.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class AvServiceHost : ServiceBase
    {
        /// <summary>
        /// Extra start time of 60 seconds, passed to RequestAdditionalTime as 60000 milliseconds.
        /// </summary>
        private readonly TimeSpan additionalTime = TimeSpan.FromSeconds(60);
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private UserIdMessageHandler userIdMessageHandler;
        private UpdateManager updateManager;
        private IEnumerable<IServiceModule> serviceModules;
        private DeviceStatusHandler deviceStatusHandler;
        private ServicesListManager servicesListManager;
        private bool disposed;
        private IUpdateAvailabilityChecker updateAvailabilityChecker;
        private UpdatePreconditionChecker updatePreconditionChecker;
        private DeviceIdTypeHandler deviceIdTypeHandler;
        private IContainer components;

        public AvServiceHost()
        {
            InitializeComponent();
            // Needed for the service control manager to deliver session events to OnSessionChange.
            CanHandleSessionChangeEvent = true;
            AutoLog = true;
        }

        /// <summary>
        /// Relative names are resolved against the application base directory rather than the
        /// process's current directory.
        /// </summary>
        private static AssemblyCatalog CreateAssemblyCatalog(string assemblyPath)
        {
            if (!Path.IsPathRooted(assemblyPath))
            {
                assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyPath);
            }

            return new AssemblyCatalog(assemblyPath);
        }

        private static CompositionContainer CreateCompositionContainer()
        {
            // Every export in these four assemblies becomes reachable through DiContainer; a
            // missing assembly file makes building its catalog throw.
            return new CompositionContainer(
                new AggregateCatalog
                {
                    Catalogs =
                    {
                        CreateAssemblyCatalog("Dalrotia.OE.Communicator.dll"),
                        CreateAssemblyCatalog("Dalrotia.OE.WinCore.dll"),
                        CreateAssemblyCatalog("Dalrotia.OE.AvConnector.dll"),
                        CreateAssemblyCatalog("Dalrotia.OE.AbsMonitor.dll")
                    }
                }
            );
        }

        protected override void OnStart(string[] args)
        {
            // Without a service handle there is no service control manager to grant extra time, so
            // the request is skipped.
            if (!IsInConsoleMode())
            {
                RequestAdditionalTime((int)additionalTime.TotalMilliseconds);
            }

            // OnStart returns without waiting for initialization; exceptions thrown in Initialize
            // are not caught here.
            ThreadPool.QueueUserWorkItem(Initialize);
        }

        private void Initialize(object obj)
        {
            ProtectCurrentProcess();
            // The culture is set before any later step that reads localized resources.
            SetDefaultCulture();

            // Must be assigned before anything looks up exports through DiContainer; the
            // installers' status-provider lookups return null until this line has run.
            DiContainer.CompositionContainer = CreateCompositionContainer();

            serviceModules = DiContainer.CompositionContainer.GetExportedValues<IServiceModule>();

            var communicator = DiContainer.CompositionContainer.GetExportedValue<Dalrotia.OE.Communicator.Interface.ICommunicator>();

            var avatarImage = new AvatarImage(communicator);

            // The avatar image is refreshed after every successful authentication, not only once
            // at start.
            communicator.Authenticator.OnAuthenticationSucceeded += avatarImage.Update;

            EventTracker.Instance.UserId = communicator.Authenticator.UserId;

            AvProductInfo.UpdateProductId();

            var dataStorage = new DataStorage();

            // On the first start after installation the install event and the new device id are
            // sent; the ServiceHostFirstStart property is rewritten on every start, to "yes" or
            // "no".
            if (OeProductInfo.Instance.IsJustInstalled)
            {
                MixPanelSendMiniGuiInstalled();
                SendDeviceIdValuesAsync();
                dataStorage.SetApplicationProperty("ServiceHostFirstStart", "yes");
            }
            else
            {
                dataStorage.SetApplicationProperty("ServiceHostFirstStart", "no");
            }

            userIdMessageHandler = new UserIdMessageHandler(communicator);

            updateManager = CreateUpdateManager(communicator);
            // UpgradeVersion runs once per service start, right after the manager is built.
            updateManager.UpgradeVersion();

            updateAvailabilityChecker = new UpdateAvailabilityChecker(communicator, new ComputerAndServicesInfo());
            // Both values are read from settings in minutes: first the repeat interval, then the
            // delay before the first check.
            updateAvailabilityChecker.StartRecurrentUpdateCheck(
                TimeSpan.FromMinutes(Settings.Default.UpdateInterval),
                TimeSpan.FromMinutes(Settings.Default.InitialUpdateCheckDelay));

            updatePreconditionChecker = new UpdatePreconditionChecker(communicator, new WindowsInstallerServiceHelper());

            // One provider container is shared by the device status handler and the services list
            // manager.
            var serviceStatusProviderContainer = new ServiceStatusProviderContainer(serviceModules);

            deviceStatusHandler = new DeviceStatusHandler(serviceStatusProviderContainer, communicator);
            servicesListManager = new ServicesListManager(serviceStatusProviderContainer, communicator, dataStorage);
            deviceIdTypeHandler = new DeviceIdTypeHandler(communicator);

            // Modules start only after every handler above has been created.
            StartServiceModules();

            // The bundled-products check runs after the modules have been started.
            servicesListManager.CheckBundledProductsConfiguration();

            // Without an authentication token the status is sent once without authentication.
            if (!communicator.Authenticator.HasToken())
            {
                SendAnonymousSyncStatus(communicator);
            }

            logger.Value.Debug("Service initialized.");
        }

        /// <summary>
        /// The payload is built outside the try block, so only a failing send is caught; that
        /// failure is logged as a warning and not rethrown.
        /// </summary>
        private void SendAnonymousSyncStatus(Dalrotia.OE.Communicator.Interface.ICommunicator communicator)
        {
            var computerAndServicesInfo = new ComputerAndServicesInfo();
            var devCheckUpdatePayload = computerAndServicesInfo.CreateMessagePayload();

            try
            {
                logger.Value.Debug("Sending Anonymous sync status...");
                communicator.SendMessageWithoutAuthentication(
                    Message.CreateMessage("DEV.ANONYMOUS.SYNC_STATUS", devCheckUpdatePayload));
            }
            catch (Exception exception)
            {
                logger.Value.Warn("Sending Anonymous sync status failed: {0}", exception.Message);
            }
        }

        private void SendDeviceIdValuesAsync()
        {
            var statisticBackendEvent = new StatisticsBackend();
            statisticBackendEvent.SendNewDeviceIdGenerated();
        }

        private void StartServiceModules()
        {
            foreach (var serviceModule in serviceModules)
            {
                serviceModule.Start();
            }
        }

        private void MixPanelSendMiniGuiInstalled()
        {
            var eventProperties = GetMiniguiInstalledEventProperties();
            EventTracker.Instance.TrackEventAsync("MiniGUI Install Success", eventProperties);
        }

        /// <summary>
        /// download_source and bundle_id are added only when non-empty, while custom_token is
        /// always present as "yes" or "no".
        /// </summary>
        private Dictionary<string, string> GetMiniguiInstalledEventProperties()
        {
            IDataStorage dataStorage = new DataStorage();
            var eventProperties = new Dictionary<string, string>();

            var downloadSource = dataStorage.GetApplicationProperty("DOWNLOAD_SOURCE");
            if (!String.IsNullOrEmpty(downloadSource))
            {
                eventProperties.Add("download_source", downloadSource);
            }

            // The bundle id is deleted from storage as it is read, so a later call finds no value
            // and leaves bundle_id out.
            var bundleId = dataStorage.GetAndDeleteApplicationProperty("BUNDLE_ID");
            if (!String.IsNullOrEmpty(bundleId))
            {
                eventProperties.Add("bundle_id", bundleId);
            }

            var token = dataStorage.GetApplicationProperty("customKitToken");
            eventProperties.Add("custom_token", !String.IsNullOrEmpty(token) ? "yes" : "no");
            
            return eventProperties;
        }

        private UpdateManager CreateUpdateManager(Dalrotia.OE.Communicator.Interface.ICommunicator communicator)
        {
            var fileDownloader = new FileDownloader();
            var processWrapper = new ProcessWrapper();
            var updater = new Updater(processWrapper);
            var updateAvailibilityNotifier = new UpdateAvailibilityNotifier(communicator);
            return new UpdateManager(communicator, fileDownloader, updater, updateAvailibilityNotifier);
        }

        private bool IsInConsoleMode()
        {
            // A zero handle means the process was not started by the service control manager.
            return ServiceHandle == IntPtr.Zero;
        }

        /// <summary>
        /// Each module's Stop runs inside Catch.All, and a false result is logged as a warning
        /// while the loop goes on to the next module.
        /// </summary>
        protected override void OnStop()
        {
            logger.Value.Debug("Stopping service...");
            if (serviceModules != null)
            {
                foreach (var serviceModule in serviceModules)
                {
                    logger.Value.Debug("Stopping service module {0}...", serviceModule.Name);
                    Catch.All(
                        () =>
                        {
                            var result = serviceModule.Stop();
                            if (result)
                            {
                                logger.Value.Debug("Service module {0} stopped successfully.", serviceModule.Name);
                            }
                            else
                            {
                                logger.Value.Warn("Service module {0} did not stop successfully.", serviceModule.Name);
                            }
                        });
                }
            }
            logger.Value.Debug("Service stopped.");
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            if (serviceModules != null)
            {
                foreach (var serviceModule in serviceModules)
                {
                    serviceModule.OnSessionChange(changeDescription.SessionId, changeDescription.Reason);
                }
            }
            // Modules are told of the session change before the base class handles it.
            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; only modules that implement
        /// IDisposable are disposed, and each field is cleared after release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                        components = null;
                    }

                    if (serviceModules != null)
                    {
                        foreach (var disposable in serviceModules.OfType<IDisposable>())
                        {
                            disposable.Dispose();
                        }
                        // Clearing the list makes later OnStop or OnSessionChange calls skip their
                        // module loops.
                        serviceModules = null;
                    }

                    if (updateManager != null)
                    {
                        updateManager.Dispose();
                        updateManager = null;
                    }

                    if (updateAvailabilityChecker != null)
                    {
                        updateAvailabilityChecker.Dispose();
                        updateAvailabilityChecker = null;
                    }
                }

                base.Dispose(disposing);
                this.disposed = true;
            }
        }

        private void SetDefaultCulture()
        {
            try
            {
                // Only ConfigurationException is caught here; any other exception propagates into
                // Initialize.
                CultureSetter.SetDefaultCultureDefinedInAppsettings();
                ResourcePlaceholderInitializer.Initialize(
                    typeof(ResourcesEvreBexServiceHost),
                    "Dalrotia.OE.ServiceHost.Properties.ResourcesEvreBexServiceHost",
                    typeof(ResourcesEvreBexServiceHost).Assembly);
            }
            catch (ConfigurationException e)
            {
                logger.Value.Error(e, "Unable to set the culture: ");
            }
        }

        private void ProtectCurrentProcess()
        {
            var processProtector = new ProcessProtector();
            processProtector.ProtectCurrentProcess();
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = ResourcesEvreBexServiceHost.AvServiceHostName;
        }
    }
}
