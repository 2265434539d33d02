/*
 * Implements the query-wait contract by forwarding every overload to
 * PipeServiceHelper.WaitForQueryResult and filling in omitted arguments.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using System;

namespace Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes
{
    public class ServiceCommunicationBase : IServiceCommunicationBase
    {
        /// <summary>
        /// With no interval given, 200 is passed as the poll interval and int.MinValue as the
        /// timeout.
        /// </summary>
        public DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, Action<DefaultResponse> loopAction = null)
        {
            return PipeServiceHelper.WaitForQueryResult(poll, 200, int.MinValue, loopAction);
        }

        public DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, Action<DefaultResponse> loopAction = null)
        {
            // With no timeout given, int.MinValue is passed in its place.
            return PipeServiceHelper.WaitForQueryResult(poll, pollIntervall, int.MinValue, loopAction);
        }

        public DefaultResponse WaitForQueryResult(PollQueryStatusHandler poll, int pollIntervall, int timeout, Action<DefaultResponse> loopAction = null)
        {
            return PipeServiceHelper.WaitForQueryResult(poll, pollIntervall, timeout, loopAction);
        }
    }
}
