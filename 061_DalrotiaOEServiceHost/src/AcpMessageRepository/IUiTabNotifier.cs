/*
 * Declares the contract for pushing a user's UI tabs on demand.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IUiTabNotifier
    {
        void SendTabs(string userSid);
    }
}
