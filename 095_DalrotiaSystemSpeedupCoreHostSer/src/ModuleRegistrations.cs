// The registrations Module.Initialize calls (RegisterMiscServices/RegisterServices/RegisterBackends), declared
// nowhere in SystemSpeedup; after the Optimizer host's Module (030), for the services and backends this build holds.
using System;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.BackendInterfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class Module
    {
        /// <summary>
        /// Initialize for a host that starts the database itself (120): the database module is registered and only
        /// initialized here when <paramref name="initializeDatabase"/> is set.
        /// </summary>
        public void Initialize(bool initializeDatabase)
        {
            // With the flag set, the parameterless Initialize does all the work and none of the
            // steps below run.
            if (initializeDatabase)
            {
                Initialize();
                return;
            }
            Log.Info(LogModule.CoreHostModule, "Host.Services Initialize without database start", false);
            // Passes the assembly that holds DefaultResponse to the pipe contract registration
            // before any service is registered.
            Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);
            // The database module is registered as a named IModule under its full type name, but
            // it is not initialized here.
            var name = typeof(Dalrotia.SystemSpeedup.Core.Host.Database.Module).FullName;
            // The check keeps a second call from replacing an existing database module
            // registration.
            if (!Container.IsRegistered<Microsoft.Practices.Prism.Modularity.IModule>(name))
                Container.RegisterType<Microsoft.Practices.Prism.Modularity.IModule, Dalrotia.SystemSpeedup.Core.Host.Database.Module>(name, new ContainerControlledLifetimeManager());
            // The three steps only record mappings; instances are built when something resolves
            // them, so the order of these calls does not decide which services exist.
            RegisterMiscServices();
            RegisterServices();
            RegisterBackends();
        }

        private void RegisterMiscServices()
        {
            // Transient, so every resolve builds a new communication service and pipe client.
            Container.RegisterType<IHostCommunicationService, HostCommunicationService>(new TransientLifetimeManager());
            // A single session manager for the whole container, so every part that resolves
            // IServiceLifetimeSession shares the same one.
            Container.RegisterType<IServiceLifetimeSession, ServiceLifetimeSessionManager>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISimpleNamedPipeClient, SimpleNamedPipeClient>(new TransientLifetimeManager());
            // Transient, so each DefragmenterService run resolves its own DLL wrapper, and event
            // handlers from one run never stay on the next.
            Container.RegisterType<Utilities.IDefragDll, Utilities.DefragDll>(new TransientLifetimeManager());
            Container.RegisterType<ICleanerScores, CleanerScores>(new ContainerControlledLifetimeManager());
            Container.RegisterType<Dalrotia.SystemSpeedup.Core.Common.Library.Acp.IAcpClient, Dalrotia.SystemSpeedup.Core.Common.Library.Acp.AcpClient>(new ContainerControlledLifetimeManager());
        }

        private void RegisterServices()
        {
            // Container-controlled registrations such as this one give one instance for the life
            // of the container.
            Container.RegisterType<IConnectionServiceHost, HostConnectionService>(new ContainerControlledLifetimeManager());
            // One settings service, also under 119's ISettingsService, by which MaintenanceScheduledTask and StartupGuardService ask.
            Container.RegisterType<SettingsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISettingsServiceHost, SettingsService>();
            Container.RegisterType<ISettingsService, SettingsService>();
            Container.RegisterType<ISchedulerService, SchedulerService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ICleanOptimizedStartupEntries, BootProtectService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILicenseServiceHost, LicenseService>(new ContainerControlledLifetimeManager());
            // Session-controlled registrations get a new manager each, and each manager is given
            // the container.
            Container.RegisterType<IFileShredderServiceHost, FileShredderService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IPartitionShredderServiceHost, PartitionShredderService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IStatisticsServiceHost, StatisticsService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IStatisticsService, StatisticsService>(new SessionControlledLifetimeManager(Container)); // 119's, by which MaintenanceScheduledTask asks
            Container.RegisterType<IExclusionListServiceHost, ExclusionListService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IMixpanelServiceHost, MixpanelService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDesktopCleanerServiceHost, DesktopCleanerService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<INetworkTrafficServiceHost, NetworkTrafficService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBootStoreServiceHost, HostBootStoreService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IBootRestoreServiceHost, BootRestoreService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IBatteryServiceHost, HostBatteryService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IUninstallerServiceHost, HostUninstallerService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IAarrrEventServiceHost, HostAarrrEventService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRestoreServiceHost, RestoreService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IAcpService, AcpService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IStartupGuardService, StartupGuardService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IOnWatchService, OnWatchService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ICpuUsageServiceHost, CpuUsageService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDiskExplorerServiceHost, DiskExplorerService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISmartStatusServiceHost, SmartStatusService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDriverListServiceHost, HostDriverListService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IManualProductUpdateServiceHost, ManualProductUpdateService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IErrorReportServiceHost, ErrorReportService>(new ContainerControlledLifetimeManager());
            // The defragmenter keeps its run state in the instance, so its Busy answer applies
            // only to callers that are handed the same instance by this lifetime manager.
            Container.RegisterType<IDefragmenterServiceHost, DefragmenterService>(new SessionControlledLifetimeManager(Container));
            // Boot time, power modes, utils, restore points and the real-time optimizer (lifetimes as in the Optimizer host, 030).
            Container.RegisterType<IBootTimeServiceHost, BootTimeService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IPowerModeServiceHost, PowerModeService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IUtilsServiceHost, UtilsService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<ISystemRestoreServiceHost, SystemRestoreService>(new SessionControlledLifetimeManager(Container));
            // The real-time optimizer lives for the whole container, unlike the session-bound
            // services around it.
            Container.RegisterType<IRealTimeOptimizerServiceHost, RealTimeOptimizerService>(new ContainerControlledLifetimeManager());
            // The startup optimizer's scan, apply, protect and watch services, the master scan and clean over them.
            Container.RegisterType<IBootProtectServiceHost, BootProtectService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IBootScanServiceHost, HostBootScanService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IBootApplyServiceHost, HostBootApplyService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IBootWatchServiceHost, BootWatchService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IMasterScannerServiceHost, HostMasterScannerService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IMasterCleanerServiceHost, HostMasterCleanerService>(new SessionControlledLifetimeManager(Container));
            // The disk optimizer service and its backend are both container-wide, so profiles are
            // applied through one backend instance.
            Container.RegisterType<IDiskOptimizerServiceHost, DiskOptimizerService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDuplicateFileFinderServiceHost, DuplicateFileFinderService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<ILargeFileFinderServiceHost, LargeFileFinderServiceHost>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IEmptyFileFinderServiceHost, EmptyFileFinderServiceHost>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<ILargeFolderFinderServiceHost, LargeFolderFinderServiceHost>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IFileSearchServiceHost, FileSearchServiceHost>(new SessionControlledLifetimeManager(Container));
            // Any exception logs once and skips the rest of this block; registrations made before
            // the failure stay in place.
            try
            {
                // One scanner per cleaner that the device optimization worker scans (its ScannerCommand), each running the worker.
                foreach (var cleanerName in new[] { CleanerName.Junk, CleanerName.Registry, CleanerName.Privacy, CleanerName.Recycle, CleanerName.Msi })
                    Container.RegisterType<IScannerServiceHost, ScannerService>(cleanerName.ToString(),
                        new ContainerControlledLifetimeManager(), new InjectionConstructor(cleanerName));
                // The unnamed repair service gets FeaturesOf(null). FeaturesOf is evaluated once,
                // here at registration, and its result is fixed into the constructor call.
                Container.RegisterType<IRepairServiceHost, RepairService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(RepairService.FeaturesOf(null)));
                // Named repair services exist only for Junk, Registry and Privacy; a request for
                // another cleaner name finds no named registration.
                foreach (var cleanerName in new[] { CleanerName.Junk, CleanerName.Registry, CleanerName.Privacy })
                    Container.RegisterType<IRepairServiceHost, RepairService>(cleanerName.ToString(), new ContainerControlledLifetimeManager(),
                        new InjectionConstructor(RepairService.FeaturesOf(cleanerName)));
                Container.RegisterType<IResultItemsServiceHost, HostResultItemsService>(new ContainerControlledLifetimeManager());
                // A results page's categories and items per scanner (the client proxies ask by the cleaner's name).
                Container.RegisterType<ICleanerItemsServiceHost, JunkItemsService>(CleanerName.Junk.ToString(), new ContainerControlledLifetimeManager());
                Container.RegisterType<ICleanerItemsServiceHost, RegistryItemsService>(CleanerName.Registry.ToString(), new ContainerControlledLifetimeManager());
                Container.RegisterType<ICleanerItemsServiceHost, PrivacyItemsService>(CleanerName.Privacy.ToString(), new ContainerControlledLifetimeManager());
            }
            catch (Exception exception)
            {
                Log.Error(LogModule.CoreHostModule, "Host.Services Initialize scanners: " + exception.Message);
            }
        }

        /// <summary>
        /// Backends are registered in their own try blocks, so a failure among the services does
        /// not stop them.
        /// </summary>
        private void RegisterBackends()
        {
            try
            {
                // Cleaner backends by cleaner name: the worker's scanners and Cleaner (123) resolve them (as in the Optimizer host, 030).
                Container.RegisterType<ICleanerBackend, JunkCleanerBackend>(CleanerName.Junk.ToString(), new SessionControlledLifetimeManager(Container));
                Container.RegisterType<ICleanerBackend, RegistryCleanerBackend>(CleanerName.Registry.ToString(), new SessionControlledLifetimeManager(Container));
                Container.RegisterType<ICleanerBackend, PrivacyCleanerBackend>(CleanerName.Privacy.ToString(), new SessionControlledLifetimeManager(Container));
                // Defrag and Recycle have cleaner backends here but no named repair services.
                Container.RegisterType<ICleanerBackend, DefragCleanerBackend>(CleanerName.Defrag.ToString(), new SessionControlledLifetimeManager(Container));
                Container.RegisterType<ICleanerBackend, RecycleBinCleanerBackend>(CleanerName.Recycle.ToString(), new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IDefinitionFileLoaderBackend, DefinitionFileLoaderBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IMixpanelBackend, MixpanelBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IRegistryBackend, RegistryBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<ILicenseFeatureStoreBackend, LicenseFeatureStoreBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseProviderBackend, LicenseProviderBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseStoreBackend, LicenseStoreBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseBackend, LicenseBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDesktopCleanerBackend, DesktopCleanerBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IOnWatchBackend, OnWatchBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IProductUpdateBackend, Backends.ProductUpdateBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ITaskSchedulerBackend, TaskSchedulerBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IWindowsUpdateBackend, WindowsUpdateBackend>(new ContainerControlledLifetimeManager());
                // The startup optimizer: the OS check runs once, at registration (as in the Optimizer host, 030).
                Container.RegisterType<IUserModeHelperBackend, UserModeHelperBackend>(new TransientLifetimeManager());
                Container.RegisterType<IFileSystemBackend, FileSystemBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IServicesBackend, ServicesBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IScheduledStartupBackend, ScheduledStartupBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IBootScanBackend, BootScanBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IBootOptimizerBackend, BootOptimizerBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IExclusionListBackend, ExclusionListBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<INetworkTrafficBackend, NetworkTrafficBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IBootTimeBackend, BootTimeBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IPowerSchemeManagerBackend, PowerSchemeManagerBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IBootScanRulesBackend, BootScanRulesBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IBootApplyBackend, BootApplyBackend>(new SessionControlledLifetimeManager(Container));
                // Container-wide, so GetProfiles and ApplyProfile always go through one backend
                // instance.
                Container.RegisterType<IDiskOptimizerBackend, DiskOptimizerBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IUninstallerBackend, UninstallerBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<ISystemRestoreBackend, SystemRestoreBackend>(new SessionControlledLifetimeManager(Container));
                // The file finders' virtual file system (117), as the Optimizer host (030) registered its own.
                Container.RegisterType<Common.Library.VirtualFileSystem.IFileSystemLoaderFactory, Common.Library.VirtualFileSystem.FileSystemLoaderFactory>(new ContainerControlledLifetimeManager());
                Container.RegisterType<Common.Library.VirtualFileSystem.IFileSystemItemFactory, Common.Library.VirtualFileSystem.FileSystemItemFactory>(new ContainerControlledLifetimeManager());
                // IsWin8OrHigher runs once, while registering, and its result is fixed into the
                // constructor, so these helpers never check the OS version again.
                Container.RegisterType<Startup.StartupSearchHelper>(new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(Dalrotia.SystemSpeedup.Core.Common.Library.GlobalFunctions.IsWin8OrHigher()));
                Container.RegisterType<Startup.StartupChangeHelper>(new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(Dalrotia.SystemSpeedup.Core.Common.Library.GlobalFunctions.IsWin8OrHigher()));
            }
            catch (Exception exception)
            {
                Log.Error(LogModule.CoreHostModule, "Host.Services Initialize backends: " + exception.Message);
            }
            // Kept apart from the backends block above, so a failure there does not stop the
            // device optimization registrations.
            try
            {
                // One named singleton per CleanerName value, including values that have no
                // scanner, so any cleaner name resolves.
                foreach (CleanerName cleanerName in Enum.GetValues(typeof(CleanerName)))
                    Container.RegisterType<IDeviceOptimizationBackend, DeviceOptimizationBackend>(cleanerName.ToString(), new ContainerControlledLifetimeManager());
                // The unnamed registration serves callers that ask without a cleaner name, and it
                // is a separate singleton from the named ones.
                Container.RegisterType<IDeviceOptimizationBackend, DeviceOptimizationBackend>(new ContainerControlledLifetimeManager());
            }
            catch (Exception exception)
            {
                // The error is only logged; any device optimization registrations made before the
                // failure stay in place.
                Log.Error(LogModule.CoreHostModule, "Host.Services Initialize device optimization backends: " + exception.Message);
            }
        }
    }
}
