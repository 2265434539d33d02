/*
 * Pairs the two ABSMONITOR message names with the Message<T> payload types they carry, so a
 * MessageDescriptor can be built for the update message and the show-notification message.
 */
namespace Dalrotia.OE.BrowserExtensionConnector
{
    using Dalrotia.OE.WinCore.Interface;

    public static class AbsMonitorMessages
    {
        public const string UpdateMessage = "ABSMONITOR.UPDATE";

        public const string NotificationMessage = "ABSMONITOR.SHOWNOTIFICATION";

        /// <summary>
        /// Each read builds a new descriptor instance.
        /// </summary>
        public static MessageDescriptor UpdateMessageDescriptor
        {
            get
            {
                return new MessageDescriptor(UpdateMessage, typeof(Message<AbsMonitorUpdateMessage>));
            }
        }

        public static MessageDescriptor NotificationMessageDescriptor
        {
            get
            {
                return new MessageDescriptor(NotificationMessage, typeof(Message<AbsMonitorNotificationMessage>));
            }
        }
    }
}
