/*
 * Answers a clean-installation query. The constructor registers the handler with the broker for
 * the query command, and each query reads a stored application property. Only when that property
 * equals "yes" is a notification sent back to the asking session.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class CleanInstallationMessageHandler : IMessageHandler
    {
        private readonly IMessageBroker messageBroker;
        private readonly IDataStorage dataStorage;

        public CleanInstallationMessageHandler(IMessageBroker messageBroker, IDataStorage dataStorage)
        {
            this.messageBroker = messageBroker;
            this.dataStorage = dataStorage;
            this.messageBroker.RegisterMessageHandler(this, "DEV.CLEAN_INSTALLATION.QUERY", null);
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // The comparison is exact and case-sensitive, so any other value, including null,
            // produces no reply at all.
            if (this.dataStorage.GetApplicationProperty("ServiceHostFirstStart") == "yes")
            {
                var cleanInstallationBroadcastMessage = Message.CreateNotification("DEV.CLEAN_INSTALLATION.TRUE");
                this.messageBroker.DispatchNotificationAsync(cleanInstallationBroadcastMessage, session);
            }
        }
    }
}
