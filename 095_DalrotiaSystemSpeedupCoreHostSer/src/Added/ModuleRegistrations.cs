// Added: the registrations Module.Initialize calls (RegisterMiscServices/RegisterServices/RegisterBackends), declared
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
        private void RegisterMiscServices()
        {
            Container.RegisterType<IServiceLifetimeSession, ServiceLifetimeSessionManager>(new ContainerControlledLifetimeManager());
        }

        private void RegisterServices()
        {
            Container.RegisterType<IConnectionServiceHost, HostConnectionService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISettingsServiceHost, SettingsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IStatisticsServiceHost, StatisticsService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IExclusionListServiceHost, ExclusionListService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IMixpanelServiceHost, MixpanelService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDesktopCleanerServiceHost, DesktopCleanerService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<INetworkTrafficServiceHost, NetworkTrafficService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBootStoreServiceHost, HostBootStoreService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IBatteryServiceHost, HostBatteryService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IUninstallerServiceHost, HostUninstallerService>(new SessionControlledLifetimeManager(Container));
            Container.RegisterType<IAarrrEventServiceHost, HostAarrrEventService>(new ContainerControlledLifetimeManager());
        }

        private void RegisterBackends()
        {
            try
            {
                Container.RegisterType<IMixpanelBackend, MixpanelBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseFeatureStoreBackend, LicenseFeatureStoreBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ILicenseProviderBackend, LicenseProviderBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IDesktopCleanerBackend, DesktopCleanerBackend>(new SessionControlledLifetimeManager(Container));
                Container.RegisterType<IOnWatchBackend, OnWatchBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IProductUpdateBackend, Backends.ProductUpdateBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<ITaskSchedulerBackend, TaskSchedulerBackend>(new ContainerControlledLifetimeManager());
                Container.RegisterType<IWindowsUpdateBackend, WindowsUpdateBackend>(new ContainerControlledLifetimeManager());
            }
            catch (Exception exception)
            {
                Log.Error(LogModule.CoreHostModule, "Host.Services Initialize backends: " + exception.Message);
            }
        }
    }
}
