/*
 * Proxy for the host's connection contract, and the startup path for the host. Connect(timeout)
 * asks OptimizerHost to start the service executable beside this assembly in the current session.
 * It then waits for the connection pipe to appear and connects the communication service to it.
 * CreateService and IsConnected both run that Connect with a 5000 ms limit when the pipe is down.
 * CreateService then asks the host for a service pipe, which
 * ClientCommunicationService.SendRequest connects to.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient; // the host client stand-in of 043
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientConnectionService : ClientBaseService, IConnectionServiceClient
    {
        [Dependency]
        public IUnityContainer Container { get; set; }
        #region Protected Methods

        protected override Type HostServiceType
        {
            get { return typeof(IConnectionServiceHost); }
        }

        #endregion


        #region IConnectionServiceClient Members

        public ConnectionCreateServiceResponse CreateService(ConnectionCreateServiceArgs args)
        {
            // A failed startup shows only as the second connected check failing, which returns a
            // None response without sending.
            if (!ClientCommunicationService.IsConnected())
            {
                Connect(5000);
            }
            if (!ClientCommunicationService.IsConnected())
            {
                return new ConnectionCreateServiceResponse { Response = EResponse.None };
            }
            return SendRequest<ConnectionCreateServiceResponse>(args, MethodInfo.GetCurrentMethod());
        }

        #endregion


        /// <summary>
        /// Polls every 100 ms, so a timeout of 15000 allows up to 150 checks; on timeout it only
        /// logs and returns, and the caller goes on to connect.
        /// </summary>
        private void WaitForPipeReady(string pipeName, int timeout)
        {
            var time = 0;
            while (!PipeServiceHelper.PipeExists(pipeName))
            {
                Thread.Sleep(100);
                time += 100;
                if (time >= timeout)
                {
                    Log.Error(LogModule.ClientConnection, string.Format("Ppipe {0} is not ready / available", pipeName));
                    break;
                }
            }
        }

        private void OnConnectionLost(object sender, EventArgs eventArgs)
        {
            CommonUtils.TaskFactory.Start("RestoreConnection", delegate {
                // Retries every 3000 ms with no limit until the fixed host pipe accepts a
                // connection.
                while (ClientCommunicationService.Connect("PrivacyPalHostConnectionService").Response != EResponse.Success)
                {
                    Thread.Sleep(3000);
                }
            });
        }

        public DefaultResponse Connect(int timeout)
        {
            Log.Info(LogModule.CoreClient, "Starting service host");
            StartServiceHost();
            Log.Info(LogModule.CoreClient, "Waiting for communication pipe to be ready");
            // Readiness is judged by the pipe appearing within timeout, whatever StartServiceHost
            // returned.
            if (WaitForServiceCommunicationReady(timeout))
            {
                try
                {
                    var pipeName = "PrivacyPalHostConnectionService";
                    Log.Verbose(LogModule.ConnectionService,"Connecting client to host pipe " + pipeName);

                    // wait for pipe to be available before connecting to.
                    WaitForPipeReady(pipeName, 15000);

                    return ClientCommunicationService.Connect(pipeName);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.ClientError, "Connect to service host error: " + e.Message);
                    // After the exception service takes the exception, control falls through to
                    // the None response below.
                    Container.Resolve<IExceptionService>().HandleException(e);
                }
            }
            // None also covers a pipe that never appeared within the timeout.
            return new DefaultResponse { Response = EResponse.None };
        }

        public DefaultResponse Disconnect()
        {
            return ClientCommunicationService.Disconnect();
        }

        public bool IsConnected()
        {
            // This is not a pure query: when disconnected it runs the whole Connect(5000) startup,
            // which can block for several seconds.
            return ClientCommunicationService.IsConnected() || Connect(5000).Response == EResponse.Success;
        }

        private bool StartServiceHost()
        {
            Log.Verbose(LogModule.ClientConnection, "Connecting to OptimizerHost");
            var optimizerHostCommandsClient = new OptimizerHostCommandsClient();
            if (!optimizerHostCommandsClient.Connect())
            {
                Log.Error(LogModule.ClientConnection, "Cannot connect to OptimizerHost");
                return false;
            }
            Log.Verbose(LogModule.ClientConnection, "Starting host application as parent");

            // The current process's session id is passed along with the executable path from
            // ServiceFullFileName.
            if (!optimizerHostCommandsClient.StartParentProcess("PrivacyPalHost", ServiceFullFileName(), string.Empty, System.Diagnostics.Process.GetCurrentProcess().SessionId))
            {
                Log.Error(LogModule.ClientConnection, "Cannot start host application");
                return false;
            }
            return true;
        }

        private bool WaitForServiceCommunicationReady(int timeout)
        {
            var time = 0;
            try
            {
                // Worked case for timeout 5000: one 250 ms sleep comes before the first check,
                // then up to 20 more until time reaches 5000, about 5.25 s before false. On
                // success one further 250 ms sleep follows.
                Thread.Sleep(250);
                while (!PipeServiceHelper.PipeExists("PrivacyPalHostConnectionService"))
                {
                    Thread.Sleep(250);
                    time += 250;
                    if (time >= timeout)
                    {
                        Log.Error(LogModule.ClientConnection, "Communication pipe is not ready / available");
                        return false;
                    }
                }
                Thread.Sleep(250);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ClientConnection, "Unable to wait for service ready: " + e.Message);
                return false;
            }
            return true;
        }

        private string ServiceFullFileName()
        {
            // The path is built from the executing assembly's folder, so the service executable
            // must sit beside this client library.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.PrivacyPal.Service.exe");
        }
    }
}
