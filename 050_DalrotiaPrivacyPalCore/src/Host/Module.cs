/*
 * Builds the host's dependency-injection graph when the module is initialized. It first passes two
 * contract assemblies to ContractExtensions and brings up the database module once. It then maps
 * each host service interface, the launcher pipe client, the ACP pieces and every backend to its
 * concrete class in the shared Unity container, so later resolves anywhere in the host get these
 * implementations. Failures in the database step and in the backend block are logged and
 * swallowed, so initialization always runs to its end without throwing out of those two blocks.
 */
using System;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;

using Dalrotia.PrivacyPal.Infrastructure.Common;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.CommonUtils.Acp;
using Dalrotia.PrivacyPal.Core.CommonUtils.Launcher;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.PrivacyPal.Core.Host.Services;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes;
using Dalrotia.PrivacyPal.Core.Host.Acp;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Host.Backends;

namespace Dalrotia.PrivacyPal.Core.Host
{
    public class Module : UnityModule
    {
        #region IUnityModule implementation

        /// <summary>
        /// Order matters: contract assemblies come first, then the database, then services, then
        /// backends. Unity registrations only record mappings, so registering services before the
        /// backends they may depend on is fine as long as nothing is resolved until Initialize
        /// returns.
        /// </summary>
        public override void Initialize()
        {
            // Both calls hand ContractExtensions an assembly, found through a type it contains.
            // This happens before any service is registered or resolved.
            ContractExtensions.RegisterAdditionalTypes(typeof (Core.Services.Interface.ServiceCreateRequest).Assembly);
            ContractExtensions.RegisterAdditionalTypes(typeof (DefaultResponse).Assembly);

            // Initialize DB
            try
            {
				// The database module is registered under its full type name as a
				// container-controlled singleton. It is resolved and initialized in the same
				// chained call. The IsRegistered guard makes a second Initialize skip this step,
				// so the database module is never initialized twice through this path.
				if (!Container.IsRegistered<IModule>(typeof(Database.Module).FullName))
            		Container.RegisterType<IModule, Database.Module>(
						typeof(Database.Module).FullName, new ContainerControlledLifetimeManager()).Resolve<IModule>(typeof(Database.Module).FullName).Initialize();
            }
            catch (Exception e)
            {
                // Only the message is logged, and the host keeps going without a working database
                // registration.
                Log.Error(LogModule.PrivacyPalServiceMain, "Host.Services Initialize database: " + e.Message);
            }

			// Transient means each resolve builds a new communication service. Every other host
			// service below is container-controlled, so one shared instance is reused for the
			// container's lifetime.
			Container.RegisterType<IHostCommunicationService, HostCommunicationService>(new TransientLifetimeManager());
			Container.RegisterType<IConnectionServiceHost, HostConnectionService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ISettingsServiceHost, HostSettingsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILicenseServiceHost, HostLicenseService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IErrorReportServiceHost, HostErrorReportService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IEncryptionToolServiceHost, HostEncryptionToolService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IFileShredderServiceHost, HostFileShredderService>(new ContainerControlledLifetimeManager());
	        Container.RegisterType<IPrivacyProfileServiceHost, HostPrivacyProfileService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IMasterScannerServiceHost, HostMasterScannerService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IMasterCleanerServiceHost, HostMasterCleanerService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<ICleanerItemsServiceHost, HostCleanerItemsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IUtilsServiceHost, HostUtilsService>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IMixpanelServiceHost, HostMixpanelService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IStatisticsServiceHost, HostStatisticsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDigitalTracesAppsInfoServiceHost, HostDigitalTracesAppsInfoService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDefragmenterServiceHost, HostDefragmenterService>(new ContainerControlledLifetimeManager());

			// The pipe client is transient, so each resolving class, such as LicenseHelper, gets
			// its own client. The ACP client and service are shared singletons.
			Container.RegisterType<ISimpleNamedPipeClient, LauncherNamedPipeClient>(new TransientLifetimeManager());
			Container.RegisterType<IAcpClient, AcpClient>(new ContainerControlledLifetimeManager());
			Container.RegisterType<IAcpService, AcpService>(new ContainerControlledLifetimeManager());

            // initialize Backends
            try
            {
                // An exception on any registration in this block skips the registrations after it,
                // and only the error message is logged.
                Container.RegisterType<ILicenseFeatureStoreBackend, LicenseFeatureStoreBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseStoreBackend, LicenseStoreBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseProviderBackend, LicenseProviderBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILegacyFileEncrypterBackend, LegacyFileEncrypterBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IPrivacyProfileBackend, PrivacyProfileBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IRegistryBackend, RegistryBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IServicesBackend, ServicesBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ISchedulerBackend, SchedulerBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDigitalTracesBackend, DigitalTracesBackend>(new ContainerControlledLifetimeManager());

                Container.RegisterType<IMixpanelBackend, MixpanelBackend>(new ContainerControlledLifetimeManager());
            }
            catch (Exception e)
            {
                Log.Error(LogModule.PrivacyPalServiceMain, "Host.Services Initialize: " + e.Message);
            }
        }

        #endregion

    }
}
