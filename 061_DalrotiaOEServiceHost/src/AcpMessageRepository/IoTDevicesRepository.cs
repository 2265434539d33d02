/*
 * Exposes the launcher's "/iot-devices" collection by combining the router found on the local
 * network, from the router info provider, with the IoT device list stored on the backend under
 * /v2/iot-devices. Reads and creates both fetch the local router and the backend list, match them
 * by MAC address, and copy the live connection state, URL and name onto the backend entry. When
 * the local router is matched or registered, its URL is sent to the launcher's "/safe-links" path
 * as a notification. Creating an entry also looks up the current user through /v2/me so the device
 * can be linked to that user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    [Export(typeof (IResourceRepository<IoTDeviceData>))]
    public class IoTDevicesRepository : BaseResourceRepository<IoTDeviceData>
    {
        private const string IoTDevicesResourcePath = "/iot-devices";
        private const string SafeLinksResourcePath = "/safe-links";

        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IAcpMessageBroker messageBroker;
        /// <summary>
        /// The logger is resolved on first use, not at construction.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IRouterInfoProvider routerInfoProvider;
        private readonly ISynchronizedAcpRequester synchronizedAcpRequester;

        [ImportingConstructor]
        public IoTDevicesRepository(IGlobalResourceProvider globalResourceProvider, IAcpMessageBroker messageBroker,
            IRouterInfoProvider routerInfoProvider,
            ISynchronizedAcpRequester synchronizedAcpRequester)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.messageBroker = messageBroker;
            this.routerInfoProvider = routerInfoProvider;
            this.synchronizedAcpRequester = synchronizedAcpRequester;
            RegisterResource();

            // The warm-up runs on a thread-pool thread, so construction returns without waiting
            // for it.
            ThreadPool.QueueUserWorkItem(_ => { this.routerInfoProvider.WarmUp(); });
        }

        public override List<Resource<IoTDeviceData>> ReadAll(string filter)
        {
            var currentRouter = GetCurrentRouter();

            var backendRouters = GetBackendRouters();
            // With no local router, or one without a MAC address, the lookup returns null and the
            // backend list is returned without updates or notifications.
            var backendRouter = FindRouterByMacAddress(backendRouters, currentRouter?.Attributes.MacAddress);
            if (backendRouter != null)
            {
                UpdateBackendRouterInfo(backendRouter, currentRouter);
                NotifySafeLinks(currentRouter);
            }
            // UpdateBackendRouterInfo changed the matched entry in place, so this filter sees the
            // local connection state; backend entries with no local match keep their stored
            // values.
            return backendRouters
                .Where(IsConnectedOrIdentified)
                .ToList();
        }

        public override Resource<IoTDeviceData> Create(Resource<IoTDeviceData> resource)
        {
            var currentRouter = GetCurrentRouter();
            if (currentRouter == null)
            {
                // Without a detectable local router there is nothing to register, so the create
                // answers 404.
                throw new ResourceCreateException(HttpStatusCode.NotFound);
            }
            var backendRouters = GetBackendRouters();

            var backendRouter = FindRouterByMacAddress(backendRouters, currentRouter.Attributes.MacAddress);
            if (backendRouter != null)
            {
                UpdateBackendRouterInfo(backendRouter, currentRouter);
                NotifySafeLinks(currentRouter);
                // A router that is already registered is returned as it is, and no second entry is
                // posted.
                return backendRouter;
            }

            var relationship = CreateRelationship();
            if (relationship == null)
            {
                // When /v2/me returns no user, the local router is still announced and returned,
                // but nothing is stored on the backend and the returned resource has no Id set.
                NotifySafeLinks(currentRouter);
                return currentRouter;
            }
            var request = Request.Create<IoTDeviceData>("POST", "backend", "/v2/iot-devices",
                new Resource<IoTDeviceData>
                {
                    Attributes = currentRouter.Attributes,
                    Type = typeof (IoTDeviceData).GetAcpTypeName()
                });

            // Links the new backend entry to the current user's resource through the "user"
            // relationship.
            request.PayloadData.AddRelationship("user", relationship);

            var response = synchronizedAcpRequester.Request<IoTDeviceData>((Request)request);

            if (response?.Attributes == null)
            {
                logger.Value.Error("Failed to post router to the backend.");
                throw new ResourceCreateException(HttpStatusCode.InternalServerError);
            }

            UpdateBackendRouterInfo(response, currentRouter);
            NotifySafeLinks(currentRouter);
            // The newly posted router is reported as connected, overriding the IsConnected value
            // just copied from the local router.
            response.Attributes.IsConnected = true;

            return response;
        }

        /// <summary>
        /// Only connection state, URL and name are copied; the backend's Id, MAC address and other
        /// attributes stay as returned. Both resources need non-null Attributes.
        /// </summary>
        private void UpdateBackendRouterInfo(Resource<IoTDeviceData> backendRouter,
            Resource<IoTDeviceData> currentRouter)
        {
            backendRouter.Attributes.IsConnected = currentRouter.Attributes.IsConnected;
            backendRouter.Attributes.Url = currentRouter.Attributes.Url;
            backendRouter.Attributes.Name = currentRouter.Attributes.Name;
        }

        public override void Delete(string id)
        {
            // The id is appended to the backend path, so id 42 gives /v2/iot-devices/42; the
            // response is not examined.
            var request = Request.Create("DELETE", "backend",
                string.Format("{0}/{1}", "/v2/iot-devices", id));
            synchronizedAcpRequester.Request<IoTDeviceData>(request);
        }

        private Relationship CreateRelationship()
        {
            var userResource = GetMe();
            if (userResource == null)
            {
                return null;
            }
            return new Relationship
            {
                Id = userResource.Id,
                Type = typeof (UserInfo).GetAcpTypeName()
            };
        }

        private Resource<IoTDeviceData> GetCurrentRouter()
        {
            var router = routerInfoProvider.RequestRouterInfo();
            // A router with a null or empty MAC address counts as absent, because the MAC address
            // is the only key used to match it against backend entries.
            if (string.IsNullOrEmpty(router?.MacAddress))
            {
                return null;
            }
            return CreateResource(router);
        }

        private Resource<UserInfo> GetMe()
        {
            var request = Request.Create("GET", "backend", "/v2/me");
            return synchronizedAcpRequester.Request<UserInfo>(request);
        }

        private Resource<IoTDeviceData> FindRouterByMacAddress(List<Resource<IoTDeviceData>> backendRouters,
            string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress))
            {
                return null;
            }
            return backendRouters.FirstOrDefault(
                r => r.Attributes.MacAddress.Equals(macAddress, StringComparison.InvariantCultureIgnoreCase));
        }

        private List<Resource<IoTDeviceData>> GetBackendRouters()
        {
            var request = Request.Create("GET", "backend", "/v2/iot-devices");
            var response = synchronizedAcpRequester.RequestCollection<IoTDeviceData>(request);
            // Any missing level of the response yields an empty list, so callers can enumerate the
            // result without null checks.
            if (response?.Payload?.Data == null)
            {
                return new List<Resource<IoTDeviceData>>();
            }
            return response.Payload.Data.ToList();
        }

        private void SendNotificationForNewSafeLink(string url)
        {
            messageBroker.DispatchNotification(CreateNewSafeLinkNotification(url));
        }

        private Notification CreateNewSafeLinkNotification(string uri)
        {
            return Notification.Create("POST", SafeLinksResourcePath, "launcher",
                new SingleResourceDocument<SafeLinksData>
                {
                    Data = new Resource<SafeLinksData>
                    {
                        Type = typeof (SafeLinksData).GetAcpTypeName(),
                        Attributes = new SafeLinksData
                        {
                            Uri = uri
                        }
                    }
                });
        }

        private void NotifySafeLinks(Resource<IoTDeviceData> router)
        {
            // No notification is sent for a router without a URL.
            if (!string.IsNullOrEmpty(router.Attributes.Url))
            {
                SendNotificationForNewSafeLink(router.Attributes.Url);
            }
        }

        private Resource<IoTDeviceData> CreateResource(IoTDeviceData router)
        {
            return new Resource<IoTDeviceData>
            {
                Attributes = router,
                Type = typeof (IoTDeviceData).GetAcpTypeName()
            };
        }

        private bool IsConnectedOrIdentified(Resource<IoTDeviceData> router)
        {
            // The && binds tighter than ||, so a device passes if it is connected, or if it has a
            // name other than "not_resolved". A disconnected device named "printer" passes; one
            // named "not_resolved", or with no name, does not.
            return router.Attributes.IsConnected ||
                   !string.IsNullOrEmpty(router.Attributes.Name) && !router.Attributes.Name.Equals("not_resolved");
        }

        private void RegisterResource()
        {
            var resourceLocation = new ResourceLocation
            {
                Host = "launcher",
                Path = IoTDevicesResourcePath
            };
            globalResourceProvider.RegisterResourceRepository(this, resourceLocation);
        }
    }
}
