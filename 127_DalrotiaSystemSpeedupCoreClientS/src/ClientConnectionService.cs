/*
 * Keeps a client connected to the speedup service host over named pipes, and starts that host when
 * its pipe is missing. Connect checks for the host's connection pipe and, if the pipe is absent,
 * asks the optimizer host to launch the service executable. It then polls until the pipe appears
 * and hands the pipe name to ClientCommunicationService. CreateService and IsConnected both fall
 * back on Connect(5000), so a first call can block for several seconds. Both polling loops measure
 * elapsed time by adding up their sleep intervals only.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    public class ClientConnectionService : ClientBaseService, IConnectionServiceClient
    {
        /// <summary>
        /// Unity fills this by property injection when it builds the class; only the exception path
        /// in Connect uses it.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Names IConnectionServiceHost as the host-side contract type for this client.
        /// </summary>
        protected override Type HostServiceType
        {
            get { return typeof(IConnectionServiceHost); }
        }

        /// <summary>
        /// Makes one connection attempt with a 5000 ms timeout if not connected, then checks again,
        /// so a failed connect yields an Error response instead of a request sent without a
        /// channel.
        /// </summary>
        public ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args)
        {
            if (!ClientCommunicationService.IsConnected())
            {
                Connect(5000);
            }

            if (!ClientCommunicationService.IsConnected())
            {
                return new ConnectionCreateServiceResponse { Response = EResponse.Error };
            }

            // Passes this method's own MethodBase, together with args, to the base class's
            // SendRequest.
            return SendRequest<ConnectionCreateServiceResponse>(args, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Polls every 100 ms until the named pipe exists. On timeout it only logs and returns, so
        /// callers that need the pipe must test for it again themselves. With a timeout of 5000 it
        /// gives up after 50 sleeps, later in wall-clock time if PipeExists itself is slow.
        /// </summary>
        private static void WaitForPipeReady(string pipeName, int timeout)
        {
            var elapsed = 0;

            while (!PipeServiceHelper.PipeExists(pipeName,0))
            {
                Thread.Sleep(100);
                elapsed += 100;

                if (elapsed >= timeout)
                {
                    Log.Error(LogModule.ConnectionService, string.Format("Pipe {0} is not ready / available", pipeName));
                    return;
                }
            }
        }

        public DefaultResponse StartHost(int timeout)
        {
            Log.Info(LogModule.ServiceHost, "Starting service host", false);

            var result = StartServiceHost(timeout);

            return new DefaultResponse { Response = result ? EResponse.OK : EResponse.Error };
        }

        /// <summary>
        /// Each stage applies timeout on its own, so the total can exceed it. With 5000 and no host
        /// running, this can spend up to 5000 ms checking the connection pipe, up to 5000 ms
        /// waiting for the optimizer host pipe, then a fixed 500 ms plus up to 5000 ms of polling.
        /// </summary>
        public DefaultResponse Connect(int timeout)
        {
            if (!IsServiceHostRunning(timeout))
            {
                Log.Info(LogModule.ServiceHost, "Service host not running while connecting", false);
                // The boolean result is ignored; the pipe polling below decides whether the start
                // worked.
                StartServiceHost(timeout);
            }

            Log.Info(LogModule.ServiceHost, "Waiting for communication pipe to be ready", false);

            if (WaitForServiceCommunicationReady(timeout))
            {
                try
                {
                    var pipeName = "SpeedupHostConnectionService";

                    Log.Verbose(LogModule.ServiceCommunication, "Connecting client to host pipe " + pipeName);

                    // Uses a fixed 15000 ms regardless of timeout. The pipe was just found by the
                    // previous step, so this loop ends at its first check unless the pipe vanished
                    // in between.
                    WaitForPipeReady(pipeName, 15000);

                    return ClientCommunicationService.Connect(pipeName);
                }
                catch (System.Exception e)
                {
                    // The exception is logged and handed to the exception service, then control
                    // falls through to the Error response.
                    Log.Error(LogModule.ClientConnection, "Connect to service host error: " + e.Message);
                    Container.Resolve<IExceptionService>().HandleException(e, false);
                }
            }

            return new DefaultResponse { Response = EResponse.Error };
        }

        public DefaultResponse Disconnect()
        {
            return ClientCommunicationService.Disconnect();
        }

        /// <summary>
        /// Short-circuits: Connect(5000) runs only when not already connected, so this check can
        /// block and start the host as a side effect.
        /// </summary>
        public bool IsConnected()
        {
            return ClientCommunicationService.IsConnected() || Connect(5000).Response == EResponse.OK;
        }

        /// <summary>
        /// Static, so it runs without a resolved instance. It returns false if the optimizer host
        /// cannot be reached or does not launch the executable. A timed-out wait for the optimizer
        /// host pipe is silent, so hostService.Connect decides the outcome.
        /// </summary>
        public static bool StartServiceHost(int timeout)
        {
            Log.Verbose(LogModule.ConnectionService, "Waiting for OptimizerHost ready");
            WaitForPipeReady("DalrotiaOptimizerHost", timeout);

            Log.Verbose(LogModule.ConnectionService, "Connecting to OptimizerHost");
            var hostService = new OptimizerHostCommandsClient();

            if (!hostService.Connect())
            {
                Log.Error(LogModule.ConnectionService, "Cannot connect to OptimizerHost");
                return false;
            }

            Log.Verbose(LogModule.ConnectionService, "Starting host application as parent");
            // Asks the optimizer host to launch the service executable with the -host argument.
            if (!hostService.StartParentProcess("SystemSpeedupServiceHost", ServiceFullFileName(), "-host", 0))
            {
                Log.Error(LogModule.ConnectionService, "Cannot start host application");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Waits up to timeout for the connection pipe, then tests it once more, because
        /// WaitForPipeReady returns no result.
        /// </summary>
        private bool IsServiceHostRunning(int timeout)
        {
            WaitForPipeReady("SpeedupHostConnectionService", timeout);

            return PipeServiceHelper.PipeExists("SpeedupHostConnectionService", 0);
        }

        /// <summary>
        /// Works like WaitForPipeReady but polls in 250 ms steps, pauses 250 ms before and after
        /// polling, and returns a result. Any exception from the pipe check becomes false.
        /// </summary>
        private bool WaitForServiceCommunicationReady(int timeout)
        {
            var elapsed = 0;

            try
            {
                Thread.Sleep(250);

                while (!PipeServiceHelper.PipeExists("SpeedupHostConnectionService", 0))
                {
                    Thread.Sleep(250);
                    elapsed += 250;

                    if (elapsed >= timeout)
                    {
                        Log.Error(LogModule.ConnectionService, "Communication pipe is not ready / available");
                        return false;
                    }
                }

                Thread.Sleep(250);
            }
            catch (System.Exception e)
            {
                Log.Error(LogModule.ConnectionService, "Unable to wait for service ready: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the path of the service executable in the same directory as the assembly running
        /// this code.
        /// </summary>
        private static string ServiceFullFileName()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.Service.exe");
        }
    }
}
