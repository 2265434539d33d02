/*
 * Wraps a delegate that takes Message, Session and MessageAcl as an IMessageHandler. Each wrapper
 * is stored in a static map keyed by the delegate, so code that registered a handler by delegate
 * can later get back the exact same wrapper object. Delegates compare equal by target and method,
 * so a newly created delegate for the same method and target finds the stored entry. Creating a
 * wrapper for a delegate already in the map throws ArgumentException, and so does retrieving one
 * that is not in it.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.Communicator
{
    public class ActionMessageHandler : IMessageHandler
    {
        /// <summary>
        /// Each CreateAndRememberMessageHandler call must be matched by exactly one
        /// GetAndForgetMessageHandler call with an equal delegate, or by ClearHandlers.
        /// </summary>
        public static IMessageHandler CreateAndRememberMessageHandler(Action<Message, Session, MessageAcl> action)
        {
            if (handlerMap.ContainsKey(action))
            {
                throw new ArgumentException();
            }
            var actionMessageHandler = new ActionMessageHandler(action);
            handlerMap[action] = actionMessageHandler;
            return actionMessageHandler;
        }

        public static void ClearHandlers()
        {
            handlerMap.Clear();
        }

        public static IMessageHandler GetAndForgetMessageHandler(Action<Message, Session, MessageAcl> action)
        {
            if (!handlerMap.ContainsKey(action))
            {
                throw new ArgumentException();
            }

            IMessageHandler handler = handlerMap[action];
            handlerMap.Remove(action);
            return handler;
        }

        public void HandleMessage(string command, string message, Session session, MessageAcl messageAcl)
        {
            if (messageHandler != null)
            {
                // MessageSerializer uses the command to pick the message type to build. A null
                // delegate makes the call do nothing.
                Message deSerializedMessage = MessageSerializer.DeSerializeMessage(command, message);
                messageHandler(deSerializedMessage, session, messageAcl);
            }
        }

        private ActionMessageHandler(Action<Message, Session, MessageAcl> messageHandler)
        {
            this.messageHandler = messageHandler;
        }

        /// <summary>
        /// Static, so the map is shared by every caller in the process.
        /// </summary>
        private static Dictionary<Action<Message, Session, MessageAcl>, IMessageHandler> handlerMap;
        private Action<Message, Session, MessageAcl> messageHandler;

        static ActionMessageHandler()
        {
            handlerMap = new Dictionary<Action<Message, Session, MessageAcl>, IMessageHandler>();
        }
    }
}
