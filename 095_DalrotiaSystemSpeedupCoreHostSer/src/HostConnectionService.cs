/*
 * Entry service that hands out pipes to clients. CreateService resolves the requested service from
 * the container, names a pipe after the service type and the client process id, and starts that
 * instance's communication service. Start and Stop control this service's own pipe through the
 * injected HostCommunicationService. Any failure from the pipe layer comes back as EFailure.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class HostConnectionService: HostBaseService, IConnectionServiceHost
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        public ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args)
        {
            // The type name is looked up only in the assembly that defines DefaultResponse. The
            // resolved instance must derive from HostBaseService, or the cast fails.
            var type = typeof(DefaultResponse).Assembly.GetType(args.ServiceType);
            var instance = (HostBaseService)Container.Resolve(type, args.ServiceRegistrationName);
            // For example, ServiceType "A.B" requested by process 4312 gives the pipe "A.B-4312",
            // so each client process gets its own pipe per service type.
            var pipeName = string.Format("{0}-{1}", args.ServiceType, args.ClientProcessId);

            var result = instance.HostCommunicationService.Start(new CommunicationStartArgs { PipeName = pipeName, ParentObject = instance, ParentType = type });
            if (result.Response != EResponse.ESuccess)
                return new ConnectionCreateServiceResponse { Response = EResponse.EFailure };
            
            var response = new ConnectionCreateServiceResponse { PipeName = pipeName, Response = EResponse.ESuccess };

            response.Token = result.Token;
            return response;
        }

        public DefaultResponse Start(ConnectionStartArgs args)
        {
            // Only a null or empty name is rejected here. A whitespace-only name passes this check
            // and then fails in HostCommunicationService.Start.
            if (string.IsNullOrEmpty(args.PipeName))
                return new DefaultResponse { Response = EResponse.EFailure };

            var result =  HostCommunicationService.Start(new CommunicationStartArgs { PipeName = args.PipeName, ParentObject = this, ParentType = GetType() });
            if (result.Response != EResponse.ESuccess)
                return new ConnectionCreateServiceResponse { Response = EResponse.EFailure };

            var response = new ConnectionCreateServiceResponse { PipeName = args.PipeName, Response = EResponse.ESuccess };

            response.Token = result.Token;
            return response;
        }

        public DefaultResponse Stop()
        {
            return HostCommunicationService.Stop() ? new DefaultResponse { Response = EResponse.ESuccess } : new DefaultResponse { Response = EResponse.EFailure };
        }
    }
}
