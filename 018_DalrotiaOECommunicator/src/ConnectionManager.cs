using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using System.ServiceProcess;
using Dalrotia.Acp;
using Dalrotia.Acp.Endpoints;
using Dalrotia.Acp.Endpoints.NamedPipe;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using INamedPipeAuthenticationService = Dalrotia.Acp.Endpoints.NamedPipe.INamedPipeAuthenticationService;
namespace Dalrotia.OE.Communicator
{
    using ServiceHost = System.ServiceModel.ServiceHost; // (build) WinCore also holds the Dalrotia.OE.ServiceHost namespace (RemoteResource<T>)
    /// <summary>
    /// Main class of the Communicator library which is responsible for registering a named pipe for WCF communication, and integrating (by registering in the MessageBroker) all messages sent over this named pipe into the Dalrotia.OE environment. This implies all the messages need to be JSON compatible, as the communicator service serializes them to send it over to the other processes.
    /// </summary>
    [Export(typeof(IConnectionManager))]
    public class ConnectionManager : IDisposable, IConnectionManager, IServiceModule
    {
        private readonly IWcfAuthService wcfAuthService;
        private readonly INamedPipeAuthenticationService authenticodeBasedAuthService;
        private readonly INamedPipeAuthTokenExtractor namedPipeAuthTokenExtractor;
        private readonly INamedPipeAuthenticationService acpNamedPipeAuthenticationService;
        private readonly ISessionManager sessionManager;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IEndpointRepository acpEndpointRepository;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="communicatorService">Injected CommunicatorService object.</param>
        /// <param name="messageBroker">Injected MessageBroker object.</param>
        /// <param name="wcfAuthService">The IWcfAuthService object to authenticate the clients when connecting to Dalrotia.Launcher </param>
        [ImportingConstructor]
        public ConnectionManager(ICommunicatorService communicatorService, IMessageBroker messageBroker, IWcfAuthService wcfAuthService = null, INamedPipeAuthTokenExtractor namedPipeAuthTokenExtractor = null, ISessionManager sessionManager = null, IAcpMessageBroker acpMessageBroker = null,
            IEndpointRepository acpEndpointRepository = null)
        {
            CommunicatorService = communicatorService;

            this.sessionManager = sessionManager ?? DiContainer.CompositionContainer.GetExportedValue<ISessionManager>();

            this.acpMessageBroker = acpMessageBroker ?? DiContainer.CompositionContainer.GetExportedValue<IAcpMessageBroker>();

            this.wcfAuthService = wcfAuthService ?? DiContainer.CompositionContainer.GetExportedValue<IWcfAuthService>();

            this.authenticodeBasedAuthService = new AuthenticodeAuthorizationService();

            this.acpNamedPipeAuthenticationService = new CombinedNamedPipeAuthenticationService(
                DiContainer.CompositionContainer.GetExportedValue<IControlledProcessAuthorizationService>(),
                DiContainer.CompositionContainer.GetExportedValue<IAuthenticodeAdminProcessAuthorizationService>()
                );

            this.acpEndpointRepository = acpEndpointRepository ?? DiContainer.CompositionContainer.GetExportedValue<IEndpointRepository>();

            this.namedPipeAuthTokenExtractor = namedPipeAuthTokenExtractor ?? DiContainer.CompositionContainer.GetExportedValue<INamedPipeAuthTokenExtractor>();

            CreateCommunicatorNamedPipeServers(messageBroker, this.sessionManager);
        }

        /// <summary>
        /// Provides property to access connection to the communicator service via
        /// </summary>
        public ICommunicatorService CommunicatorService { get; set; }
        
        /// <summary>
        /// Provide property to access Request/Response handler of the communicator.
        /// </summary>
        protected CommunicatorRequestResponseAdapter CommunicatorRequestResponseAdapter { get; set; }

        /// <summary>
        /// Gets Name of this object
        /// </summary>
        public string Name
        {
            get { return "ConnectionManager"; }
        }

        /// <summary>
        /// This method starts the processing of all the Named Pipes registered to the communicator framework. It is a callback registered for StartService event of the ServiceManager. ServiceManager calls this method to inform all the modules, that it has started to serve requests.
        /// </summary>
        /// <returns>True is the named pipes were opened successfully</returns>
        public bool Start()
        {
            // Start and Stop share this lock, so one never runs while the other is partly through
            // opening or closing the hosts and pipe servers.
            lock (startStopLock)
            {
                logger.Value.Debug("Start connectionmanager - start ");

                // Each call builds a new service host and replaces the field, so the host from an
                // earlier Start is no longer referenced here.
                this.connectionStateServiceHost = this.CreateNamedPipeServiceHost("EE8538AB-524C-4D52-9DF0-937B9120C496");

                // These handlers only log. They are attached before Open so the Opened event
                // raised by Open is also logged.
                this.connectionStateServiceHost.Opened += (object sender, EventArgs args) =>
                {
                    this.logger.Value.Debug("WCF CommunicatorService opened.");
                };

                this.connectionStateServiceHost.Closed += (object sender, EventArgs args) =>
                {
                    this.logger.Value.Debug("WCF CommunicatorService closed.");
                };

                this.connectionStateServiceHost.Faulted += (object sender, EventArgs args) =>
                {
                    this.logger.Value.Debug("WCF CommunicatorService faulted.");
                };

                // If Open throws, the exception leaves Start and none of the four named pipe
                // servers below is started.
                this.connectionStateServiceHost.Open();

                // The pipe servers were built once in the constructor. Start only begins listening
                // on them, in this fixed order.
                this.adminNamedPipeServer.Start();
                this.externalCommunicationNamedPipeServer.Start();
                this.communicationPipeServer.Start();
                this.acpNamedPipeServer.Start();

                logger.Value.Debug("Start connectionmanager - end");
            }

            // The result is always true. Failures surface as exceptions, not as a false return.
            return true;
        }

