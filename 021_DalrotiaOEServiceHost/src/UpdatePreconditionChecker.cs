/*
 * Answers pending-update announcements, and denies the update while the Windows Installer service
 * reports a running MSI installation. It registers for UPDATER.PENDING_UPDATE in its constructor.
 * It replies with UPDATER.DENY_UPDATE only when the update is not possible, so silence counts as
 * consent: UpdateManager goes ahead after a wait window passes with no denial.
 */
using System;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class UpdatePreconditionChecker : IMessageHandler
    {
        private readonly IWindowsInstallerServiceHelper windowsInstallerServiceHelper;
        private readonly ICommunicator communicator;

        public UpdatePreconditionChecker(ICommunicator communicator, IWindowsInstallerServiceHelper windowsInstallerServiceHelper)
        {
            this.windowsInstallerServiceHelper = windowsInstallerServiceHelper;
            this.communicator = communicator;

            this.communicator.RegisterMessageHandler(this, "UPDATER.PENDING_UPDATE");
        }

        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            if (command.Equals("UPDATER.PENDING_UPDATE"))
            {
                // No approval message exists; when the update is possible, the handler simply
                // returns.
                if (!IsUpdatePossible())
                {
                    SendDenyUpdateMessage();
                }
            }
        }

        private bool IsUpdatePossible()
        {
            // A running MSI installation is the only condition checked.
            return !windowsInstallerServiceHelper.IsMsiInstallationRunning();
        }

        private void SendDenyUpdateMessage()
        {
            var messageCommand = new WinCore.Interface.Message.MessageCommand("UPDATER.DENY_UPDATE");
            communicator.DispatchMessage("UPDATER.DENY_UPDATE", WinCore.MessageSerializer.SerializeMessage(new WinCore.Interface.Message(messageCommand)));
        }
    }
}
