/*
 * Client side, which adds an event carrying the ProcessListResponse once usage has been
 * calculated.
 */
using System;
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface ICpuUsageServiceClient : ICpuUsageServiceBase
    {
        event Action<ProcessListResponse> OnProcessUsageCalculated;
    }
}
