/*
 * Module setup for the core client. Initialize maps each client contract interface to its proxy
 * class in the Unity container. After that, it hands the contracts assembly to the pipe
 * communication layer.
 */
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Common;
using Microsoft.Practices.Unity;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using System.Reflection;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class Module : UnityModule
    {
        public override void Initialize()
        {
            // The registrations call the Unity extension methods in static form; the empty
            // InjectionMember array adds no injection settings. Only the communication service is
            // transient, so each resolve builds a new one.
            UnityContainerExtensions.RegisterType<IClientCommunicationService, ClientCommunicationService>(this.Container, new TransientLifetimeManager(), new InjectionMember[0]);
            // ContainerControlledLifetimeManager, used from here on, keeps one instance per
            // container. All resolvers of an interface therefore share proxy state, such as event
            // subscribers on ClientPrivacyProfileService or ClientSettingsService.Root.
            UnityContainerExtensions.RegisterType<IConnectionServiceClient, ClientConnectionService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IErrorReportServiceClient, ClientErrorReportService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<ISettingsServiceClient, ClientSettingsService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<ILicenseServiceClient, ClientLicenseService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IEncryptionToolServiceClient, ClientEncryptionToolService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IFileShredderServiceClient, ClientFileShredderService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IPrivacyProfileServiceClient, ClientPrivacyProfileService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IMasterScannerServiceClient, ClientMasterScannerService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IMasterCleanerServiceClient, ClientMasterCleanerService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<ICleanerItemsServiceClient, ClientCleanerItemsService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IUtilsServiceClient, ClientUtilsService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IMixpanelServiceClient, ClientMixpanelService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IStatisticsServiceClient, ClientStatisticsService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IDigitalTracesAppsInfoServiceClient, ClientDigitalTracesAppsInfoService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            UnityContainerExtensions.RegisterType<IExceptionReportService, ClientExceptionReportService>(this.Container, new ContainerControlledLifetimeManager(), new InjectionMember[0]);
            
            // Passes the assembly that defines DefaultResponse to the pipes ContractExtensions, to
            // register its types as additional types for the pipe layer.
            Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes.ContractExtensions.RegisterAdditionalTypes(typeof (DefaultResponse).Assembly);

        }
    }
}
