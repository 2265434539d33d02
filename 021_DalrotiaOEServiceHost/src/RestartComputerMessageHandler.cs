/*
 * Restarts the computer when the communicator delivers a SVC.RESTART_REQUEST message.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class RestartComputerMessageHandler : IMessageHandler
    {
        public RestartComputerMessageHandler(ICommunicator communicator)
        {
            // With a null communicator the handler is never registered, so it never receives the
            // request.
            if (communicator != null)
            {
                communicator.RegisterMessageHandler(this, "SVC.RESTART_REQUEST", null);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands",
            Justification = "This call site is trusted.")]
        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            if (command == "SVC.RESTART_REQUEST")
            {
                // Runs shutdown with -r and a zero-second timeout, so the restart starts at once.
                // The message body is not read.
                Process.Start("shutdown", "-r -t 0");
            }
        }
    }
}
