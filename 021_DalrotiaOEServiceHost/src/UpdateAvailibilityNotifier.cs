/*
 * Turns incoming NOTIF.UPDATE messages into an UpdateAvailable event that carries the download
 * URI. The constructor registers the message descriptor and subscribes this object to the
 * communicator. HandleMessage then routes the command to OnNotifUpdate. OnNotifUpdate deserializes
 * the message, reads the "downloadLink" parameter and raises the event. UpdateManager subscribes
 * to that event and starts the download from the URI.
 */
using System;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    public class UpdateAvailibilityNotifier : IMessageHandler, IUpdateAvailibilityNotifier
    {
        private readonly ICommunicator communicator;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public UpdateAvailibilityNotifier(ICommunicator communicator)
        {
            this.communicator = communicator;

            // The descriptor is registered before the handler, so it is in place whenever
            // OnNotifUpdate deserializes a NOTIF.UPDATE payload.
            MessageSerializer.RegisterMessage(NotifMessages.NotifUpdateDescriptor);

            this.communicator.RegisterMessageHandler(this, "NOTIF.UPDATE");

        }

        public event System.EventHandler<Dalrotia.OE.WinCore.Interface.EventArgs<System.Uri>> UpdateAvailable;

        public void HandleMessage(string command, string message, MessageAcl messageAcl)
        {
            switch (command)
            {
                case "NOTIF.UPDATE":
                    OnNotifUpdate(command, message);
                    break;
            }
        }

        private void OnNotifUpdate(string command, string message)
        {
            // The "as" cast yields null when the serializer returns any other message type, and
            // the branch below then logs and drops the message.
            var notifUpdateMessage = MessageSerializer.DeSerializeMessage(command, message) as Message<NotifUpdateCommand>;

            if (notifUpdateMessage == null)
            {
                logger.Value.Error(
                    "The message is not of the expected type Message<NotifUpdateCommand>. command: '{0}', message: '{1}'",
                    command, message);
                return;
            }

            // A link that is not an absolute URI makes the Uri constructor throw
            // UriFormatException; that is logged and no event is raised.
            try
            {
                Uri uri = ExtractUri(notifUpdateMessage);
                OnUpdateAvailable(uri);
            }
            catch (UriFormatException e)
            {
                logger.Value.Error(e, "The given Uri in the message is invalid");
            }
        }

        private Uri ExtractUri(Message<NotifUpdateCommand> notifUpdateCommand)
        {
            string downloadLink;
            // The link is read from the nested parameter dictionary under the key "downloadLink".
            notifUpdateCommand.Parameters.Parameters.TryGetValue("downloadLink", out downloadLink);
            var uri = new Uri(downloadLink);
            return uri;
        }

        private void OnUpdateAvailable(Uri uri)
        {
            UpdateAvailable.SafeInvoke(this, new Dalrotia.OE.WinCore.Interface.EventArgs<Uri>(uri));
        }
    }
}
