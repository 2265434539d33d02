/*
 * Opens named-pipe communication channels for host services. CreateService resolves a service from
 * the container by type name and registration name, then starts that service's channel on a pipe
 * named after the type and the client process. Start opens this object's own channel on a pipe
 * name the caller supplies, and Stop closes it. Success returns Ok with the pipe name and token;
 * failure returns Error.
 */
using System;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class HostConnectionService : HostBaseService, IConnectionServiceHost
    {
        [Dependency]
        public  IUnityContainer Container { get; set; }


        #region IConnectionServiceHost Members

        public ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args)
        {
            // The type name is looked up only in the assembly that defines DefaultResponse.
            Type type = typeof(DefaultResponse).Assembly.GetType(args.ServiceType);
            var service = (HostBaseService)Container.Resolve(type, args.ServiceRegistrationName);

            // Example: ServiceType "X.Y" with ClientProcessId 42 gives the pipe "X.Y-42". Each
            // client process therefore gets its own pipe for each service type.
            var name = args.ServiceType + "-" + args.ClientProcessId;

            // The resolved service is passed as the parent object and type, so calls arriving on
            // the pipe reach that instance.
            DefaultResponse serviceResponse = service.HostCommunicationService.Start(new CommunicationStartArgs
                                                                                          {
                                                                                              PipeName = name,
                                                                                              ParentObject = service,
                                                                                              ParentType = type,
                                                                                          });

            if (serviceResponse.Response != EResponse.Ok)
            {
                return new ConnectionCreateServiceResponse { Response = EResponse.Error };
            }

            return new ConnectionCreateServiceResponse
                       {
                           PipeName = name,
                           Response = EResponse.Ok,
                           Token = serviceResponse.Token,
                       };
        }

        public DefaultResponse Start(ConnectionStartArgs args)
        {
            // A null or empty pipe name is rejected before any channel is started.
            if (string.IsNullOrEmpty(args.PipeName))
            {
                return new DefaultResponse { Response = EResponse.Error };
            }

            DefaultResponse serviceResponse = HostCommunicationService.Start(new CommunicationStartArgs
            {
                PipeName = args.PipeName,
                ParentObject = this,
                ParentType = GetType(),
            });

            if (serviceResponse.Response != EResponse.Ok)
            {
                return new ConnectionCreateServiceResponse { Response = EResponse.Error };
            }

            // The result is returned as DefaultResponse but is a ConnectionCreateServiceResponse,
            // so callers can cast it to read PipeName and Token.
            return new ConnectionCreateServiceResponse
            {
                PipeName = args.PipeName,
                Response = EResponse.Ok,
                Token = serviceResponse.Token,
            };
        }

        public DefaultResponse Stop()
        {
            if (!HostCommunicationService.Stop())
            {
                return new DefaultResponse { Response = EResponse.Error };
            }

            return new DefaultResponse { Response = EResponse.Ok };
        }

        #endregion
    }
}
