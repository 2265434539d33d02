/*
 * Turns AV status replies from the message broker into AvStatusUpdateReceived events. The
 * constructor registers a handler for the success message. RequestAvStatus sends the status
 * request without waiting for a reply, and that reply later arrives through the registered
 * handler, which raises the event for subscribers such as the context menu provider.
 */
using System;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray
{
    public class AvStatusDataProvider : IAvStatusDataProvider
    {
        public event EventHandler<EventArgs<AvStatusData>> AvStatusUpdateReceived;

        private readonly IMessageBroker messageBroker;

        public AvStatusDataProvider(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
            RegisterAvStatusMessageHandler();
        }

        public void RequestAvStatus()
        {
            var requestAvStatusMessage = Message.CreateRequest("AV.SERVICE.GETSTATUS.GET");
            messageBroker.DispatchRequestAsync(requestAvStatusMessage);
        }

        private void RegisterAvStatusMessageHandler()
        {
            messageBroker.RegisterMessageHandler((message, session, acl) => HandleAvStatusMessage(message), "AV.SERVICE.GETSTATUS.SUCCESS");
        }

        private void HandleAvStatusMessage(Message message)
        {
            // A success-topic message that does not carry AvStatusData parameters is dropped, and
            // no event is raised for it.
            var typedMessage = message as Message<AvStatusData>;
            if (typedMessage == null)
            {
                return;
            }
            AvStatusUpdateReceived.SafeInvoke(this, new EventArgs<AvStatusData>(typedMessage.Parameters));
        }
    }
}
