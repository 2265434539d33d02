/*
 * Receives NOTIF.UPDATE broker messages, reports the offered download link and version to an
 * analytics tracker, and republishes the link as a Uri through the UpdateAvailable event. The
 * constructor registers the message descriptor with the serializer and this handler with the
 * broker, which is what routes the command here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IUpdateAvailibilityNotifier))]
    public class UpdateAvailibilityNotifier : IMessageHandler, IUpdateAvailibilityNotifier
    {
        private readonly IMessageBroker messageBroker;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public UpdateAvailibilityNotifier(IMessageBroker messageBroker)
        {
            this.messageBroker = messageBroker;
            MessageSerializer.RegisterMessage(Dalrotia.OE.WinCore.Interface.NotifMessages.NotifUpdateDescriptor);
            this.messageBroker.RegisterMessageHandler(this, "NOTIF.UPDATE");
        }

        public event EventHandler<EventArgs<Uri>> UpdateAvailable;

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (command == "NOTIF.UPDATE")
                OnNotifUpdate(command, message);
        }

        private void OnNotifUpdate(string command, string message)
        {
            var notifUpdateMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<NotifUpdateCommand>;
            // A body that doesn't deserialize to the expected type is logged with its raw text and
            // dropped, raising nothing.
            if (notifUpdateMessage == null)
            {
                logger.Value.Error("The message is not of the expected type Message<NotifUpdateCommand>. command: '{0}', message: '{1}'", command, message);
                return;
            }

            try
            {
                var downloadLink = notifUpdateMessage.Parameters.DownloadLink;
                var version = notifUpdateMessage.Parameters.Version;
                // Tracking runs before the Uri is parsed, so an invalid link is still reported to
                // the tracker even though no event is raised.
                TrackUpdateReceived(downloadLink, version);

                UpdateAvailable.SafeInvoke(this, new EventArgs<Uri>(new Uri(downloadLink)));
            }
            catch (UriFormatException e)
            {
                logger.Value.Error(e, "The given Uri in the message is invalid");
            }
        }

        private void TrackUpdateReceived(string downloadUri, string version)
        {
            var mixpanelEventTracker = OeMixpanelEventTracker.Instance;
            mixpanelEventTracker.TrackEventAsync(
                "Launcher Update Received",
                new Dictionary<string, object>
                {
                    { "Download URL", downloadUri},
                    { "New Version", version}
                }
            );
        }
    }
}
