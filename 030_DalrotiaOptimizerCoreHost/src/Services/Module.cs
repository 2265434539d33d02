/*
 * Registers the host's services, backends and helpers in a Unity container as a Prism module, and
 * sets up the database module first. Initialize runs four steps in order: database, miscellaneous
 * services, service hosts, then backends. InitializeOnlyServices runs only the middle two. Many
 * interfaces have several implementations, each keyed by a CleanerName member's ToString() text,
 * so a resolver must pass that same string. Some blocks catch and log their exceptions while
 * others let them escape, so a failure can leave only part of the registrations in place.
 */
using System;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Common.Library.Acp;
using Dalrotia.Optimizer.Core.Common.Library.NamedPipe;
using Dalrotia.Optimizer.Core.Common.Library.VirtualFileSystem;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Host.Interfaces.BackendInterfaces;
using Dalrotia.Optimizer.Core.Host.Services.Backends;
using Dalrotia.Optimizer.Core.Host.Services.Startup;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Host.Services.Utilities.QuickScan;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Common;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.Optimizer.Core.Host.Services 
{
	/// <summary>
	/// Prism module whose registrations all go into the inherited Container; RegisterType only
	/// records mappings, and instances are built later, when something resolves them.
	/// </summary>
	public class Module : UnityModule
	{
		/// <summary>
		/// Full start-up path. The order matters only where two calls register the same interface
		/// under the same name, because the later registration replaces the earlier one.
		/// </summary>
		public override void Initialize()
		{
			Log.Info(LogModule.PRODUCT_HOST, "Host.Services Initialize");
			// Called on both entry points before any registration, so DefaultResponse's assembly
			// is known to ContractExtensions whichever path runs.
			ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);

			// Catches its own exceptions, so a database failure is only logged and the service and
			// backend registrations still run.
			RegisterDatabase();

			// Has no try block, so an exception here leaves Initialize and RegisterServices and
			// RegisterBackends never run.
			RegisterMiscServices();
			RegisterServices();
			RegisterBackends();
		}

		/// <summary>
		/// Skips the database and every backend registration. Unity throws when asked to resolve an
		/// unregistered interface, so any service built this way that needs a backend interface can
		/// only be resolved if the backends were registered elsewhere.
		/// </summary>
		public void InitializeOnlyServices()
		{
			Log.Info(LogModule.PRODUCT_HOST, "Host.Services Initialize only services");
			// Same assembly registration as in Initialize; a caller may use this method alone, so
			// the call cannot be left out here.
			ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);
			
			RegisterMiscServices();
			RegisterServices();
		}

		/// <summary>
		/// Cleaner backends are keyed by cleaner name, so a lookup such as
		/// Resolve&lt;ICleanerBackend&gt;("Registry") returns RegistryCleanerBackend. Singletons,
		/// per-session and transient lifetimes are mixed here.
		/// </summary>
		private void RegisterBackends()
		{
			// These two registrations sit outside any try block, so an exception here propagates
			// to Initialize.
			Container.RegisterType<IDefragDll, DefragDll>(new TransientLifetimeManager());
			// OptionalParameter makes Unity resolve a SwitchServicesLogger for the "logger"
			// argument if it can and pass null if it cannot, so the changer is built even with no
			// logger registered.
			Container.RegisterType<IPowerModeServiceChanger, PowerModeServiceChanger>(new TransientLifetimeManager(),
				new InjectionConstructor(new OptionalParameter<SwitchServicesLogger>("logger")));
			
			// A single try covers every registration below. If one throws, the registrations
			// before it stay and those after it are skipped, with only the message logged.
			try
			{
				// The virtual file system junk engine (VFS rule scanner, file system loaders) is declared in no
				// Optimizer file, so Junk runs on the native junk backend until it exists: see the csproj.
				/* Container.RegisterType<IScanner, LinqScanner>(new ContainerControlledLifetimeManager());
				Container.RegisterType<IRuleFactory, RuleFactory>(new ContainerControlledLifetimeManager());
				Container.RegisterType<IRuleMapper, RuleMapper>(new ContainerControlledLifetimeManager());
				Container.RegisterType<IFileSystem, FileSystem>(new TransientLifetimeManager());
				// Loaders are keyed by the enum member's name. Renaming FileSystemType.Mft or
				// Generic changes the key that resolvers must use.
				Container.RegisterType<IFileSystemLoader, FileSystemNtfs>(FileSystemType.Mft.ToString(), new TransientLifetimeManager());
				Container.RegisterType<IFileSystemLoader, FileSystemGeneric>(FileSystemType.Generic.ToString(), new TransientLifetimeManager());
				Container.RegisterType<IFileSystemLoaderFactory, FileSystemLoaderFactory>(new ContainerControlledLifetimeManager());
				Container.RegisterType<IFileSystemItemFactory, FileSystemItemFactory>(new ContainerControlledLifetimeManager()); */
				
				Container.RegisterType<ICleanerBackend, JunkCleanerBackend>(CleanerName.Junk.ToString(), new SessionControlledLifetimeManager(Container));
				// Each session-managed registration gets its own SessionControlledLifetimeManager
				// built around the container; they are not shared.
				Container.RegisterType<ICleanerBackend, RegistryCleanerBackend>(CleanerName.Registry.ToString(), new SessionControlledLifetimeManager(Container));
				Container.RegisterType<ICleanerBackend, PrivacyCleanerBackend>(CleanerName.Privacy.ToString(), new SessionControlledLifetimeManager(Container));
				Container.RegisterType<ICleanerBackend, DefragCleanerBackend>(CleanerName.Defrag.ToString(), new SessionControlledLifetimeManager(Container));
				Container.RegisterType<ICleanerBackend, RecycleBinCleanerBackend>(CleanerName.Recycle.ToString(), new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IPowerSchemeManagerBackend, PowerSchemeManagerBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IExclusionListBackend, ExclusionListBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IDefinitionFileLoaderBackend, DefinitionFileLoaderBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<ISystemRestoreBackend, SystemRestoreBackend>(new SessionControlledLifetimeManager(Container));
				// ContainerControlledLifetimeManager keeps one instance per container, so every
				// resolve of IMixpanelBackend returns the same object.
				Container.RegisterType<IMixpanelBackend, MixpanelBackend>(new ContainerControlledLifetimeManager());
				Container.RegisterType<ILicenseFeatureStoreBackend, LicenseFeatureStoreBackend>(new ContainerControlledLifetimeManager());
				Container.RegisterType<IDesktopCleanerBackend, DesktopCleanerBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IBootScanBackend, BootScanBackend>(new SessionControlledLifetimeManager(Container));
				// IsWin8OrHigher() is evaluated once, here, and its bool is fixed into the
				// registration. The helper is registered under its concrete type and is resolved
				// by StartupSearchHelper itself.
				Container.RegisterType<StartupSearchHelper>(new ContainerControlledLifetimeManager(),
					new InjectionConstructor(GlobalFunctions.IsWin8OrHigher()));
				Container.RegisterType<StartupChangeHelper>(new ContainerControlledLifetimeManager(),
					new InjectionConstructor(GlobalFunctions.IsWin8OrHigher()));
				Container.RegisterType<IBootApplyBackend, BootApplyBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IRegistryBackend, RegistryBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IBootTimeBackend, BootTimeBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IFileSystemBackend, FileSystemBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IServicesBackend, ServicesBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<IBootScanRulesBackend, BootScanRulesBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<ILicenseStoreBackend, LicenseStoreBackend>(new ContainerControlledLifetimeManager());
				Container.RegisterType<ILicenseProviderBackend, LicenseProviderBackend>(new ContainerControlledLifetimeManager());
				// Transient lifetime gives every resolve a new UserModeHelperBackend.
				Container.RegisterType<IUserModeHelperBackend, UserModeHelperBackend>(new TransientLifetimeManager());
				Container.RegisterType<IScheduledStartupBackend, ScheduledStartupBackend>(new SessionControlledLifetimeManager(Container));
				Container.RegisterType<ICpuUsageBackend, CpuUsageBackend>(new ContainerControlledLifetimeManager());
				Container.RegisterType<INetworkTrafficBackend, NetworkTrafficBackend>(new ContainerControlledLifetimeManager());
				Container.RegisterType<IDiskOptimizerBackend, DiskOptimizerBackend>(new ContainerControlledLifetimeManager());
				Container.RegisterType<IOnWatchBackend, OnWatchBackend>(new ContainerControlledLifetimeManager());
				Container.RegisterType<IProductUpdateBackend, ProductUpdateBackend>(new ContainerControlledLifetimeManager());
			}
			catch(Exception exception)
			{
				Dalrotia.Optimizer.Common.Tools.Log.Error(LogModule.PRODUCT_HOST, "Host.Services Initialize: "+exception.Message);
			}

			// Runs in its own try, so a failure here does not undo the cleaner backends registered
			// above.
			try
			{
				// Enum.GetValues lists every CleanerName member, so a member added to the enum
				// gets a device optimization registration without any change here.
				foreach (CleanerName cleanerName in Enum.GetValues(typeof(CleanerName)))
				{
					// Internet is the only member skipped. Resolving IDeviceOptimizationBackend by
					// the name "Internet" therefore fails unless it is registered elsewhere.
					if (cleanerName != CleanerName.Internet)
						Container.RegisterType<IDeviceOptimizationBackend, DeviceOptimizationBackend>(cleanerName.ToString(),
							new ContainerControlledLifetimeManager());
				}
				// The unnamed default registration has its own lifetime manager, so it is a
				// different singleton from each named one. A resolve by "Junk" and a resolve with
				// no name give two different instances.
				Container.RegisterType<IDeviceOptimizationBackend, DeviceOptimizationBackend>(new ContainerControlledLifetimeManager());

			}
			catch (Exception exception)
			{
				Log.Error(LogModule.PRODUCT_HOST, "Host.Services Initialize device optimization backends: " + exception.Message);
			}
		}

		/// <summary>
		/// Installs the database module once and initializes it right away, before any other
		/// registration in Initialize.
		/// </summary>
		private void RegisterDatabase()
		{
			try
			{
				// The module's full type name is the registration key. Checking for it first keeps
				// a repeated Initialize from registering or initializing the database module a
				// second time. RegisterType returns the container, so the chained Resolve uses
				// that same key and the resolved singleton is the one that runs Initialize.
				if (!Container.IsRegistered<IModule>(typeof(Dalrotia.Optimizer.Core.Host.Database.Module).FullName))
					Container.RegisterType<IModule, Dalrotia.Optimizer.Core.Host.Database.Module>(typeof(Dalrotia.Optimizer.Core.Host.Database.Module).FullName, new ContainerControlledLifetimeManager()).Resolve<IModule>
						(typeof(Dalrotia.Optimizer.Core.Host.Database.Module).FullName).Initialize();
			}
			catch (Exception exception)
			{
				Log.Error(LogModule.PRODUCT_HOST, "Host.Services Initialize database: " + exception.Message);
			}
		}

		/// <summary>
		/// No exception handling, so one failed registration stops the rest and also skips
		/// RegisterServices.
		/// </summary>
		private void RegisterMiscServices()
		{
			Container.RegisterType<IHostCommunicationService, HostCommunicationService>(new TransientLifetimeManager());
			Container.RegisterType<IServiceLifetimeSession, ServiceLifetimeSessionManager>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ICleanerScores, CleanerScores>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IExceptionReportService, ExceptionReportService>(new ContainerControlledLifetimeManager());
			// Transient lifetime gives every resolve its own pipe client, not a shared connection.
			Container.RegisterType<ISimpleNamedPipeClient, LauncherNamedPipeClient>(new TransientLifetimeManager());
			Container.RegisterType<IAcpClient, AcpClient>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IAcpService, AcpService>(new ContainerControlledLifetimeManager());
			// Quick scans are registered only for Junk, Registry and Privacy. Resolving IQuickScan
			// by any other cleaner name fails.
			Container.RegisterType<IQuickScan, JunkQuickScan>(CleanerName.Junk.ToString(), new TransientLifetimeManager());
			Container.RegisterType<IQuickScan, RegistryQuickScan>(CleanerName.Registry.ToString(), new TransientLifetimeManager());
			Container.RegisterType<IQuickScan, PrivacyQuickScan>(CleanerName.Privacy.ToString(), new TransientLifetimeManager());
			Container.RegisterType<IBootOptimizerAI, BootOptimizerAI>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IOnWatchService, OnWatchService>(new ContainerControlledLifetimeManager());
		}


		/// <summary>
		/// Service hosts for the host side. Named scanner registrations are made before the loop at
		/// the end, which then skips Defrag, so the DefragScannerService entry is the one kept.
		/// </summary>
		private void RegisterServices()
		{
			Container.RegisterType<IConnectionServiceHost, HostConnectionService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IErrorReportServiceHost, ErrorReportService>(new ContainerControlledLifetimeManager());
			// Registered under "Defrag". The loop below leaves this name alone, so
			// Resolve<IScannerServiceHost>("Defrag") returns DefragScannerService.
			Container.RegisterType<IScannerServiceHost, DefragScannerService>(CleanerName.Defrag.ToString(), new SessionControlledLifetimeManager(Container));
			// Under the "Defrag" key this is a separate registration from the unnamed
			// RepairService added at the end. A resolve with "Defrag" gives DefragRepairService,
			// and a resolve with no name gives RepairService.
			Container.RegisterType<IRepairServiceHost, DefragRepairService>(CleanerName.Defrag.ToString(), new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IPowerModeServiceHost, PowerModeService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IFileShredderServiceHost, FileShredderService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<ISettingsServiceHost, SettingsService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ILicenseServiceHost, LicenseService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IUtilsServiceHost, UtilsService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IExclusionListServiceHost, ExclusionListService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IStatisticsServiceHost, StatisticsService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<ISystemRestoreServiceHost, SystemRestoreService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IDefragmenterServiceHost, DefragmenterService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IMixpanelServiceHost, MixpanelService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IDesktopCleanerServiceHost, DesktopCleanerService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<ICpuUsageServiceHost, CpuUsageService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<INetworkTrafficServiceHost, NetworkTrafficService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IDiskOptimizerServiceHost, DiskOptimizerService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IDiskExplorerServiceHost, DiskExplorerService>(new ContainerControlledLifetimeManager());

			Container.RegisterType<ISmartStatusServiceHost, SmartStatusService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IBootStoreServiceHost, HostBootStoreService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IBootRestoreServiceHost, BootRestoreService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IBootProtectServiceHost, BootProtectService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IBootScanServiceHost, HostBootScanService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IBootTimeServiceHost, BootTimeService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IBootApplyServiceHost, HostBootApplyService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IBootWatchServiceHost, BootWatchService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IManualProductUpdateServiceHost, ManualProductUpdateService>(new SessionControlledLifetimeManager(Container));

			// The master scanner and master cleaner are per-session, but HostResultItemsService is
			// a single container-wide instance.
			Container.RegisterType<IMasterScannerServiceHost, HostMasterScannerService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IMasterCleanerServiceHost, HostMasterCleanerService>(new SessionControlledLifetimeManager(Container));
			Container.RegisterType<IResultItemsServiceHost, HostResultItemsService>(new ContainerControlledLifetimeManager());
			
			try
			{
				// Each cleaner except Internet and Defrag gets its own ScannerService singleton under
				// the cleaner's name, built with that cleaner passed to its constructor. Defrag keeps
				// the registration made for that name earlier in this method.
				foreach(CleanerName cleanerName in Enum.GetValues(typeof(CleanerName)))
				{
					// InjectionConstructor(cleanerName) passes the enum value to ScannerService's
					// constructor. For example, the "Privacy" registration builds
					// ScannerService(CleanerName.Privacy) once and then returns that same instance
					// for each resolve by that name.
					if (cleanerName != CleanerName.Internet && cleanerName != CleanerName.Defrag)
						Container.RegisterType<IScannerServiceHost, ScannerService>(cleanerName.ToString(),
							new ContainerControlledLifetimeManager(), new InjectionConstructor(cleanerName));
				}
				// Unnamed default, a singleton shared by every caller that resolves
				// IRepairServiceHost without a name.
				Container.RegisterType<IRepairServiceHost, RepairService>(new ContainerControlledLifetimeManager());
			}
			catch(Exception exception)
			{
				// The exception is logged and not rethrown. Scanner names registered before the
				// failure stay; later names and the default RepairService are missing.
				Dalrotia.Optimizer.Common.Tools.Log.Error(LogModule.PRODUCT_HOST, "Host.Services Initialize scanners: "+exception.Message);
			}
		}
	}
}
