/*
 * Client end of a named-pipe link to a host service, created on demand. When SendRequest finds no
 * connection, it asks an IConnectionServiceClient resolved from the injected Unity container to
 * create the host for a service type and registration name. It then connects to the pipe name that
 * comes back and sends the request over the pipe. Connect and Disconnect share _connectLock, while
 * SendRequest holds _sendLock. Because SendRequest calls Connect while still holding _sendLock,
 * the locks are always taken in the order send, then connect. Container must be set before the
 * first unconnected SendRequest.
 */
namespace Dalrotia.Optimizer.Core.Client.Services.Services
{
    using System;
    using System.Diagnostics;
    using System.Reflection;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Core.Services.Interface;
    using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
    using Dalrotia.Optimizer.Infrastructure.Exception;

    using Microsoft.Practices.Unity;

    public class ClientCommunicationService : ClientPipeService, IClientCommunicationService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        private readonly object _sendLock = new object();

        private readonly object _connectLock = new object();

        private string logId()
        {
            return " ClientCommunicationService." + PipeName;
        }

        public DefaultResponse Connect(string hostServicePipeName)
        {
            lock (_connectLock)
            {
                try
                {
                    Log.Verbose(LogModule.WcfCommunication, "Connecting to pipe " + hostServicePipeName);
                    // The name is stored before the connected check, so both base.Connect and the
                    // log suffix from logId use the pipe name just passed in.
                    PipeName = hostServicePipeName;
                    if (IsConnected())
                    {
                        Log.Warning(LogModule.WcfCommunication, "Communication service is already connected" + logId());
                        return new DefaultResponse { Response = EResponse.Success };
                    }

                    // The base result is returned unchanged; only an exception is turned into a
                    // Failed response here.
                    return base.Connect();
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.WcfCommunication, "Cannot connect to host: " + logId() + " " + ex.Message);
                    return new DefaultResponse { Response = EResponse.Failed };
                }
            }
        }

        public DefaultResponse Disconnect()
        {
            lock (_connectLock)
            {
                if (!IsConnected())
                {
                    // None rather than Success lets a caller tell a disconnect that did nothing
                    // apart from one that closed the pipe.
                    return new DefaultResponse { Response = EResponse.None };
                }

                base.Disconnect();

                return new DefaultResponse { Response = EResponse.Success };
            }
        }

        protected override void GetNewConnectionPipeName()
        {
            // nothing is needed here the pipe name is provided by the host service
        }

        public bool IsConnected()
        {
            return base.IsConnected();
        }

        public T SendRequest<T>(Type type, string registrationName, MethodBase method, DefaultArgs arguments)
            where T : DefaultResponse, new()
        {
            lock (_sendLock)
            {
                // Bad input yields a T whose Response is None instead of an exception; type and
                // registrationName are not checked here.
                if (method == null || arguments == null)
                {
                    Log.Error(LogModule.Communication, "Invalid SendRequest parameters" + logId());
                    return new T { Response = EResponse.None };
                }

                if (!IsConnected())
                {
                    // The host is only created when no pipe is open; the current process id is
                    // sent along with the service type's full name and registration name.
                    IConnectionServiceClient connectionService = Container.Resolve<IConnectionServiceClient>();

                    ConnectionCreateServiceArgs connectionCreateServiceArgs = new ConnectionCreateServiceArgs();
                    connectionCreateServiceArgs.ServiceType = type.FullName;
                    connectionCreateServiceArgs.ServiceRegistrationName = registrationName;
                    connectionCreateServiceArgs.ClientProcessId = Process.GetCurrentProcess().Id;

                    ConnectionCreateServiceResponse hostCreationResponse = connectionService.CreateService(connectionCreateServiceArgs);

                    // A reply that is not Success, or that has a null or empty pipe name, aborts
                    // with None before any connect attempt.
                    if (hostCreationResponse.Response != EResponse.Success || String.IsNullOrEmpty(hostCreationResponse.PipeName))
                    {
                        Log.Error(LogModule.Communication, "Cannot create host service" + logId());
                        return new T { Response = EResponse.None };
                    }

                    // This takes _connectLock while _sendLock is already held.
                    DefaultResponse commConnectResponse = Connect(hostCreationResponse.PipeName);
                    if (commConnectResponse.Response != EResponse.Success)
                    {
                        Log.Error(LogModule.Communication, "Cannot connect to host service" + logId());
                        return new T { Response = EResponse.None };
                    }
                }

                // The base SendRequest receives the arguments and method metadata, and
                // CreateResponse converts its reply to the caller's T.
                return SendRequest(arguments, method).CreateResponse<T>();
            }
        }
    }
}
