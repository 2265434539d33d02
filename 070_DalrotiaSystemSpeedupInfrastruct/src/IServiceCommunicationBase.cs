using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface {

    // ReSharper disable once InconsistentNaming
    public interface IServiceCommunicationBase {

        /// <summary>
        /// poll should be a function that queries the current status of the query.
        /// </summary>
        /// <param name="poll">Function which queries the status</param>
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, Action<DefaultResponse> loopAction = null);
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, Action<DefaultResponse> loopAction = null);
        /// <summary>
        /// Units of pollIntervall and timeout, and what is returned on timeout, are left to the
        /// implementation.
        /// </summary>
        DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, int timeout, Action<DefaultResponse> loopAction = null);
    }

    /// <summary>
    /// Each call should return a fresh status so a waiting loop can detect completion.
    /// </summary>
    public delegate DefaultResponse PollQueryStatusHandler();
}
