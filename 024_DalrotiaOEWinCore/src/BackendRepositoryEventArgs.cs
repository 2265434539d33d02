/*
 * Event data carrying a single Message, set once in the constructor and read-only afterwards.
 */
namespace Dalrotia.OE.WinCore
{
    using System;
    using Acp.Messages;

    public class BackendRepositoryEventArgs : EventArgs
    {
        public BackendRepositoryEventArgs(Message message)
        {
            this.Message = message;
        }

        public Message Message { get; }
    }
}
