// The host's module (the host process of 012's services is not in the first commit): registers the
// backends and services in the Unity container, as the sibling products' host modules do.
using Dalrotia.GameBooster.Core.BackendInterfaces;
using Dalrotia.GameBooster.Core.CommonUtils.Launcher;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Host.Services;
using Dalrotia.GameBooster.Core.Service.BackendInterfaces;
using Dalrotia.GameBooster.Core.Service.Interface;
using Dalrotia.GameBooster.Infrastructure.Common;
using Dalrotia.GameBooster.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Core.Host
{
    /// <summary>
    /// Registers the host's backends and services in the inherited Container, one line per
    /// interface mapping.
    /// </summary>
    public class Module : UnityModule
    {
        /// <summary>
        /// Every mapping uses ContainerControlledLifetimeManager, so the container builds at most
        /// one instance per registration, on the first resolve, and hands that same object to every
        /// later resolve, constructor parameter or [Dependency] property that asks for the
        /// interface. Registering creates nothing, so the order of these lines does not set
        /// construction order; instances are built when something first resolves them.
        /// </summary>
        public override void Initialize()
        {
            Container.RegisterType<IRegistryBackend, RegistryBackend>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IFileSystemBackend, FileSystemBackend>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISettingsService, SettingsService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBoostStateService, BoostStateService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBoostService, BoostService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<INetworkService, NetworkService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IPowerProfileService, PowerProfileService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IBackgroundApplicationService, BackgroundApplicationService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IShutdownBlockService, ShutdownBlockService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRamDiskService, RamDiskService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IMixpanelService, MixpanelService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IDetectGamesService, DetectGamesService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IGameService, GameService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IStartGameService, StartGameService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IErrorReportService, ErrorReportService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ISimpleNamedPipeClient, LauncherNamedPipeClient>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILicenseStoreBackend, LicenseStoreBackend>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILicenseProviderBackend, LicenseProviderBackend>(new ContainerControlledLifetimeManager());
            Container.RegisterType<ILicenseFeatureStoreBackend, LicenseFeatureStoreBackend>(new ContainerControlledLifetimeManager());
            // LicenseService is mapped only under ILicenseServiceHost; the single instance belongs
            // to this mapping, so mapping the same class under a second interface with its own
            // lifetime manager would yield a second, separate instance.
            Container.RegisterType<ILicenseServiceHost, LicenseService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IExceptionReportService, ExceptionReportService>(new ContainerControlledLifetimeManager());
            // ProcessExclusionService receives its DatabaseService through a [Dependency]
            // property, which the container fills after constructing the single instance, so the
            // service has to come from the container; created with new, that property stays null.
            Container.RegisterType<IProcessExclusionService, ProcessExclusionService>(new ContainerControlledLifetimeManager());
        }
    }
}
