// The tray's handler of the service's notifications ("NOTIF.MESSAGE") and the balloon-tip message
// ("SHOW.BALLOON_TIP") that SystrayIcon registers and handles (the first commit lacks both).
using Dalrotia.FileDownloader;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using Message = Dalrotia.OE.WinCore.Interface.Message;

namespace Dalrotia.OE.Systray
{
    /// <summary>A notification from the service becomes an HTML notification (its template filled), shown unless Spotlight is active.</summary>
    public class NotifMessageHandler
    {
        private readonly IHtmlNotificationHandler htmlNotificationHandler;
        private readonly IHtmlNotificationParameterFactory htmlNotificationParameterFactory;
        private readonly ISpotlightDetector spotlightDetector;

        public NotifMessageHandler(IMessageBroker messageBroker, IHtmlNotificationHandler htmlNotificationHandler,
            IHtmlNotificationParameterFactory htmlNotificationParameterFactory, ISpotlightDetector spotlightDetector)
        {
            this.htmlNotificationHandler = htmlNotificationHandler;
            this.htmlNotificationParameterFactory = htmlNotificationParameterFactory;
            this.spotlightDetector = spotlightDetector;
            messageBroker.RegisterMessageHandler((message, session, acl) => Handle(message), NotifMessages.NotifMessage);
        }

        private void Handle(Message message)
        {
            var command = Message<NotifMessageCommand>.GetParameter(message);
            if (command == null || spotlightDetector.IsActive())
            {
                return;
            }

            htmlNotificationParameterFactory.CreateAsync(command, htmlNotificationHandler.ShowHtmlNotification);
        }
    }

    /// <summary>A balloon tip the service asks the tray to show.</summary>
    [System.Runtime.Serialization.DataContract]
    public class ShowBalloonTipCommand
    {
        [System.Runtime.Serialization.DataMember(Name = "text")]
        public string Text { get; set; }
    }

    public static class ShowBalloonTipMessages
    {
        public const string ShowBalloonTip = "SHOW.BALLOON_TIP";

        public static MessageDescriptor ShowBalloonTipDescriptor => new MessageDescriptor(ShowBalloonTip, typeof(Message<ShowBalloonTipCommand>));
    }
}
