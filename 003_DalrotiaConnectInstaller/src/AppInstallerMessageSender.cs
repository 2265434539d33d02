/*
 * Sends typed string messages to a named Core Foundation message port, waiting up to ten seconds
 * to send and ten to receive; the reply data is discarded.
 */
using CoreFoundation;
using Foundation;

namespace Dalrotia.Connect.Installer
{
    public class AppInstallerMessageSender : IAppInstallerMessageSender
    {
        private const double SendTimeout = 10;
        private const double ReceiveTimeout = 10;

        private readonly CFMessagePort messagePort;

        public AppInstallerMessageSender(string channel)
        {
            // CreateRemotePort yields null when no port has this name.
            messagePort = CFMessagePort.CreateRemotePort(CFAllocator.Default, channel);
        }

        public void Send(AppInstallerMessageType messageType, string messageData)
        {
            // With no port, every message is dropped without error.
            if (messagePort == null) return;

            using (var sendData = NSData.FromString(messageData))
            {
                NSData receivedData;
                // The message type's integer value is used as the port message ID.
                messagePort.SendRequest((int) messageType, sendData, SendTimeout, ReceiveTimeout, (NSString) string.Empty, out receivedData);
            }
        }
    }
}
