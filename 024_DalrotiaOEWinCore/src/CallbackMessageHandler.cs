/*
 * Adapts a delegate to IMessageHandler. Each incoming command and its raw message text are
 * deserialized into a Message, which is passed with the session and the ACL to the callback
 * supplied at construction.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    public class CallbackMessageHandler : IMessageHandler
    {
        private readonly Action<Message, Session, MessageAcl> callback;

        public CallbackMessageHandler(Action<Message, Session, MessageAcl> callback)
        {
            this.callback = callback;
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            callback(
                MessageSerializer.DeSerializeMessage(command, message),
                session,
                messageAcl);
        }
    }
}
