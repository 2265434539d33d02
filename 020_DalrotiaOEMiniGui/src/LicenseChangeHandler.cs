/*
 * Sends license change requests for this device through the communicator and logs the failures
 * reported back. The constructor subscribes to the license change result commands when already
 * connected, hooks message reception, and repeats the subscription on every new connection so it
 * holds across reconnects. It also registers the license change message types with the serializer.
 * ChangeLicense builds a request from the device id, component code and license type, and sends it
 * with automatic authentication.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.MiniGui
{
    public class LicenseChangeHandler : ILicenseChangeHandler
    {
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private readonly IDeviceInformation deviceInformation;
        private readonly ILogger logger;

        public LicenseChangeHandler(
            ICommunicatorClientProxy communicatorClientProxy, 
            IDeviceInformation deviceInformation, 
            ILogger logger)
        {
            this.communicatorClientProxy = communicatorClientProxy;
            this.deviceInformation = deviceInformation;
            this.logger = logger;

            SubscribeForMessages();
            RegisterEvents();

            MessageSerializer.RegisterMessages(LicenseChangeMessages.MessageDescriptors);
        }

        private void RegisterEvents()
        {
            communicatorClientProxy.MessageReceived += OnMessageReceived;
            // The subscription made in the constructor does nothing while disconnected, so this
            // handler makes it once the connection comes up.
            communicatorClientProxy.ConnectedToCommunicator += (sender, args) => SubscribeForMessages();
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs<Message> e)
        {
            // Only the error command is acted on; the success command and any other message pass
            // without effect.
            if (e.Message.Command.Equals("SVC.LICENSE.CHANGE.ERROR"))
            {
                Message<LicenseChangeErrorMessage> changeLicenseErrorMessage = e.Message as Message<LicenseChangeErrorMessage>;

                // The detailed log needs the typed message and a non-empty error code. A message
                // of another type, or one with no code, falls through to the generic error below.
                if (changeLicenseErrorMessage != null && !string.IsNullOrEmpty(changeLicenseErrorMessage.Parameters.ErrorCode))
                {
                    string message = string.Format("Not able to change the license. Reason: {0}.",
                        changeLicenseErrorMessage.Parameters.ErrorCode);

                    logger.Error(message);
                    return;
                }

                logger.Error("Not able to change the license");
            }
        }

        private void SubscribeForMessages()
        {
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                communicatorClientProxy.SubscribeForMessage("SVC.LICENSE.CHANGE.ERROR");
                communicatorClientProxy.SubscribeForMessage("SVC.LICENSE.CHANGE.SUCCESS");
            }
        }

        public void ChangeLicense(string componentCode, string licenseType)
        {
            Message<LicenseChangeMessage> changeLicenseMessage = GetChangeLicenseMessage(componentCode, licenseType);
            communicatorClientProxy.SendMessageWithAutomaticAuthentication(changeLicenseMessage);
        }

        private Message<LicenseChangeMessage> GetChangeLicenseMessage(string componentCode, string licenseType)
        {
            return Message.CreateRequest<LicenseChangeMessage>(
                "SVC.LICENSE.CHANGE",
                new LicenseChangeMessage(deviceInformation.DeviceId, componentCode, licenseType));
        }
    }
}
