// The service side of the WCF pipe authentication (the client side is WcfClientAuthBehavior);
// the communicator's ConnectionManager (018) adds it to its WCF host (first commit lacks it).
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Dalrotia.Acp.Endpoints.NamedPipe;

namespace Dalrotia.OE.WinCore
{
    /// <summary>Refuses each call whose client process the auth service does not accept.</summary>
    public class WcfServiceAuthInterceptor : IDispatchMessageInspector
    {
        private readonly IWcfAuthTokenExtractor tokenExtractor;
        private readonly IWcfAuthService authService;

        public WcfServiceAuthInterceptor(IWcfAuthTokenExtractor tokenExtractor, IWcfAuthService authService)
        {
            this.tokenExtractor = tokenExtractor;
            this.authService = authService;
        }

        /// <summary>
        /// Runs for each incoming message before it is dispatched; throwing FaultException sends a
        /// fault to the client, and the operation never runs.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            var token = tokenExtractor.Extract(request, channel);
            // A missing token refuses the call without asking the auth service, and any result
            // other than Accepted also refuses it.
            if (token == null || authService.Authenticate(token, channel) != NamedPipeAuthenticationResult.Accepted)
            {
                throw new FaultException("Client process not authorized.");
            }

            // The correlation state is null because BeforeSendReply has nothing to do.
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }
    }

    /// <summary>
    /// Must be added to the host's behaviors before it opens, because ApplyDispatchBehavior runs
    /// while the host opens.
    /// </summary>
    public class WcfServiceAuthBehavior : IServiceBehavior
    {
        private readonly WcfServiceAuthInterceptor interceptor;

        public WcfServiceAuthBehavior(WcfServiceAuthInterceptor interceptor)
        {
            this.interceptor = interceptor;
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // ChannelDispatchers is a non-generic collection, hence the explicit ChannelDispatcher
            // type in the foreach.
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (var endpointDispatcher in channelDispatcher.Endpoints)
                {
                    // One interceptor instance serves every endpoint, so it handles concurrent
                    // calls.
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(interceptor);
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
