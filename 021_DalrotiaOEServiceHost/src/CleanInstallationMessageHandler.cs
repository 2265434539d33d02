using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Answers the clean-installation query by broadcasting a confirmation, but only while the
    /// first-start property still reads exactly "yes"; otherwise the query goes unanswered.
    /// </summary>
    public class CleanInstallationMessageHandler : IMessageHandler
    {
        private readonly ICommunicator communicator;
        private readonly IDataStorage dataStorage;

        public CleanInstallationMessageHandler(ICommunicator communicator, IDataStorage dataStorage)
        {
            this.communicator = communicator;
            this.dataStorage = dataStorage;
            // Registration happens in the constructor, so the handler receives queries as soon as
            // it is built.
            this.communicator.RegisterMessageHandler(this, "DEV.CLEAN_INSTALLATION.QUERY", null);
        }

        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            // The property is only read here, never reset, so repeated queries keep answering
            // true.
            if (this.dataStorage.GetApplicationProperty("ServiceHostFirstStart") == "yes")
            {
                var cleanInstallationBroadcastMessage = new Message(new Message.MessageCommand("DEV.CLEAN_INSTALLATION.TRUE"));
                this.communicator.DispatchMessage(cleanInstallationBroadcastMessage.Command, MessageSerializer.SerializeMessage(cleanInstallationBroadcastMessage), null);
            }
        }
    }
}
