/*
 * Sends a manifest check-update request for the active session, either once a day through the
 * scheduled action or on demand with a reason given by the caller. Each send records a tracking
 * event carrying that reason. The request is then dispatched asynchronously with this object as
 * the reply handler. HandleMessage reacts only to backend send errors, logging their text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof (IManifestUpdateSender))]
    public class ManifestUpdateSender : IManifestUpdateSender, IMessageHandler
    {
        private readonly ISessionManager sessionManager;
        private readonly IMessageBroker messageBroker;
        private readonly IManifestCheckUpdateMessagePayloadFactory checkUpdateMessagePayloadFactory;

        private readonly Lazy<ILogger> logger =
            new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public ManifestUpdateSender(
            ISessionManager sessionManager,
            IMessageBroker messageBroker,
            IManifestCheckUpdateMessagePayloadFactory checkUpdateMessagePayloadFactory)
        {
            this.sessionManager = sessionManager;
            this.messageBroker = messageBroker;
            this.checkUpdateMessagePayloadFactory = checkUpdateMessagePayloadFactory;
        }

        [ScheduledDailyAction]
        public void SendManifestUpdate()
        {
            // The daily path always passes false, so it never requests an empty manifest checksum.
            SendManifestUpdate(false, "Daily action (24 hours timer)");
        }

        public void SendManifestUpdate(bool sendEmptyManifestChecksum, string source)
        {
            try
            {
                Session session = sessionManager.GetActiveSession();
                // Without a valid active session, nothing is sent or tracked.
                if (!session.IsValid)
                {
                    return;
                }

                var checkUpdatePayload =
                    checkUpdateMessagePayloadFactory.CreateUpdateMessagePayload(sendEmptyManifestChecksum);
                var message =
                    Message.CreateRequest(
                        "SVC.MANIFEST.CHECK_UPDATE",
                        checkUpdatePayload);

                var eventValuesToSend = new Dictionary<string, object> {{"Reason", source}};
                OeMixpanelEventTracker.Instance.TrackEventAsync("Launcher Manifest Check Update", eventValuesToSend);

                // Passing this as the handler routes replies to HandleMessage.
                messageBroker.DispatchRequestAsync(message, session, this);
            }
            catch (Exception ex)
            {
                // Any exception is logged here and is not rethrown to the caller.
                logger.Value.Error(ex, "Sending manifest update message failed.");
            }
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            // Every other reply command is ignored.
            if (!command.Equals("BACKEND.SEND_MESSAGE.ERROR"))
            {
                return;
            }
            string msg;
            try
            {
                var sendBackendErrorMessage = JsonSerializer.DeserializeFromString<SendBackendErrorMessage>(message);
                // Uses the parsed ErrorMessage when present and the raw message text otherwise. A
                // parse failure also falls back to the raw text.
                msg = sendBackendErrorMessage?.ErrorMessage ?? message;
            }
            catch
            {
                msg = message;
            }
            logger.Value.Error("Checking for available manifest update failed: {0}", msg);
        }
    }
}
