/*
 * Starts the out-of-process service host and connects this client to it over a named pipe, then
 * forwards connection requests through that pipe. Connect asks the OptimizerHost command client to
 * launch the service executable. It then polls until the "OptimizerHostConnectionService" pipe
 * exists and hands that pipe name to ClientCommunicationService. CreateService and IsConnected
 * both call Connect with a 5000 ms timeout when the link is down, so even reading the connection
 * state can start the host. Failures end as an EResponse.Failed response, not an exception.
 */
using System;
using Dalrotia.Optimizer.Core.Common.CoreLibraryBootLoadClient;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Dalrotia.Optimizer.Infrastructure.Exception;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Core.Client.Services.Services;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using System.Threading;
using System.IO;
using System.Reflection;

namespace Dalrotia.Optimizer.Core.Client.Services
{
    public class ClientConnectionService : ClientBaseService, IConnectionServiceClient
    {
        /// <summary>
        /// Unity fills this through property injection when the class is resolved; Connect uses it
        /// only in its error path, to reach IExceptionService.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        protected override Type HostServiceType
        {
            get { return typeof(IConnectionServiceHost); }
        }

        public ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args)
        {
            if (!ClientCommunicationService.IsConnected())
            {
                Connect(5000);
            }

            // Checked again because Connect reports failure only through its response, and this
            // second check covers every way that attempt can fail.
            if (!ClientCommunicationService.IsConnected())
            {
                return new ConnectionCreateServiceResponse()
                    {
                        Response = EResponse.Failed,
                    };
            }

            // Passes the reflection info of CreateService itself, together with args, to the base
            // class's SendRequest.
            return SendRequest<ConnectionCreateServiceResponse>(args, MethodBase.GetCurrentMethod());
        }

        private void WaitForPipeReady(string pipeName, int timeout)
        {
            int totalElapsed = 0;

            // Polls every 100 ms; with the 15000 ms that Connect passes, that is at most 150
            // checks. On timeout it only logs and returns, so the caller still goes on to attempt
            // the connection.
            while (!PipeServiceHelper.PipeExists(pipeName, 0))
            {

                Thread.Sleep(100);
                totalElapsed += 100;

                if (totalElapsed >= timeout)
                {

                    Log.Error(LogModule.BootLoadClient, string.Format("Ppipe {0} is not ready / available",pipeName));

                    return;
                }
            }
        }

        public DefaultResponse Connect(int timeout)
        {
            Log.Info(LogModule.ServiceHost, "Starting service host");

            // It may take a few seconds for the host to come up and to start listening for a pipe connection
            StartServiceHost();

            Log.Info(LogModule.ServiceHost, "Waiting for communication pipe to be ready");
            // Whether the host came up is decided by this pipe wait, not by StartServiceHost's
            // bool result.
            if (WaitForServiceCommunicationReady(timeout))
            {
                try
                {
                    string pipeName = "OptimizerHostConnectionService";
                    Log.Verbose(LogModule.Connect, "Connecting client to host pipe " + pipeName);
                    WaitForPipeReady(pipeName, 15000);
                    return ClientCommunicationService.Connect(pipeName);
                }
                catch (Exception ex)
                {
                    // Errors from the pipe wait or from ClientCommunicationService.Connect end up
                    // here, go to IExceptionService, and then fall through to the Failed response.
                    Log.Error(LogModule.Client, "Connect to service host error: " + ex.Message);
                    Container.Resolve<IExceptionService>().HandleException(ex, false);
                }
            }

            return new DefaultResponse { Response = EResponse.Failed };
        }

        public DefaultResponse Disconnect()
        {
            return ClientCommunicationService.Disconnect();
        }

        public bool IsConnected()
        {
            // Short-circuits: a live connection returns true at once. Otherwise a full Connect
            // attempt decides the answer, and that attempt may launch the host and block for
            // several seconds.
            return ClientCommunicationService.IsConnected() ||
                   Connect(5000).Response == EResponse.Success;
        }
        #region Process handling

        private bool StartServiceHost()
        {
            Log.Verbose(LogModule.BootLoadClient, "Connecting to OptimizerHost");
            OptimizerHostCommandsClient optimizerHostClient = new OptimizerHostCommandsClient();
            if (optimizerHostClient.Connect() == false)
            {
                Log.Error(LogModule.BootLoadClient, "Cannot connect to OptimizerHost");
                return false;
            }

            Log.Verbose(LogModule.BootLoadClient, "Starting host application as parent");
            // Launches the service executable with the -host argument through the OptimizerHost
            // client; if either step fails, it logs and returns false.
            if (optimizerHostClient.StartParentProcess("OptimizerServiceHost", ServiceFullFileName(), "-host", 0) == false)
            {
                Log.Error(LogModule.BootLoadClient, "Cannot start host application");
                return false;
            }

            return true;
        }
        
        private bool WaitForServiceCommunicationReady(int timeout)
        {
            int totalElapsed = 0;
            try
            {
                // wait a while because it may take a while for the host to start the thread that will spawn the host and listen in the agent pipe
                Thread.Sleep(250);

                // Elapsed time counts only the sleeps inside the loop. For timeout 5000 the loop
                // gives up after 20 polls, about 5250 ms after the first sleep began, and a
                // success adds a final 250 ms pause.
                while (!PipeServiceHelper.PipeExists("OptimizerHostConnectionService", 0))
                {
                    Thread.Sleep(250);
                    totalElapsed += 250;

                    if (totalElapsed >= timeout)
                    {
                        Log.Error(LogModule.BootLoadClient, "Communication pipe is not ready / available");
                        return false;
                    }
                }

                // wait a while because it may take a while until the host pipe in initialized
                Thread.Sleep(250);
            }
            catch (Exception e)
            {
                // Any exception while polling is logged and reported as not ready instead of
                // propagating.
                Log.Error(LogModule.BootLoadClient, "Unable to wait for service ready: " + e.Message);
                return false;

            }
            return true;
        }
        private string ServiceFullFileName()
        {
            // Builds the path of the service executable in the same folder as the running
            // assembly.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.Service.exe");
        }
        #endregion
    }
}
