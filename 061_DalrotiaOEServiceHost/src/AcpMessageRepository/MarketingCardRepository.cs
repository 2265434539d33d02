/*
 * Serves reads of the "launcher" "/marketing-cards" resource by turning a service id into
 * marketing card data. It checks connectivity, looks up the service for the active session's user,
 * takes the service's default acronym and fetches the backend app for that acronym. Each failing
 * step throws ResourceReadException with its own error text. The status is ServiceUnavailable when
 * offline and NotFound for every lookup failure. The constructor registers the repository after
 * storing all dependencies.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;

using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.RemoteResources;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof (IResourceRepository<MarketingCardData>))]
    public class MarketingCardRepository : BaseResourceRepository<MarketingCardData>
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IServiceModelListStorage serviceModelListStorage;
        private readonly ISessionManager sessionManager;
        private readonly IRemoteResource<App> backendAppRepository;
        private readonly IInternetConnectionMonitor internetConnectionMonitor;

        [ImportingConstructor]
        public MarketingCardRepository(IGlobalResourceProvider globalResourceProvider,
            IServiceModelListStorage serviceModelListStorage,
            ISessionManager sessionManager,
            IRemoteResource<App> backendAppRepository,
            IInternetConnectionMonitor internetConnectionMonitor)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.serviceModelListStorage = serviceModelListStorage;
            this.sessionManager = sessionManager;
            this.backendAppRepository = backendAppRepository;
            this.internetConnectionMonitor = internetConnectionMonitor;
            RegisterResourceRepository();
        }

        public override Resource<MarketingCardData> Read(string id)
        {
            // Only the last known status is read; no fresh connectivity check happens, and any
            // status other than Online fails.
            if (internetConnectionMonitor.LastKnownStatus != InternetConnectionStatus.Online)
            {
                throw new ResourceReadException(HttpStatusCode.ServiceUnavailable,
                    new Error[]
                    {
                        new Error()
                        {
                            Title = "No internet connection",
                            Detail = "Internet connection is not available. Marketing card can not be shown"
                        }
                    });
            }
            // A missing service and an invalid session both come back as null and produce the same
            // "Service not found" error.
            ServiceModel serviceModel = GetServiceModel(id);
            if (serviceModel == null)
            {
                throw new ResourceReadException(HttpStatusCode.NotFound,
                    new Error[]
                    {
                        new Error()
                        {
                            Title = "Service not found",
                            Detail = "Could not find the requested service: " + id
                        }
                    });
            }

            // A null or empty default acronym is treated as not found, because the app lookup
            // below needs it.
            string acronym = serviceModel.DefaultAcronym;
            if(string.IsNullOrEmpty(acronym))
            {
                throw new ResourceReadException(HttpStatusCode.NotFound,
                    new Error[]
                    {
                        new Error()
                        {
                            Title = "Acronym not found",
                            Detail = "Could not find the default acronym for service: " + id
                        }
                    });
            }

            // The app is looked up by acronym, not by the service id. The id is used only in error
            // text and as the returned resource id.
            Resource<App> response = backendAppRepository.Get(acronym);
            // The reply, its attributes and their Resource must all be present; any of these being
            // null gives NotFound.
            if (response?.Attributes?.Resource == null)
            {
                throw new ResourceReadException(HttpStatusCode.NotFound,
                    new Error[]
                    {
                        new Error()
                        {
                            Title = "Unknown acronym",
                            Detail = "Acronym is unknown or the received data has no resource data: " + id
                        }
                    });
            }
            // The returned resource id is the requested service id, not the acronym.
            return new Resource<MarketingCardData>
            {
                Type = typeof(MarketingCardData).GetAcpTypeName(),
                Id = id,
                Attributes = new MarketingCardData(response.Attributes.Resource)
            };
        }

        private ServiceModel GetServiceModel(string serviceIdentifier)
        {
            // The active session is fetched twice: validity is checked on the first result and the
            // user sid is read from the second.
            if (!sessionManager.GetActiveSession().IsValid)
            {
                return null;
            }

            return serviceModelListStorage.GetServiceModel(sessionManager.GetActiveSession().UserSid, serviceIdentifier);
        }

        private void RegisterResourceRepository()
        {
            // Registration happens once, from the constructor, at the fixed launcher path.
            globalResourceProvider.RegisterResourceRepository<MarketingCardData>(this,
                new ResourceLocation() { Host = "launcher", Path = "/marketing-cards" });
        }
    }
}
