/*
 * Forwards device events raised by every imported IDeviceEventProducer to the backend as JSON API
 * device-event resources. Start subscribes to all producers and then starts them; Stop reverses
 * this. For each event it stamps the current UTC time and hardware id, asks for the backend device
 * id asynchronously, looks up the user id, and posts a resource linked to both device and user.
 * Failures along the way are logged and the event is dropped, with no retry.
 */
using IDeviceInformation = Dalrotia.OE.WinCore.Interface.IDeviceInformation;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectClient;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Extensions;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.RemoteResources;
using Dalrotia.OE.WinCore.Utility;
using DeviceEvent = Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes.DeviceEvent;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IServiceModule))]
    public class DeviceEventPublisher : IServiceModule
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IBackendDeviceIdProvider backendDeviceIdProvider;
        private readonly IDeviceInformation deviceInformation;
        private readonly IList<IDeviceEventProducer> deviceEventProducers;
        private readonly IRemoteResource<ProfileInfoData> usersRemoteResource;

        /// <summary>
        /// The logger is created on first use rather than at construction.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public DeviceEventPublisher(IAcpMessageBroker acpMessageBroker,
            [ImportMany] IEnumerable<IDeviceEventProducer> deviceEventProducers,
            IBackendDeviceIdProvider backendDeviceIdProvider,
            IDeviceInformation deviceInformation,
            IRemoteResource<ProfileInfoData> usersRemoteResource)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.backendDeviceIdProvider = backendDeviceIdProvider;
            this.deviceInformation = deviceInformation;
            // The imported sequence is copied once, so start, stop, attach and detach all walk the
            // same producers.
            this.deviceEventProducers = deviceEventProducers.ToList();
            this.usersRemoteResource = usersRemoteResource;
        }

        public string Name => "DeviceEventPublisher";

        public bool Start()
        {
            // Subscribing before starting means an event raised while a producer starts is not
            // missed.
            AttachToProducers();
            StartProducers();
            return true;
        }

        public bool Stop()
        {
            // Detaching first stops publishing of events a producer may raise while shutting down.
            DetachFromProducers();
            StopProducers();
            return true;
        }

        /// <summary>
        /// Session changes are ignored by this module.
        /// </summary>
        public void OnSessionChange(int sessionId, System.ServiceProcess.SessionChangeReason reason)
        {
        }

        private void StartProducers()
        {
            foreach (var deviceEventProducer in deviceEventProducers)
            {
                TryStartProducer(deviceEventProducer);
            }
        }

        private void TryStartProducer(IDeviceEventProducer deviceEventProducer)
        {
            // A failing producer is logged and skipped so the rest still start; StopProducers
            // applies the same per-producer guard.
            try
            {
                logger.Value.Debug("starting " + GetFullName(deviceEventProducer));
                deviceEventProducer.Start();
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "starting " + GetFullName(deviceEventProducer) + " failed.");
            }
        }

        private void StopProducers()
        {
            foreach (var deviceEventProducer in deviceEventProducers)
            {
                try
                {
                    logger.Value.Debug("stopping " + GetFullName(deviceEventProducer));
                    deviceEventProducer.Stop();
                }
                catch (Exception ex)
                {
                    logger.Value.Error(ex, "stopping " + GetFullName(deviceEventProducer) + " failed.");
                }
            }
        }

        private void DetachFromProducers()
        {
            foreach (var deviceEventProducer in deviceEventProducers)
            {
                logger.Value.Debug("detaching from " + GetFullName(deviceEventProducer));
                deviceEventProducer.DeviceEventCreated -= PublishEvent;
            }
        }

        private void AttachToProducers()
        {
            foreach (var deviceEventProducer in deviceEventProducers)
            {
                logger.Value.Debug("attaching to " + GetFullName(deviceEventProducer));
                deviceEventProducer.DeviceEventCreated += PublishEvent;
            }
        }

        private void PublishEvent(object sender, DeviceEventCreatedEventArgs e)
        {
            // The event, including its timestamp, is built before the asynchronous device id
            // lookup, so EventDate reflects when the producer raised it, not when it is sent.
            var deviceEvent = CreateDeviceEvent(e);
            
            backendDeviceIdProvider.GetDeviceIdAsync(
                deviceId =>
                {
                    PublishDeviceEvent(deviceId, deviceEvent);
                },
                error =>
                {
                    // On lookup failure the event is only logged at debug level and not published.
                    logger.Value.Debug("Failed to get device id from backend device id provider: {0}", error.Message);
                });
        }

        private void PublishDeviceEvent(string deviceId, DeviceEvent deviceEvent)
        {
            var request = CreateDeviceEventRequest(deviceId, deviceEvent);
            // A null request means no user id was found; the event is then dropped.
            if (request == null)
            {
                return;
            }
            
            logger.Value.Debug("creating device-event...");
            acpMessageBroker.DispatchRequest<DeviceEvent>(request,
                response =>
                {
                    // Only 201 Created counts as success; any other status, including 200, is just
                    // logged.
                    if (response.StatusCode == HttpStatusCode.Created)
                    {
                        logger.Value.Debug("Device event created successfully.");
                        return;
                    }
                        
                    logger.Value.Debug("Device event not created. Status code: {0}", response.StatusCode);
                });
        }
        
        /// <summary>
        /// Returns null when no user id is available; otherwise builds a resource typed by its ACP
        /// type name with 'device' and 'user' relationships, posted to /v2/device-events on the
        /// 'backend' target.
        /// </summary>
        private Request<DeviceEvent> CreateDeviceEventRequest(string deviceId, DeviceEvent deviceEvent)
        {
            var userId = GetUserId();
            if (string.IsNullOrEmpty(userId))
            {
                logger.Value.Debug("Failed to get user id from backend");
                return null;
            }

            var resource = new Resource<DeviceEvent>
            {
                Attributes = deviceEvent,
                Type = typeof(DeviceEvent).GetAcpTypeName()
            };

            resource.AddRelationship("device", new Relationship
            {
                Id = deviceId,
                Type = typeof(Device).GetAcpTypeName()
            });

            resource.AddRelationship("user", new Relationship
            {
                Id = userId,
                Type = typeof(User).GetAcpTypeName()
            });

            return Request.Create("POST", "backend", "/v2/device-events", resource);
        }

        private DeviceEvent CreateDeviceEvent(DeviceEventCreatedEventArgs deviceEventCreatedEventArgs)
        {
            // HardwareId comes from local device information and is distinct from the backend
            // device id used in the 'device' relationship.
            return new DeviceEvent
            {
                EventDate = DateTime.UtcNow.ToIso8601WithUtcTimeZone(),
                DeviceEventType = deviceEventCreatedEventArgs.EventType,
                EventParameters = deviceEventCreatedEventArgs.EventParameters,
                HardwareId = deviceInformation.DeviceId
            };
        }

        private string GetFullName(IDeviceEventProducer deviceEventProducer)
        {
            return deviceEventProducer.GetType().FullName;
        }
        
        /// <summary>
        /// Fetches all users from the remote resource on each event and takes the first one's id; a
        /// null result, null data or empty list gives null.
        /// </summary>
        private string GetUserId()
        {
            var users = usersRemoteResource.GetAll();
            return users?.Data?.FirstOrDefault()?.Id;
        }
    }
}