        /// <summary>
        /// Hosts the injected CommunicatorService with the wcfAuthService chosen in the
        /// constructor.
        /// </summary>
        internal ServiceHost CreateNamedPipeServiceHost(string pipeName)
        {
            return CreateNamedPipeServiceHost(this.CommunicatorService, pipeName, this.wcfAuthService);
        }

        internal static ServiceHost CreateNamedPipeServiceHost<T>(T service, string pipeName, IWcfAuthService wcfAuthService = null)
        {
            var uri = new Uri("net.pipe://localhost/Dalrotia.ServiceHost/" + pipeName);

            NetNamedPipeBinding namedPipeBinding = new NetNamedPipeBinding();

            // With an infinite receive timeout, an idle client channel is never dropped for
            // inactivity.
            namedPipeBinding.ReceiveTimeout = TimeSpan.MaxValue;
            // Strings and single reads are capped at 65536 characters or bytes. Larger messages
            // make WCF reject the read with a quota error.
            namedPipeBinding.ReaderQuotas.MaxStringContentLength = 65536;
            namedPipeBinding.ReaderQuotas.MaxBytesPerRead = 65536;
            var h = new ServiceHost(service);

            try
            {
                // With no auth service passed, one is taken from the composition container. That
                // lookup can throw, and the catch below handles it.
                var wcfServiceAuthInterceptor = new WcfServiceAuthInterceptor(new WcfAuthTokenExtractor(), wcfAuthService ?? DiContainer.CompositionContainer.GetExportedValue<IWcfAuthService>());
                h.Description.Behaviors.Add(new WcfServiceAuthBehavior(wcfServiceAuthInterceptor));
            }
            catch (Exception ex)
            {
                LoggerFacade.GetCurrentClassLogger().Error(ex,
                    "Failed to setup WcfServiceAuthBehavior when creating named pipe service host {0}. Outer Stack Trace: {1}",
                    pipeName, Environment.StackTrace);
                // Abort releases the partly built host before the exception is rethrown to the
                // caller.
                h.Abort();
                throw;
            }

            // The contract is the generic type T, not the runtime type of service. Callers must
            // pass T as the service contract interface.
            h.AddServiceEndpoint(typeof(T), namedPipeBinding, uri);

            return h;
        }

        /// <summary>
        /// Method invoked by ServiceManager, when it stops serving requests. Should stop processing named pipes.
        /// </summary>
        /// <returns>True if named pipes were closed successfully</returns>
        /// <summary>
        /// This method stops the processing of all the Named Pipes registered to the communicator framework. It is a callback registered for StopService event of the ServiceManager. ServiceManager calls this method to inform all the modules, that it has stop serving requests.
        /// </summary>
        public bool Stop()
        {
            // Every server is checked for null, so Stop can run before Start or after a failed
            // Start.
            lock (startStopLock)
            {
                // A faulted host is skipped, because Close on a faulted communication object
                // throws. It is left as it is.
                if (this.connectionStateServiceHost != null && this.connectionStateServiceHost.State != CommunicationState.Faulted)
                {
                    this.connectionStateServiceHost.Close(TimeSpan.FromMilliseconds(5000));
                }

                if (this.adminNamedPipeServer != null)
                {
                    this.adminNamedPipeServer.Close();
                }

                if (this.externalCommunicationNamedPipeServer != null)
                {
                    this.externalCommunicationNamedPipeServer.Close();
                }

                if (this.communicationPipeServer != null)
                {
                    this.communicationPipeServer.Close();
                }

                if (this.acpNamedPipeServer != null)
                {
                    this.acpNamedPipeServer.Close();
                }
            }


            // The result is always true, as with Start.
            return true;
        }

        /// <summary>
        /// This method is called by ServiceManager whenever a session is changed.
        /// </summary>
        /// <param name="sessionId">Id of the session which was changed.</param>
        /// <param name="reason">Reason for session change.</param>
        public void OnSessionChange(int sessionId, SessionChangeReason reason)
        {
        }

        #region IDisposable

