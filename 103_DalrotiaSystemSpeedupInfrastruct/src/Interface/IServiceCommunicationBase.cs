/*
 * Declares a polling callback that returns a DefaultResponse, and a contract for waiting on such a
 * callback with an optional poll interval, timeout and action run on each pass.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface
{
    public delegate DefaultResponse PollQueryStatusHandler();

    public interface IServiceCommunicationBase
    {
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, System.Action<DefaultResponse> loopAction = null);
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, System.Action<DefaultResponse> loopAction = null);
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, int timeout, System.Action<DefaultResponse> loopAction = null);
    }
}
