/*
 * Registers the client-side service classes with the Unity container when the module initializes,
 * and disconnects the shared connection client at shutdown. Initialize first hands contract types
 * to ContractExtensions, then registers the communication and connection services, then the
 * feature clients, and finally adjusts the thread pool. Nearly every registration uses a
 * container-controlled lifetime, so each resolve returns one shared instance. ShutDown relies on
 * this to disconnect the same ClientConnectionService the rest of the client used.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    /// <summary>
    /// Container is inherited from UnityModule, and Initialize must run before any interface listed
    /// here can be resolved from it.
    /// </summary>
    public class Module:UnityModule, IClientServicesModule
    {
        public override void Initialize()
        {
            Log.Info(LogModule.ClientServices, "Client.Services Initialize");

            // Passes the assembly that defines DefaultResponse to ContractExtensions before any
            // service is registered.
            ContractExtensions.RegisterAdditionalTypes(typeof(DefaultResponse).Assembly);

            // These three registrations sit outside the try block, so an exception here ends
            // Initialize and skips the thread pool adjustment as well.
            Container.RegisterType<IExceptionReportService, ExceptionReportService>(new ContainerControlledLifetimeManager());
            // The transient lifetime makes every resolve create a new ClientCommunicationService,
            // unlike the shared instances registered around it.
            Container.RegisterType<IClientCommunicationService, Services.ClientCommunicationService>(new TransientLifetimeManager());
            // Shared instance, so ShutDown disconnects the same object whose Connect and
            // IsConnected the rest of the client called.
            Container.RegisterType<IConnectionServiceClient, ClientConnectionService>(new ContainerControlledLifetimeManager());

            Log.Verbose(LogModule.ClientServices, "Client.Services Registering services");

            // An exception from any registration in this block skips every registration after it.
            // The error is only logged, and Initialize carries on.
            try
            {
                // InjectionConstructor with one string argument makes Unity call the constructor
                // that matches that argument and pass the given value, instead of choosing a
                // constructor and resolving its parameters itself.
                Container.RegisterType<IErrorReportServiceClient, Services.ErrorReportService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                // The scanner, repair and cleaner-item clients each have three named registrations
                // under one interface and no unnamed one. Callers must resolve them with the name
                // Junk, Registry or Privacy, and each name keeps its own shared instance.
                Container.RegisterType<IScannerServiceClient, JunkScannerService>("Junk", new ContainerControlledLifetimeManager());
                Container.RegisterType<IScannerServiceClient, RegistryScannerService>("Registry", new ContainerControlledLifetimeManager());
                Container.RegisterType<IScannerServiceClient, PrivacyScannerService>("Privacy", new ContainerControlledLifetimeManager());
                Container.RegisterType<IRepairServiceClient, Services.JunkRepairService>("Junk", new ContainerControlledLifetimeManager());
                Container.RegisterType<IRepairServiceClient, Services.RegistryRepairService>("Registry", new ContainerControlledLifetimeManager());
                Container.RegisterType<IRepairServiceClient, Services.PrivacyRepairService>("Privacy", new ContainerControlledLifetimeManager());
                Container.RegisterType<ISettingsServiceClient, SettingsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IPowerModeServiceClient, PowerModeService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IFileShredderServiceClient, FileShredderService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseServiceClient, LicenseService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IUtilsServiceClient, Services.UtilsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IExclusionListServiceClient, ExclusionListService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IStatisticsServiceClient, Services.StatisticsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<ISystemRestoreServiceClient, Services.SystemRestoreService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDefragmenterServiceClient, Services.DefragmenterService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IMixpanelServiceClient, Services.MixpanelService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<ICleanerItemsServiceClient, Services.JunkItemsService>("Junk", new ContainerControlledLifetimeManager());
                Container.RegisterType<ICleanerItemsServiceClient, Services.RegistryItemsService>("Registry", new ContainerControlledLifetimeManager());
                Container.RegisterType<ICleanerItemsServiceClient, Services.PrivacyItemsService>("Privacy", new ContainerControlledLifetimeManager());
                Container.RegisterType<IDesktopCleanerServiceClient, Services.DesktopCleanerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IBootTimeServiceClient, Services.ClientBootTimeService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IBootScanServiceClient, Services.ClientBootScanService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IBootStoreServiceClient, Services.ClientBootStoreService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<IBootApplyServiceClient, Services.ClientBootApplyService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IRestoreServiceClient, Services.ClientRestoreService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(""));
                Container.RegisterType<ICpuUsageServiceClient, CpuUsageService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<INetworkTrafficServiceClient, NetworkTrafficService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDiskOptimizerServiceClient, Services.ClientDiskOptimizerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDiskExplorerServiceClient, Services.ClientDiskExplorerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ISmartStatusServiceClient, Services.SmartStatusService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDriverListServiceClient, Services.ClientDriverListService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IManualProductUpdateServiceClient, Services.ClientManualProductUpdateService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IMasterScannerServiceClient, Services.ClientMasterScannerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IMasterCleanerServiceClient, Services.ClientMasterCleanerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IResultItemsServiceClient, Services.ClientResultItemsService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IRealTimeOptimizerServiceClient, Services.RealTimeOptimizerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IBatteryServiceClient, Services.ClientBatteryService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IUninstallerServiceClient, Services.ClientUninstallerService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDuplicateFileFinderServiceClient, Services.DuplicateFileFinderService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IEmptyFileFinderServiceClient, Services.EmptyFileFinderServiceClient>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILargeFileFinderServiceClient, Services.LargeFileFinderServiceClient>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILargeFolderFinderServiceClient, Services.LargeFolderFinderServiceClient>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IAarrrEventServiceClient, Services.ClientAarrrEventService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IPartitionShredderServiceClient, PartitionShredderService>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IFileSearchServiceClient, Services.FileSearchServiceClient>(new ContainerControlledLifetimeManager());
            }
            catch (Exception e)
            {
                // Only the message is logged and the exception is not rethrown, so interfaces left
                // unregistered fail later, when something tries to resolve them.
                Log.Error(LogModule.Services, "Client.Services Registering services failed: " + e.Message);
            }
            
            Log.Verbose(LogModule.ClientServices, "Client.Services Adjusting thread pool size");
            // Runs whether or not the registration block above failed.
            ThreadPoolAdjuster.UpdateThreadPoolSize();
        }

        /// <summary>
        /// Resolving the interface returns the existing shared connection client, or creates it if
        /// nothing has resolved it yet, and then disconnects its channel.
        /// </summary>
        public void ShutDown()
        {
            Log.Info(LogModule.ClientServices, "DeinitClientConnectionService", false);
            Container.Resolve<IConnectionServiceClient>().Disconnect();
        }
    }
}