        /// <summary>
        /// Dispose pattern implementation for unmanaged objects and for finalizing object if the user has not disposed it.
        /// </summary>
        /// <param name="disposing">True if the user initiates this method, else called implicitly</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (!disposed)
            {
                // Managed pipe servers are disposed only on an explicit Dispose. The finalizer
                // path must not touch other managed objects. The WCF service host is not disposed
                // here.
                if (disposing)
                {
                    if (this.adminNamedPipeServer != null)
                    {
                        this.adminNamedPipeServer.Dispose();
                    }

                    if (this.externalCommunicationNamedPipeServer != null)
                    {
                        this.externalCommunicationNamedPipeServer.Dispose();
                    }

                    if (this.communicationPipeServer != null)
                    {
                        this.communicationPipeServer.Dispose();
                    }

                    if (this.acpNamedPipeServer != null)
                    {
                        this.acpNamedPipeServer.Dispose();
                    }
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Destructor. Cleans up the unmanaged resources.
        /// </summary>
        ~ConnectionManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Convenience method to call Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Once disposed explicitly, the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region privates methods
        
        /// <summary>
        /// Method to create the Communicator request reponse pipe
        /// </summary>
        /// <param name="messageBroker">Anonomys communicator library with IMessageBroker interface</param>
        /// <param name="sessionManager">Anonomys communicator library, ISessionManager interface</param>
        private void CreateCommunicatorNamedPipeServers(IMessageBroker messageBroker, ISessionManager sessionManager)
        {
            // A single adapter serves the admin, external and internal pipes. Its 15 second value
            // is passed to every request it handles.
            CommunicatorRequestResponseAdapter = new CommunicatorRequestResponseAdapter(messageBroker, sessionManager, TimeSpan.FromSeconds(15));

            // The admin pipe checks callers with the WCF auth service and the token extractor. The
            // last two flags are true and false here, the reverse of the external pipe.
            var adminNamedPipeListenerFactory = new RequestResponseNamedPipeListenerFactory(
                "Dalrotia.CommunicatorAdminPipe",
                wcfAuthService,
                this.namedPipeAuthTokenExtractor,
                this.CommunicatorRequestResponseAdapter.HandleRequest,
                true,
                false);
            
            adminNamedPipeServer = new NamedPipeServer(adminNamedPipeListenerFactory);

            // The external pipe has no auth service and no token extractor, and routes to
            // HandleUnsafeRequest, not HandleRequest.
            var externalCommunicationNamedPipeListenerFactory = new RequestResponseNamedPipeListenerFactory(
                "Dalrotia.ExternalCommunicationTaskPipe",
                null,
                null,
                CommunicatorRequestResponseAdapter.HandleUnsafeRequest,
                false,
                true);

            // Only this server is given an explicit 1000 ms TimeSpan. The others use
            // NamedPipeServer's default.
            externalCommunicationNamedPipeServer = new NamedPipeServer(externalCommunicationNamedPipeListenerFactory, TimeSpan.FromMilliseconds(1000));

            // The internal launcher pipe uses Authenticode-based authorization and the default
            // flag values of the factory.
            var internalCommunicationNamedPipeListenerFactory = new RequestResponseNamedPipeListenerFactory(
                "Dalrotia.Launcher.CommunicatorPipe",
                this.authenticodeBasedAuthService,
                this.namedPipeAuthTokenExtractor,
                CommunicatorRequestResponseAdapter.HandleRequest);

            communicationPipeServer = new NamedPipeServer(internalCommunicationNamedPipeListenerFactory);

            // The ACP pipe uses a different factory. It routes into the ACP message broker and
            // endpoint repository, not the request/response adapter, and it is checked by the
            // combined authorization service.
            var acpNamedPipeServerListenerFactory = new NamedPipeListenerFactory(
                "Dalrotia.Launcher.AcpNamedPipe",
                this.acpNamedPipeAuthenticationService,
                this.namedPipeAuthTokenExtractor,
                acpMessageBroker,
                acpEndpointRepository,
                false,
                true);

            acpNamedPipeServer = new NamedPipeServer(acpNamedPipeServerListenerFactory);
        }

        #endregion

        /// <summary>
        /// The object to dispose unmanaged belongings of the object.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The logger singleton.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// The WCF service host exposing the communicator service over a named pipe.
        /// </summary>
        private ServiceHost connectionStateServiceHost;

        /// <summary>
        /// The Named Pipe server listening to admin requests.
        /// </summary>
        private NamedPipeServer adminNamedPipeServer;

        /// <summary>
        /// The Named Pipe server listening to unsafe external requests.
        /// </summary>
        private NamedPipeServer externalCommunicationNamedPipeServer;

        /// <summary>
        /// The Named Pipe server listening to internal requests authenticated via Authenticode.
        /// </summary>
        private NamedPipeServer communicationPipeServer;

        /// <summary>
        /// List of the Named Pipes to communicate with another processes.
        /// </summary>
        private NamedPipeServer acpNamedPipeServer;

        /// <summary>
        /// The object used to lock the critical sections in Start/Stop
        /// </summary>
        private readonly object startStopLock = new object();
    }
}
