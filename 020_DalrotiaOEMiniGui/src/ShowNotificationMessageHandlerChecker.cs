/*
 * Remembers whether the latest deploy status message from the communicator was an error, and
 * reports that as whether notifications should be shown. It subscribes to the ERROR and SUCCESS
 * commands at construction if already connected, and otherwise when ConnectedToCommunicator fires.
 * The flag stays false until an ERROR message arrives.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{
    public class ShowNotificationMessageHandlerChecker : IShowNotificationMessageHandlerChecker
    {
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private bool deployStatusErrorReceived;

        public ShowNotificationMessageHandlerChecker(ICommunicatorClientProxy communicatorClientProxy)
        {
            this.communicatorClientProxy = communicatorClientProxy;
            if (this.communicatorClientProxy.IsConnectedToCommunicator)
            {
                SubscribeForMessages();
            }
            else
            {
                this.communicatorClientProxy.ConnectedToCommunicator += (sender, args) =>
                {
                    SubscribeForMessages();
                };
            }
        }

        private void SubscribeForMessages()
        {
            this.communicatorClientProxy.SubscribeForMessage("SVC.DEPLOY_STATUS.ERROR");
            this.communicatorClientProxy.SubscribeForMessage("SVC.DEPLOY_STATUS.SUCCESS");

            this.communicatorClientProxy.MessageReceived += CommunicatorClientProxyMessageReceived;
        }

        private void CommunicatorClientProxyMessageReceived(object sender, MessageReceivedEventArgs<Message> e)
        {
            // ERROR sets the flag and SUCCESS clears it. Any other command leaves the flag as it
            // was.
            if (e.Message.Command == "SVC.DEPLOY_STATUS.ERROR")
            {
                deployStatusErrorReceived = true;
            }
            else if (e.Message.Command == "SVC.DEPLOY_STATUS.SUCCESS")
            {
                deployStatusErrorReceived = false;
            }
        }

        public bool ShouldNotificationBeShown()
        {
            // Returns true only after an ERROR that has not been followed by a SUCCESS.
            return this.deployStatusErrorReceived;
        }
    }
}
