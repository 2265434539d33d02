/*
 * Defines the message-type strings for the install service's cancel-download and show-message
 * exchanges. It also builds descriptors that bind each string to its payload type: ShowMessage
 * carries a MessageBoxMessage, and ShowMessageResult carries the MessageBoxResultMessage reply.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public static class ServiceInstallerMessages
    {
        public const string CancelDownload = "INSTALLSERVICE.CANCELDOWNLOAD";
        public const string ShowMessage = "INSTALLSERVICE.SHOWMESSAGE";
        public const string ShowMessageResult = "INSTALLSERVICE.SHOWMESSAGE.RESULT";

        /// <summary>
        /// Each descriptor getter builds a new MessageDescriptor on every call instead of caching
        /// one.
        /// </summary>
        public static MessageDescriptor CancelDownloadDescriptor
        {
            get { return new MessageDescriptor(CancelDownload, typeof (Message<CancelDownloadMessage>)); }
        }

        public static MessageDescriptor ShowMessageDescriptor
        {
            get { return new MessageDescriptor(ShowMessage, typeof (Message<MessageBoxMessage>)); }
        }

        public static MessageDescriptor ShowMessageResultDescriptor
        {
            get { return new MessageDescriptor(ShowMessageResult, typeof(Message<MessageBoxResultMessage>)); }
        }
    }
}
