/*
 * Pipe-backed transport that the client proxies send through. SendRequest holds a lock for each
 * call. If the pipe is not connected, it asks the resolved IConnectionServiceClient to create a
 * host service for the requested type and this process id, connects to the returned pipe name, and
 * then sends over the base pipe. Connect and Disconnect share a second lock, and the failures
 * handled here come back as response values.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient; // the host client stand-in of 043
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientCommunicationService : ClientPipeService, IClientCommunicationService
    {
        [Dependency]
        public IUnityContainer Container { get; set; }


        /// <summary>
        /// Serializes SendRequest on this instance, so the connect-if-needed step and the send
        /// cannot interleave across threads.
        /// </summary>
        private readonly object _sendLock = new object();

        private readonly object _connectLock = new object();

        /// <summary>
        /// This suffix is added to log lines to show which pipe this instance uses.
        /// </summary>
        private string logId()
        {
            return " ClientCommunicationService." + PipeName;
        }

        #region IClientCommunicationService Members

        public DefaultResponse Connect(string hostServicePipeName)
        {
            try
            {
                lock (_connectLock)
                {
                    Log.Verbose(LogModule.ClientCalls, "Connecting to pipe " + hostServicePipeName);
                    // PipeName is assigned before the connected check, so it holds the new name
                    // even when already connected.
                    PipeName = hostServicePipeName;
                    if (IsConnected())
                    {
                        Log.Warning(LogModule.ClientCalls, "Communication service is already connected" + logId());
                        return new DefaultResponse { Response = EResponse.Success };
                    }
                    return base.Connect();
                }
            }
            catch (Exception e)
            {
                // An exception here becomes an Error response; SendRequest only tests for Success.
                Log.Error(LogModule.ClientCalls, "Cannot connect to host: " + logId() + " " + e.Message);
                return new DefaultResponse { Response = EResponse.Error };
            }
        }

        public DefaultResponse Disconnect()
        {
            lock (_connectLock)
            {
                if (!IsConnected())
                {
                    // None rather than Success tells the caller there was nothing to disconnect.
                    return new DefaultResponse { Response = EResponse.None };
                }
                base.Disconnect();
                return new DefaultResponse { Response = EResponse.Success };
            }
        }

        /// <summary>
        /// Left empty, so no pipe name is derived here; in this class PipeName is set by Connect.
        /// </summary>
        protected override void GetNewConnectionPipeName()
        {
        }

        #endregion

        public bool IsConnected()
        {
            return base.IsConnected();
        }

        public T SendRequest<T>(Type type, MethodBase method, DefaultArgs arguments) where T : DefaultResponse, new()
        {
            lock (_sendLock)
            {
                if ((method == null) || (arguments == null))
                {
                    Log.Error(LogModule.ClientCommunication, "Invalid SendRequest parameters" + logId());
                    // Returns a default T with Response None instead of throwing.
                    return new T { Response = EResponse.None };
                }

                if (!IsConnected())
                {
                    // Asks the host for a pipe for this contract; type is the calling proxy's
                    // HostServiceType.
                    var createServiceResponse = Container.Resolve<IConnectionServiceClient>().CreateService(new ConnectionCreateServiceArgs
                    {
                        ServiceType = type.FullName,
                        ClientProcessId = Process.GetCurrentProcess().Id
                    });
                    if ((createServiceResponse.Response != EResponse.Success) || (string.IsNullOrEmpty(createServiceResponse.PipeName)))
                    {
                        Log.Error(LogModule.ClientCommunication, "Cannot create host service" + logId());
                        return new T { Response = EResponse.None };
                    }
                    if (Connect(createServiceResponse.PipeName).Response != EResponse.Success)
                    {
                        Log.Error(LogModule.ClientCommunication, "Cannot connect to host service" + logId());
                        return new T { Response = EResponse.None };
                    }
                }
                // CreateResponse<T> turns the raw pipe reply into the typed response the proxy
                // expects.
                return SendRequest(arguments, method).CreateResponse<T>();
            }
        }
    }
}
