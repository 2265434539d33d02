/*
 * Restarts the machine on a SVC.RESTART_REQUEST message: the handler registers itself with the
 * broker when constructed, then runs shutdown.exe from the system directory through the injected
 * process starter.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IRestartComputerMessageHandler))]
    public class RestartComputerMessageHandler : IMessageHandler, IRestartComputerMessageHandler
    {
        readonly IProcessStarter processStarter;

        [ImportingConstructor]
        public RestartComputerMessageHandler(IMessageBroker messageBroker, IProcessStarter processStarter)
        {
            // A null broker is tolerated, but the handler is then never registered and receives no
            // messages.
            if (messageBroker != null)
            {
                messageBroker.RegisterMessageHandler(this, "SVC.RESTART_REQUEST");
            }
            this.processStarter = processStarter;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command == "SVC.RESTART_REQUEST")
            {
                // "-r -t 0" asks for an immediate restart. The message text, session and ACL are
                // not checked.
                this.processStarter.Start(Path.Combine(Environment.SystemDirectory, "shutdown.exe"), "-r -t 0");
            }
        }
    }
}
