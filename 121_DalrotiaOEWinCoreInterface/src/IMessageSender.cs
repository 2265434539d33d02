/*
 * Contract for sending a Message together with an IMessageHandler, in three variants that differ
 * only in authentication mode.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface IMessageSender
    {
        void SendMessageWithAutomaticAuthentication(Message msg, IMessageHandler messageHandler);
        void SendMessageWithAuthentication(Message msg, IMessageHandler messageHandler);
        void SendMessageWithoutAuthentication(Message msg, IMessageHandler messageHandler);
    }
}
