/*
 * Answers UPDATER.PENDING_UPDATE requests by denying the update when a Windows Installer
 * installation appears to be running, as reported by either of two helpers. When none is running
 * it sends no reply at all.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IUpdatePreconditionChecker))]
    public class UpdatePreconditionChecker : IMessageHandler, IUpdatePreconditionChecker
    {
        private readonly IWindowsInstallerServiceHelper windowsInstallerServiceHelper;
        private readonly IMessageBroker messageBroker;
        private readonly IMsiUtilities msiUtilities;

        [ImportingConstructor]
        public UpdatePreconditionChecker(IMessageBroker messageBroker, IWindowsInstallerServiceHelper windowsInstallerServiceHelper, IMsiUtilities msiUtilities)
        {
            this.windowsInstallerServiceHelper = windowsInstallerServiceHelper;
            this.msiUtilities = msiUtilities;
            this.messageBroker = messageBroker;
            this.messageBroker.RegisterMessageHandler(this, "UPDATER.PENDING_UPDATE");
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // Deserializes using the command the broker routed, then checks the command read from
            // the deserialized message before acting.
            var deserializedMessage = MessageSerializer.DeSerializeMessage(command, message);
            if (deserializedMessage.Command != "UPDATER.PENDING_UPDATE")
                return;

            if (IsAnotherMsiRunning())
                SendDenyUpdateMessage(deserializedMessage, session);
        }

        private bool IsAnotherMsiRunning()
        {
            // Either source reporting an installation is enough to deny; the second is not queried
            // when the first is true.
            return windowsInstallerServiceHelper.IsMsiInstallationRunning() || msiUtilities.IsAnotherMsiCurrentlyRunning();
        }

        private void SendDenyUpdateMessage(Message request, Session session)
        {
            // The response reuses the request's id so the requester can match the denial, and
            // carries a fixed reason text.
            var denyUpdateMessage = Message.CreateResponse(request.Id, "UPDATER.DENY_UPDATE", new DenyUpdatePayload { Reason = "Another Msi is currently running" });
            messageBroker.DispatchResponseAsync(denyUpdateMessage, session);
        }
    }
}
