/*
 * Owns the pipe connection that every client proxy uses. SendRequest serializes all calls under
 * one lock. When the pipe is down, it asks IConnectionServiceClient to create the host service for
 * the requested type and registration name, connects to the pipe name that comes back, and then
 * sends. Connect and Disconnect share a second lock, which SendRequest acquires inside the first
 * through Connect.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public class ClientCommunicationService :  ClientPipeService
                                                        , IClientCommunicationService
    {
        /// <summary>
        /// _sendLock makes one request at a time go out over the pipe. _connectLock guards the
        /// connect and disconnect state changes.
        /// </summary>
        private readonly object _sendLock = new object();
        private readonly object _connectLock = new object();

        [Dependency]
        public IUnityContainer Container { get; set; } 

        private string logId()
        {
            return " ClientCommunicationService." + PipeName;
        }

         /// <summary>
         /// Exceptions from the base Connect are logged and turned into a Connecterror response
         /// instead of being thrown.
         /// </summary>
         public DefaultResponse Connect(string hostServicePipeName)
        {
            try
            {
                lock (_connectLock)
                {
                    Log.Verbose(LogModule.Communication, "Connecting to pipe " + hostServicePipeName);
                    // PipeName is set before the connection check, so it takes the new name even
                    // when the call returns early because a connection already exists.
                    PipeName = hostServicePipeName;
                    if (IsConnected())
                    {
                        Log.Warning(LogModule.Communication, "Communication service is already connected" + logId());
                        return new DefaultResponse()
                        {
                            Response = EResponse.Ok
                        };
                    }

                    return base.Connect();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Communication, "Cannot connect to host: " + logId() + " " + ex.Message);
                return new DefaultResponse()
                {
                    Response = EResponse.Connecterror
                };
            }
        }

        public DefaultResponse Disconnect()
        {
            lock (_connectLock)
            {
                // Disconnecting while not connected returns Failed, and nothing is closed.
                if (IsConnected() == false)
                {
                    return new DefaultResponse()
                    {
                        Response = EResponse.Failed
                    };
                }

                base.Disconnect();
                return new DefaultResponse()
                {
                    Response = EResponse.Ok
                };
            }
        }

        /// <summary>
        /// Left empty. In this class the pipe name is set only by Connect.
        /// </summary>
        protected override void GetNewConnectionPipeName()
        {
            
        }

        public bool IsConnected()
        {
            return base.IsConnected();
        }

       public T SendRequest<T>(
                        System.Type type, string registrationName, MethodBase method, DefaultArgs arguments)
                                                                where T : DefaultResponse, new()
        {
            lock (_sendLock)
            {
                // A null method or null arguments give a Failed response of the requested type
                // instead of an exception.
                if (method == null || arguments == null)
                {
                    Log.Error(LogModule.Services, "Invalid SendRequest parameters" + logId());
                    return new T() { Response = EResponse.Failed };
                }


                if (IsConnected() == false)
                {
                    // The host service is created on demand, and the current process id is sent
                    // along with the service type and registration name.
                    var response = (Container.Resolve<IConnectionServiceClient>()).CreateService(new ConnectionCreateServiceArgs
                        {
                            ServiceType = type.FullName,
                            ServiceRegistrationName = registrationName,
                            ClientProcessId = Process.GetCurrentProcess().Id
                        });

                    // A non-Ok response or an empty pipe name both end the request with Failed.
                    if (response.Response != EResponse.Ok || string.IsNullOrEmpty(response.PipeName))
                    {
                        Log.Error(LogModule.Services, "Cannot create host service" + logId());
                        return new T() { Response = EResponse.Failed };
                    }

                    var connectResponse = Connect(response.PipeName);
                    if (connectResponse.Response != EResponse.Ok)
                    {
                        Log.Error(LogModule.Services, "Cannot connect to host service" + logId());
                        return new T() { Response = EResponse.Failed };
                    }
                }

                // The base SendRequest result is converted into the caller's response type T.
                return SendRequest(arguments, method).CreateResponse<T>();
            }
        }
    }
}
