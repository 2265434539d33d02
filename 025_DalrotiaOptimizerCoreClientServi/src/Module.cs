/*
 * Sets up the client-side service layer in a Unity container and later tears down its host
 * connection. Initialize first registers the connection, communication and exception-report types,
 * then the many client service proxies inside a try block, and finally adjusts the thread pool
 * size. ShutDown resolves the single shared IConnectionServiceClient and disconnects it, so it
 * expects Initialize to have run on the same container.
 */
using System;
using Dalrotia.Optimizer.Core.Common.CoreLibraryBootLoadClient;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Common;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Client.Services
{
    public class Module : UnityModule, IClientServicesModule
    {
        public override void Initialize()
        {
            Log.Info(LogModule.CoreLibraryClient, "Client.Services Initialize");
            // Hands the assembly that defines DefaultResponse to ContractExtensions before any
            // service type is registered.
            ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);
            // ContainerControlledLifetimeManager keeps one instance per container, so every
            // resolve of such an interface returns the same object.
            Container.RegisterType<IExceptionReportService, ExceptionReportService>(new ContainerControlledLifetimeManager());
            // This one uses a transient lifetime instead, so each resolve of
            // IClientCommunicationService builds a new Services.ClientCommunicationService.
            Container.RegisterType<IClientCommunicationService, Services.ClientCommunicationService>(new TransientLifetimeManager());

            // These three registrations sit outside the try block below, so an exception here
            // escapes Initialize. The shared ClientConnectionService instance registered here is
            // the one ShutDown later disconnects.
            Container.RegisterType<IConnectionServiceClient, ClientConnectionService>(new ContainerControlledLifetimeManager());
            Log.Verbose(LogModule.CoreLibraryClient, "Client.Services Registering services");
            // If any registration throws, the rest of this block is skipped. The error is logged,
            // Initialize does not rethrow, and the thread pool adjustment still runs.
            try
            {
                // InjectionConstructor with one string value makes Unity use the constructor that
                // takes a single string argument, instead of choosing a constructor itself.
                Container.RegisterType<IErrorReportServiceClient, Services.ErrorReportService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                // Named registrations let one interface map to several implementations; a resolve
                // of IScannerServiceClient picks Junk, Registry, Privacy or Defrag by name.
                Container.RegisterType<IScannerServiceClient, Services.JunkScannerService>("Junk", new ContainerControlledLifetimeManager());
                Container.RegisterType<IScannerServiceClient, Services.RegistryScannerService>("Registry", new ContainerControlledLifetimeManager());
                Container.RegisterType<IScannerServiceClient, Services.PrivacyScannerService>("Privacy", new ContainerControlledLifetimeManager());
                Container.RegisterType<IScannerServiceClient, Services.DefragScannerService>("Defrag", new ContainerControlledLifetimeManager());
                // Repair services use the same four names as the scanners, so one category name
                // can resolve both its scanner and its repairer.
                Container.RegisterType<IRepairServiceClient, Services.JunkRepairService>("Junk", new ContainerControlledLifetimeManager());
                Container.RegisterType<IRepairServiceClient, Services.RegistryRepairService>("Registry", new ContainerControlledLifetimeManager());
                Container.RegisterType<IRepairServiceClient, Services.PrivacyRepairService>("Privacy", new ContainerControlledLifetimeManager());
                Container.RegisterType<IRepairServiceClient, Services.DefragRepairService>("Defrag", new ContainerControlledLifetimeManager());
                Container.RegisterType<ISettingsServiceClient, Services.SettingsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IPowerModeServiceClient, PowerModeService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IFileShredderServiceClient, FileShredderService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseServiceClient, Services.LicenseService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IUtilsServiceClient, Services.UtilsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IExclusionListServiceClient, ExclusionListService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IStatisticsServiceClient, Services.StatisticsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<ISystemRestoreServiceClient, Services.SystemRestoreService>(new ContainerControlledLifetimeManager());
                // Services.DefragmenterService is the class registered here, not the empty
                // Dalrotia.Client.Communication.DefragmenterService.
                Container.RegisterType<IDefragmenterServiceClient, Services.DefragmenterService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IMixpanelServiceClient, Services.MixpanelService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                // Cleaner item services cover only Junk, Registry and Privacy; no Defrag name is
                // registered for ICleanerItemsServiceClient.
                Container.RegisterType<ICleanerItemsServiceClient, Services.JunkItemsService>("Junk", new ContainerControlledLifetimeManager());
                Container.RegisterType<ICleanerItemsServiceClient, Services.RegistryItemsService>("Registry", new ContainerControlledLifetimeManager());
                Container.RegisterType<ICleanerItemsServiceClient, Services.PrivacyItemsService>("Privacy", new ContainerControlledLifetimeManager());
                Container.RegisterType<IDesktopCleanerServiceClient, Services.DesktopCleanerService>(new ContainerControlledLifetimeManager());
                // Boot services mix constructors: time, store and restore get the string-argument
                // constructor, while scan and apply are left to Unity's own choice.
                Container.RegisterType<IBootTimeServiceClient, Services.ClientBootTimeService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IBootScanServiceClient, Services.ClientBootScanService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IBootStoreServiceClient, Services.ClientBootStoreService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IBootApplyServiceClient, Services.ClientBootApplyService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IBootRestoreServiceClient, Services.ClientBootRestoreService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<ICpuUsageServiceClient, CpuUsageService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<INetworkTrafficServiceClient, NetworkTrafficService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDiskOptimizerServiceClient, Services.ClientDiskOptimizerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDiskExplorerServiceClient, Services.ClientDiskExplorerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ISmartStatusServiceClient, Services.SmartStatusService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IManualProductUpdateServiceClient, Services.ClientManualProductUpdateService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IMasterScannerServiceClient, Services.ClientMasterScannerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IMasterCleanerServiceClient, Services.ClientMasterCleanerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IResultItemsServiceClient, Services.ClientResultItemsService>(new ContainerControlledLifetimeManager());
            }
            catch (System.Exception e)
            {
                Log.Error(LogModule.ClientServices, "Client.Services Registering services failed: " + e.Message);
            }


            Log.Verbose(LogModule.CoreLibraryClient, "Client.Services Adjusting thread pool size");
            ThreadPoolAdjuster.UpdateThreadPoolSize();
        }


        public void ShutDown()
        {
            Log.Info(LogModule.CoreLibraryClient, "DeinitClientConnectionService");
            // Resolving the singleton returns the instance created earlier; if none was resolved
            // yet, Unity constructs one here just to call Disconnect.
            Container.Resolve<IConnectionServiceClient>().Disconnect();
        }
    }
}
