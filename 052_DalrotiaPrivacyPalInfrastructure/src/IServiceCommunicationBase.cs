/*
 * Declares a no-argument callback that returns a DefaultResponse, and a contract that waits for a
 * query result by invoking that callback.
 */
using System;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Interface
{
    public delegate DefaultResponse PollQueryStatusHandler();

    public interface IServiceCommunicationBase
    {
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, Action<DefaultResponse> loopAction = null);
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, Action<DefaultResponse> loopAction = null);
        /// <summary>
        /// The overloads differ only in whether an interval and a timeout are passed; loopAction
        /// may be omitted.
        /// </summary>
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, int timeout, Action<DefaultResponse> loopAction = null);
    }
}
