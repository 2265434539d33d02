/*
 * Contract for a disposable client proxy that adds to IClientProxy a Disconnect, the WCF channel's
 * CommunicationState, an IsConnected flag, a MessageReceived event, and subscribing or
 * unsubscribing by long message prefix.
 */
using System;
using System.ServiceModel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    public partial interface ICommunicatorClientProxy : IClientProxy, IDisposable
    {
        event EventHandler<MessageReceivedEventArgs<Message>> MessageReceived;
        
        CommunicationState ChannelCommunicationState { get; }

        bool IsConnected { get; }

        void Disconnect();
        
        void SubscribeForMessage(string longMessagePrefix);
        void TryUnsubscribeMessage(string longMessagePrefix);
    }
}
