/*
 * Creates banner logic objects for a given banner repository. Each one receives the OAuth
 * validator, session manager, message broker, device id provider and connection handler that the
 * factory itself gets through composition.
 */
using System.ComponentModel.Composition;

using Dalrotia.Acp;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof(IBannerLogicFactory))]
    public class BannerLogicFactory : IBannerLogicFactory
    {
        private readonly IAcpOauthValidator oauthValidator;
        private readonly ISessionManager sessionManager;
        private readonly IAcpMessageBroker messageBroker;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly IKeepConnectionOpenHandler keepConnectionOpenHandler;

        [ImportingConstructor]
        public BannerLogicFactory(IAcpOauthValidator oauthValidator, ISessionManager sessionManager, IAcpMessageBroker messageBroker, IBackendDeviceIdProvider backendDeviceIdProvider, IKeepConnectionOpenHandler keepConnectionOpenHandler)
        {
            this.oauthValidator = oauthValidator;
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.keepConnectionOpenHandler = keepConnectionOpenHandler;
        }

        public IBannerLogic GetBannerLogic(IResourceRepository<BannerInformation> bannerRepository)
        {
            // Every call builds a new BannerLogic; the repository passed in is the only per-call
            // input, while the other five dependencies are the same shared instances held by the
            // factory for every logic it creates.
            return new BannerLogic(bannerRepository, this.oauthValidator, this.sessionManager, this.messageBroker, this.backendDeviceIdProvider, this.keepConnectionOpenHandler);
        }
    }
}
