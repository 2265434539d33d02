/*
 * Relays backend change notifications for devices and app instances to the launcher. The
 * constructor subscribes to "/v2/devices" and "/v2/app-instances" on the message broker. Each
 * incoming notification is translated into a launcher notification on "/devices" or
 * "/app-instances" and dispatched back through the same broker. Hidden or pending devices and
 * inactive app instances are reported as deletions. App-instance notifications are handled on a
 * thread-pool thread, while device notifications run on the caller's thread.
 */
using System.ComponentModel.Composition;
using System.Threading;

using Dalrotia.Acp;
using Dalrotia.Acp.Extensions;
using Dalrotia.Acp.Messages;
using Dalrotia.Acp.Messages.JsonApi;
using Dalrotia.Acp.Resources.ConnectServices;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
	/// <summary>
	/// Device notifier.
	/// </summary>
	[Export(typeof(IDevicesNotifier))]
	public class DevicesNotifier : IDevicesNotifier
	{
		private const string DevicesResourcePath = "/devices";
		private const string AppInstanceResourcePath = "/app-instances";
		private readonly IAcpMessageBroker messageBroker;
        private readonly IAppInstanceDataCreator appInstanceDataCreator;
		/// <summary>
		/// The logger is created on first use.
		/// </summary>
		private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
		
		[ImportingConstructor]
        public DevicesNotifier(IAcpMessageBroker messageBroker, IAppInstanceDataCreator appInstanceDataCreator)
		{
			this.messageBroker = messageBroker;
		    this.appInstanceDataCreator = appInstanceDataCreator;

            SubscribeForUserDevicesInformation();
		}

		private void SubscribeForUserDevicesInformation()
		{
			messageBroker.CreateSubscription<Device>(new ResourceLocation { Host = "backend", Path = "/v2/devices" }, OnDeviceNotification);
            messageBroker.CreateSubscription<AppInstance>(new ResourceLocation { Host = "backend", Path = "/v2/app-instances" }, OnAppInstanceNotification);
		}

		internal void OnDeviceNotification(Notification<Device> notification)
		{
            if (notification.Payload?.Data == null)
            {
                logger.Value.Warn("Not possible to update attributes. Notification does not have payload.");
                return;
            }
		    
            // Deletions are forwarded before the attribute check, since a delete needs only the
            // id. The forwarded notification carries null attributes.
            if (notification.Verb == Method.DELETE)
            {
                SendNotification<DeviceData>(notification.Payload.Data.Id, DevicesResourcePath, Method.DELETE, null);
                return;
            }
            
            if (notification.Payload.Data.Attributes == null)
			{
				logger.Value.Warn("Not possible to update attributes. Notification does not have payload attributes.");
				return;
			}
			
            // A device that became hidden or pending is sent as a DELETE. This matches the filter
            // DeviceRepository.ReadAll applies when reading devices.
            if (notification.Payload.Data.Attributes.Hidden == true && notification.Payload.Data.Attributes.Hidden != null || notification.Payload.Data.Attributes.State.Equals("pending"))
            {
                SendNotification<DeviceData>(notification.Payload.Data.Id, DevicesResourcePath, Method.DELETE, null);
            }
            else
			{
                SendNotification(notification.Payload.Data.Id, DevicesResourcePath, notification.Verb, new DeviceData(notification.Payload.Data.Attributes));
			}
		}
        
		private void OnAppInstanceNotification(Notification<AppInstance> notification)
		{
            if (notification.Payload?.Data == null)
			{
                logger.Value.Warn("Not possible to update app-instance. Notification does not have payload.");
				return;
			}

            // Work is queued to the thread pool so the broker callback returns at once. The lambda
            // captures the notification object.
            ThreadPool.QueueUserWorkItem(o => HandleAppInstanceData(notification));
		}

        internal void HandleAppInstanceData(Notification<AppInstance> notification)
        {
			Relationships relationship = notification.Payload.Data.GetRelationships("device");
			// App instances without any device relationship produce no notification.
			if (relationship?.Data == null || relationship.Data.Count == 0)
			{
				return;
			}
            string verb = GetVerb(notification);

			try
			{
				// One notification is sent per related device, each built by the creator for that
				// device id, and all share the app instance's id.
				foreach (Relationship r in relationship.Data)
				{
                    AppInstanceNotificationData data = appInstanceDataCreator.CreateNotificationData(notification, r.Id);
                    if (data != null)
					{
                        SendNotification(notification.Payload.Data.Id, AppInstanceResourcePath, verb, data);
					}
				}
			}
			catch (Acp.ResourceReadException ex)
			{
                logger.Value.Error(ex, "Not possible to get app instances");
			}
        }

        string GetVerb(Notification<AppInstance> notification)
        {
            string verb = notification.Verb;
            // An "inactive" state turns any verb into DELETE, while null attributes keep the
            // original verb.
            if (notification.Payload.Data.Attributes != null && notification.Payload.Data.Attributes.State.Equals("inactive"))
            {
                verb = Method.DELETE;
            }
            return verb;
        }

        /// <summary>
        /// The resource type name comes from T, so the explicit DeviceData type argument in the
        /// DELETE calls still sets the type when attributes are null.
        /// </summary>
        void SendNotification<T>(string id, string resourcePath, string verb, T attributes) where T : class
        {
            Notification notification = Notification.Create(verb, resourcePath, "launcher",
                new SingleResourceDocument<T>
                {
                    Data = new Resource<T>
                    {
                        Attributes = attributes,
                        Id = id,
                        Type = typeof(T).GetAcpTypeName()
                    }
                });
		    
            messageBroker.DispatchNotification(notification);
        }
	}
}
