/*
 * Declares how a caller waits for a query result through a PollQueryStatusHandler. Overloads add a
 * poll interval and a timeout, and each takes an optional loopAction that receives a
 * DefaultResponse.
 */
using System;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Common.Library;

namespace Dalrotia.Optimizer.Infrastructure.Communication.Interface
{
    /// <summary>
    /// handler to poll for a query result
    /// </summary>
    public delegate DefaultResponse PollQueryStatusHandler();

    public interface IServiceCommunicationBase
    {
        /// <summary>
        /// Without an interval or timeout argument, the values used are left to the implementing
        /// class.
        /// </summary>
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, Action<DefaultResponse> loopAction = null);
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, Action<DefaultResponse> loopAction = null);
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, int timeout, Action<DefaultResponse> loopAction = null);
    }
   
}
