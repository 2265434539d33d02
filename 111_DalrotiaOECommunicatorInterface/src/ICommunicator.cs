/*
 * Contract for the communicator: a request that returns a reply Message, a send with no result,
 * and anonymous-registration polling with an interval and timeout.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
    public interface ICommunicator
    {
        Message ExecuteRequest(Message msg);

        void SendMessage(MessageInformation message);

        void PeriodicallyCheckAnonymousUserRegistration(TimeSpan pollInterval, TimeSpan pollTimeout);
    }
}
