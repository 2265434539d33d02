/*
 * Contract for sending a typed message with string data.
 */
namespace Dalrotia.Connect.Installer
{
    public interface IAppInstallerMessageSender
    {
        void Send(AppInstallerMessageType messageType, string messageData);
    }
}
