/*
 * Answers a systray request for the device-id type. The constructor registers the handler with the
 * message broker for "SYSTRAY.REQUEST_DEVICEID_TYPE", and HandleMessage routes that command to the
 * dispatcher. The dispatcher replies with a "SYSTRAY.GET_DEVICEID_TYPE" notification that carries
 * DeviceInformation.Instance.UseHardwareDeviceId.
 */
namespace Dalrotia.OE.ServiceHost
{
    using Dalrotia.OE.Communicator.Interface;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// The DeviceIdType message handler.
    /// </summary>
    public class DeviceIdTypeHandler : IMessageHandler
    {
        /// <summary>
        /// The message broker.
        /// </summary>
        private readonly IMessageBroker messageBroker;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIdTypeHandler"/> class. 
        /// </summary>
        /// <param name="messageBroker">
        /// The message broker.
        /// </param>
        public DeviceIdTypeHandler(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
            // The field is assigned before registering, so a call that arrives during registration
            // already finds messageBroker set.
            this.messageBroker.RegisterMessageHandler(this, "SYSTRAY.REQUEST_DEVICEID_TYPE", null);
        }

        /// <summary>The handle message.</summary>
        /// <param name="command">The command.</param>
        /// <param name="message">The message.</param>
        /// <param name="messageAcl">The message acl.</param>
        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // Any other command is ignored and gets no reply.
            switch (command)
            {
                case "SYSTRAY.REQUEST_DEVICEID_TYPE":
                    this.DispatchGetDeviceIDTypeMessage(session);
                    break;
            }
        }

        /// <summary>
        /// Dispatches the DeviceIDType message
        /// </summary>
        private void DispatchGetDeviceIDTypeMessage(Session session)
        {
            if (this.messageBroker == null)
            {
                return;
            }

            // The flag is read at dispatch time, so each reply carries the value current at that
            // moment.
            var deviceIDTypeMessage = new DeviceIDTypeMessage(DeviceInformation.Instance.UseHardwareDeviceId);
            var message = new Message<DeviceIDTypeMessage>(new Message.MessageCommand("SYSTRAY.GET_DEVICEID_TYPE"), deviceIDTypeMessage);
            // The reply goes to the same session that sent the request.
            messageBroker.DispatchNotificationAsync(message, session);
        }
    }
}
