namespace Dalrotia.Connect.Installer.Deployment.App
{
    /// <summary>
    /// Encoded messages of the [[AppInstallerMessageType]]
    /// </summary>
    public interface IAppInstallerMessageSender
    {
        /// <summary>
        /// Sends a message of the given message type.
        /// </summary>
        void Send(AppInstallerMessageType messageType, string messageData);
    }
}
