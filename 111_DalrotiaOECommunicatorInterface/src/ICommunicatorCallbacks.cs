/*
 * WCF callback contract that a service calls on its client. MessageReceived is its only operation,
 * and it is one-way, so the service does not wait for the handler or get a reply. The event and
 * the two Register methods are not operations and exist only on the local object.
 */
using System;
using System.ServiceModel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    [ServiceContract]
    public interface ICommunicatorCallbacks
    {
        event EventHandler<MessageReceivedEventArgs<Message>> MessageReceivedEventHandler;

        [OperationContract(IsOneWay = true)]
        void MessageReceived(string command, string message, Session session, MessageAcl messageAcl);
        void RegisterMessageHandler(IMessageHandler messageHandler, string messagePrefix, string targetUserSid);
        void RegisterResponseHandler(Message message, IMessageHandler messageHandler);
    }
}
