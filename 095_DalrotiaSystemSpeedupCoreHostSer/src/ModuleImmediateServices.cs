// What the Windows service (076) calls on the host Module and no first-commit file declares: the services
// started with the service and its two connection pipes ("Host" for the UI, "Tray" for the tray).
using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class Module
    {
        /// <summary>Registers the connection pipes and starts the settings and licence services before any client connects.</summary>
        public void StartImmediateServices()
        {
            Container.RegisterType<IConnectionService, ConnectionPipeService>("Host", new ContainerControlledLifetimeManager(), new InjectionConstructor("SpeedupHostConnectionService"));
            Container.RegisterType<IConnectionService, ConnectionPipeService>("Tray", new ContainerControlledLifetimeManager(), new InjectionConstructor("TrayConnectionServicePipe"));
            Container.Resolve<ISettingsServiceHost>().Init();
            Container.Resolve<ILicenseServiceHost>().Init();
        }

        /// <summary>Releases the licence service (its ACP registration and feature store).</summary>
        public void StopImmediateServices() => (Container.Resolve<ILicenseServiceHost>() as IDisposable)?.Dispose();
    }

    /// <summary>A connection pipe of the service: clients ask it to create a host service on a pipe of its own.</summary>
    public class ConnectionPipeService : HostConnectionService, IConnectionService, IHostPipeService
    {
        public ConnectionPipeService(string pipeName) { PipeName = pipeName; }

        public string PipeName { get; set; }

        public void Start() => Start(new ConnectionStartArgs { PipeName = PipeName });

        void IHostPipeService.Stop() => Stop();

        ServiceCreateResponse IConnectionService.CreateService(ServiceCreateRequest args)
        {
            var created = CreateService(new ConnectionCreateServiceArgs
            {
                ServiceType = args.ServiceType, ServiceRegistrationName = args.ServiceRegistrationName, ClientProcessId = args.ClientProcessId
            });
            return new ServiceCreateResponse
            {
                Response = created.Response, Token = created.Token, PipeName = created.PipeName, Success = created.Response == EResponse.ESuccess
            };
        }

        PingResponse IConnectionService.Ping() => new PingResponse { Response = EResponse.ESuccess, Success = true };
    }
}
