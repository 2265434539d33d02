// The base of the pipe services (declared nowhere in the Optimizer; PrivacyPal 053 and SystemSpeedup 103 hold their own).
using System;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Interface;

namespace Dalrotia.Optimizer.Infrastructure.Communication.Pipes
{
    public class ServiceCommunicationBase : IServiceCommunicationBase
    {
        /// <summary>
        /// Polls every 200 ms with no timeout, so it returns only on a final answer, or throws
        /// after repeated null responses.
        /// </summary>
        public DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, Action<DefaultResponse> loopAction = null) =>
            WaitForQueryResult(poll, 200, int.MinValue, loopAction);

        public DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, Action<DefaultResponse> loopAction = null) =>
            WaitForQueryResult(poll, pollIntervall, int.MinValue, loopAction);

        /// <summary>Polls until the answer is no longer InProgress/Initializing/Busy; timeout int.MinValue waits for ever.</summary>
        public DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, int timeout, Action<DefaultResponse> loopAction = null)
        {
            // Counts null answers. They don't use up the timeout, and the eleventh one throws
            // instead of waiting on.
            var nullResults = 0;
            while (timeout == int.MinValue || timeout > 0)
            {
                var response = poll();
                if (response == null)
                {
                    if (++nullResults > 10) throw new Exception("WaitForQueryResult NULL result " + poll.Method.Name);
                    Thread.Sleep(50);
                    continue;
                }
                // Any other status, including errors, is handed back as the result; the loop only
                // waits on InProgress, Initializing and Busy.
                if (response.Response != EResponse.InProgress && response.Response != EResponse.Initializing && response.Response != EResponse.Busy)
                    return response;
                // loopAction receives every waiting answer before the sleep; final answers never
                // reach it.
                loopAction?.Invoke(response);
                Thread.Sleep(pollIntervall);
                // Example: a timeout of 1000 with an interval of 200 allows five waiting polls
                // (1000, 800, 600, 400, 200). After that the loop ends, and the timeout is logged
                // and thrown.
                if (timeout != int.MinValue) timeout -= pollIntervall;
            }
            Log.Error(LogModule.PipeClient, "WaitForQueryResult Timeout: " + poll.Method.Name);
            throw new Exception("Timeout: " + poll.Method.Name);
        }
    }
}
