/*
 * Sends typed string messages to another process over a named Core Foundation message port. The
 * port is looked up once, in the constructor. If no port of that name exists, it is null and every
 * Send returns without sending.
 */
using CoreFoundation;
using Foundation;

namespace Dalrotia.Connect.Installer.Deployment
{
    public class AppInstallerMessageSender : Deployment.App.IAppInstallerMessageSender
    {
        private const double SendTimeout = 10;
        private const double ReceiveTimeout = 10;
        private readonly CFMessagePort messagePort;

        public AppInstallerMessageSender(string channel)
        {
            messagePort = CFMessagePort.CreateRemotePort(CFAllocator.Default, channel);
        }

        public void Send(App.AppInstallerMessageType messageType, string messageData)
        {
            if(messagePort == null)
            {
                return;
            }

            using (var data = NSData.FromString(messageData))
            {
                // The message type becomes the message id, both timeouts are 10 seconds, and any
                // reply data is discarded.
                messagePort.SendRequest((int)messageType, data, SendTimeout, ReceiveTimeout, (NSString)string.Empty, out _);
            }
        }
    }
}
