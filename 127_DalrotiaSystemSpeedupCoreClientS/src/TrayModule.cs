// The tray's module. The tray (080) loaded 127's older ModuleTray (Module.2.cs, left out: it registers the
// ClientPipeServiceBase generation of the settings/licence/utils proxies, which are not built). This one registers the
// built proxies (Module) and, for the older contracts the tray still calls that have a built proxy (StartupGuardService,
// NotificationService), the client of the service's tray connection pipe that those proxies ask for a pipe of their own.
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public class TrayModule : Module
    {
        private const string ServiceTraySuffix = "Tray";

        public override void Initialize()
        {
            base.Initialize();
            Container.RegisterType<IConnectionService, TrayConnectionService>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IStartupGuardService, StartupGuardService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(StartupGuardService).Name + ServiceTraySuffix));
            Container.RegisterType<INotificationService, NotificationService>(new ContainerControlledLifetimeManager());
        }

        /// <summary>Points the tray connection at the service's pipe; true when the service answers a ping.</summary>
        public bool ConnectClientConnectionService(string pipeName)
        {
            var connection = (TrayConnectionService)Container.Resolve<IConnectionService>();
            connection.ConnectionPipeName = pipeName;
            // As the older module did: nothing is sent unless the pipe shows up within a second.
            return PipeServiceHelper.PipeExists(pipeName, 1000) && connection.Ping().Success;
        }
    }

    /// <summary>Client end of the service's tray connection pipe (the service's IConnectionService "Tray").</summary>
    public class TrayConnectionService : ClientPipeService, IConnectionService
    {
        public string ConnectionPipeName { get; set; } = "TrayConnectionServicePipe";

        protected override void GetNewConnectionPipeName() => PipeName = ConnectionPipeName;

        public ServiceCreateResponse CreateService(ServiceCreateRequest args) =>
            SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<ServiceCreateResponse>();

        public PingResponse Ping() => SendRequest(new DefaultArgs(), MethodBase.GetCurrentMethod()).CreateResponse<PingResponse>();
    }
}
