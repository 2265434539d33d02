using System;

namespace Dalrotia.OE.Communicator.Interface
{
    /// <summary>
    /// Error codes reported when delivery fails after the send call has already been made.
    /// </summary>
    public static class AcpSendMessageErrorCodes
    {
        /// <summary>
        /// Used to report such errors that are generated after send call.
        /// E.g. exceptions that are fired after SUTC.SendMessage(...)
        /// </summary>
        public const String UnableToDeliverMessage = "UnableToDeliverMessage";
    }
}
