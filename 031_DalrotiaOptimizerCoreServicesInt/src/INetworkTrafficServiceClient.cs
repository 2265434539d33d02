/*
 * Client side, which adds an event carrying the NetworkTrafficResponse once traffic has been
 * calculated.
 */
using System;
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface INetworkTrafficServiceClient : INetworkTrafficServiceBase
    {
        event Action<NetworkTrafficResponse> OnTrafficCalculated;
    }
}
