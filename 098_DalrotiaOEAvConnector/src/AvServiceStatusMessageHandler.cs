/*
 * Publishes the antivirus status over the messaging layer in two ways: as a notification to the
 * active session whenever the connector raises DeviceStatusChanged, and as a response to
 * AV.SERVICE.GETSTATUS.GET requests sent by a session. Both paths send the connector's cloned
 * snapshot under the same success command, so receivers handle push and pull alike.
 */
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using System;

namespace Dalrotia.OE.AvConnector
{
    public class AvServiceStatusMessageHandler
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);
        private readonly IMessageBroker messageBroker;
        private readonly IAvConnector avConnector;
        private readonly ISessionManager sessionManager;

        public AvServiceStatusMessageHandler(IMessageBroker messageBroker, IAvConnector avConnector, ISessionManager sessionManager)
        {
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            this.avConnector = avConnector;

            // Subscribed in the constructor, so notifications start as soon as the handler exists.
            this.avConnector.DeviceStatusChanged += OnDeviceStatusChanged;

            RegisterMessages();
        }

        private void OnDeviceStatusChanged(object sender, EventArgs eventArgs)
        {
            DispatchAvServiceStatusMessage(null, avConnector.AvServiceStatusData, sessionManager.GetActiveSession());
        }

        private void RegisterMessages()
        {
            // Registers the connector's message descriptors first and then the handler for the GET
            // command.
            MessageSerializer.RegisterMessages(AvConnectorMessages.MessageDescriptors);
            messageBroker.RegisterMessageHandler(HandleGetStatus, "AV.SERVICE.GETSTATUS.GET", null);
        }

        private void HandleGetStatus(Message message, Session session, MessageAcl messageAcl)
        {
            // Re-checks the command before answering and ignores anything else routed here.
            if (message.Command != "AV.SERVICE.GETSTATUS.GET")
            {
                return;
            }

            DispatchAvServiceStatusMessage(message.Id, avConnector.AvServiceStatusData, session);
        }

        private void DispatchAvServiceStatusMessage(string messageId, ServiceStatus<AvStatusData> serviceStatusData, Session session)
        {
            logger.Value.Debug("Dispatching new av service status...");

            // With no status known yet, the payload is null. A message id selects a response to
            // the requester; without one, a notification goes to the given session.
            var data = serviceStatusData?.Status;
            if (messageId != null)
            {
                var responseMessage = Message.CreateResponse(messageId, "AV.SERVICE.GETSTATUS.SUCCESS", data);
                messageBroker.DispatchResponseAsync(responseMessage, session);
            }
            else
            {
                var notificationMessage = Message.CreateNotification("AV.SERVICE.GETSTATUS.SUCCESS", data);
                messageBroker.DispatchNotificationAsync(notificationMessage, session);

            }
        }
    }
}
