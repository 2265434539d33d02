/*
 * Event data for one message from the installer channel: its type and its payload text, both fixed
 * at construction.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class AppInstallerMessageReceivedEventArgs : EventArgs
    {
        public AppInstallerMessageReceivedEventArgs(AppInstallerMessageType messageType, string messageData)
        {
            MessageData = messageData;
            MessageType = messageType;
        }

        public AppInstallerMessageType MessageType { get; }

        public string MessageData { get; }
    }
}
