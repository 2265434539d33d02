/*
 * Base for pipe-backed client services. Before connecting, it resolves IConnectionService from the
 * injected container and asks it to create the host-side service. The request carries the
 * subclass's registration type, its registration name and this process's id. It then keeps the
 * returned pipe name and access token for the connection, and the finalizer disconnects when the
 * object is collected.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Microsoft.Practices.Unity;
using System.Diagnostics;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    public abstract class ClientPipeServiceBase : ClientPipeService
    {
        private readonly string _serviceRegistrationName;

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Null unless a subclass overrides it; each subclass shown here returns its own service
        /// interface.
        /// </summary>
        public virtual System.Type ServiceRegistrationType
        {
            get { return null; }
        }

        public virtual string ServiceRegistrationName
        {
            get { return _serviceRegistrationName; }
        }

        private ServiceCreateRequest GetServiceCreateRequest()
        {
            return new ServiceCreateRequest(ServiceRegistrationType, ServiceRegistrationName, Process.GetCurrentProcess().Id);
        }

        /// <summary>
        /// Container must be injected before this runs, because the connection service is resolved
        /// from it on each call.
        /// </summary>
        protected override void GetNewConnectionPipeName()
        {
            var connectionService = Container.Resolve<IConnectionService>();
            Log.Verbose(LogModule.ProdPage, "UpdatePipeName");
            var serviceCreateResponse = connectionService.CreateService(GetServiceCreateRequest());
            PipeName = serviceCreateResponse.PipeName;
            AccessToken = serviceCreateResponse.Token;
            // A missing pipe name is logged and replaced by an empty string, so PipeName is not
            // left null once this method completes.
            if (PipeName == null)
            {
                Log.Error(LogModule.ProdPage, "UpdatePipeName: no pipe name " + GetType().FullName);
                PipeName = "";
            }
            Log.Verbose(LogModule.ProdPage, string.Format("UpdatePipeName: Pipe: {0}", PipeName));
        }

        /// <summary>
        /// Leaves the registration name empty; subclasses that need a name use the other
        /// constructor.
        /// </summary>
        public ClientPipeServiceBase()
        {
            _serviceRegistrationName = "";
        }

        public ClientPipeServiceBase(string serviceRegistrationName)
        {
            _serviceRegistrationName = serviceRegistrationName;
        }

        ~ClientPipeServiceBase()
        {
            Log.Spam(LogModule.PrivacyGUI, string.Format("~ClientPipeServiceBase: Pipe: {0}", PipeName));
            Disconnect();
        }
    }
}
